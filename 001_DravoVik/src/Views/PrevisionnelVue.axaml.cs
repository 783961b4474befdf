using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.ViewModels;

namespace DravoVik.Views;

/// <summary>Le prévisionnel du foyer, son tableau (population des colonnes de
/// mois côté code-behind) et le détail des calculs d'une case, ouvert dans un
/// volet.</summary>
public partial class PrevisionnelVue : UserControl
{
    private PrevisionnelViewModel? suivi;

    public PrevisionnelVue()
    {
        InitializeComponent();

        // Les colonnes des mois sont créées ici, au code-behind, au plus 12.
        // Leur en-tête est assemblé ensuite, par Titres, à partir des noms de
        // mois fournis par le ViewModel.
        for (var d = 0; d < Previsionnel.Calcul.NombreMois; d++)
        {
            // Each cell template closes over its own copy of the index; a closure over d would see
            // the loop's final value, 12, in every column.
            var colonne = d;
            TableauPrevisionnel.Columns.Add(new DataGridTemplateColumn
            {
                Tag = colonne,
                Width = new DataGridLength(104),
                CellTemplate = new FuncDataTemplate<LignePrevue>((l, _) =>
                {
                    // A row with fewer amounts than columns shows an empty cell rather than
                    // throwing; zero counts as missing.
                    var m = l != null && colonne < l.Montants.Length ? l.Montants[colonne] : 0m;
                    var t = new TextBlock
                    {
                        Text = l == null || (m == 0m && !l.Solde) ? "" : Langues.MontantEntier(m),
                        TextAlignment = Avalonia.Media.TextAlignment.Right
                    };
                    if (l?.Solde == true)
                    {
                        t.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                        // Only balance rows get the negatif class; other negative amounts keep the
                        // default style.
                        t.Classes.Set("negatif", m < 0m);
                    }
                    return t;
                })
            });
        }

        DataContextChanged += (_, _) =>
        {
            // Unsubscribe from the previous ViewModel first, or a replaced DataContext would keep
            // this view alive and keep renaming its headers.
            if (suivi != null) suivi.PropertyChanged -= Changement;
            suivi = DataContext as PrevisionnelViewModel;
            if (suivi != null) suivi.PropertyChanged += Changement;
            // Headers are rebuilt at once because the new ViewModel may already have its month
            // names.
            Titres();
        };

        // Chaque tableau du prévisionnel (le principal, les prochaines
        // échéances, celui de la vue des échéances, celui des scénarios)
        // retient la disposition de ses colonnes sous sa propre clé : elle est
        // enregistrée au déplacement d'une colonne, au relâchement du pointeur
        // et au détachement du tableau.
        DataGrid[] tableaux =
        [
            TableauPrevisionnel,
            TableauProchaines,
            VueEcheances.TableauEcheances,
            VueScenarios.TableauHypotheses
        ];
        foreach (var t in tableaux)
        {
            var nom = "Prevision." + t.Name;
            PositionsFenetres.SuivreDetail(t, nom);
            t.ColumnReordered += (_, _) => PositionsFenetres.RetenirDetail(t, nom);
            // The handler also receives events already handled, so a column resize that the grid
            // marks handled is still saved.
            t.AddHandler(InputElement.PointerReleasedEvent,
                (s, e) => PositionsFenetres.RetenirDetail(t, nom),
                Avalonia.Interactivity.RoutingStrategies.Bubble, true);
            t.DetachedFromVisualTree += (_, _) => PositionsFenetres.RetenirDetail(t, nom);
        }
    }

    private void Changement(object? sender, PropertyChangedEventArgs e)
    {
        // An empty or null property name means every property changed, so headers are refreshed
        // then too.
        if (e.PropertyName is nameof(PrevisionnelViewModel.TitresMois) or "" or null)
            Titres();
    }

    /// <summary>En-tête de chaque colonne de mois, tiré des noms de mois
    /// fournis par le ViewModel.</summary>
    private void Titres()
    {
        var titres = suivi?.TitresMois ?? [];
        // Only the month columns carry an int Tag; the label column has none and is skipped.
        foreach (var colonne in TableauPrevisionnel.Columns.Where(c => c.Tag is int))
            colonne.Header = (int)colonne.Tag! < titres.Count ? titres[(int)colonne.Tag!] : "";
    }

    /// <summary>Geste sur une case : transmet la ligne et la colonne de mois
    /// choisies au ViewModel.</summary>
    private void CaseChoisie(object? sender, DataGridCellPointerPressedEventArgs e)
    {
        if (DataContext is PrevisionnelViewModel vm && e.Row.DataContext is LignePrevue ligne)
            vm.Choisir(ligne, e.Column.Tag as int?);
    }
}
