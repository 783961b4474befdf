using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class DocumentsVue : UserControl
{
    public DocumentsVue()
    {
        InitializeComponent();

        // Restores the saved column order and widths under this key before any save handler is
        // attached; the same key must be used by every save call or layouts will not round-trip.
        PositionsFenetres.SuivreDetail(TableauDocuments, "DocumentsVue.TableauDocuments");
        TableauDocuments.ColumnReordered += (_, _) =>
            PositionsFenetres.RetenirDetail(TableauDocuments, "DocumentsVue.TableauDocuments");
        // Resize ends with a pointer release the grid may already mark handled, so
        // handledEventsToo is needed to save widths after a drag.
        TableauDocuments.AddHandler(PointerReleasedEvent,
            (_, _) => PositionsFenetres.RetenirDetail(TableauDocuments, "DocumentsVue.TableauDocuments"),
            Avalonia.Interactivity.RoutingStrategies.Bubble,
            handledEventsToo: true);
        // Saves once more when the view leaves the tree.
        TableauDocuments.DetachedFromVisualTree += (_, _) =>
            PositionsFenetres.RetenirDetail(TableauDocuments, "DocumentsVue.TableauDocuments");
    }

    /// <summary>
    /// Double clic : ouvre la fiche de la ligne selectionnee. Quel que
    /// soit l'element frappe par le clic, on remonte depuis la source
    /// jusqu'a la DataGridRow la plus proche. Pas de clic dans une
    /// ligne -> rien.
    /// </summary>
    private void OuvrirLigne(object? sender, TappedEventArgs e)
    {
        if (e.Source is not Visual src) return;
        var ligne = src.FindAncestorOfType<DataGridRow>();
        if (ligne is null) return;
        // CanExecute is checked so a double tap never runs the command when it is disabled.
        if (DataContext is DocumentsViewModel vm
            && vm.Selection is not null
            && vm.OuvrirFicheCommand.CanExecute(null))
        {
            vm.OuvrirFicheCommand.Execute(null);
        }
    }
}
