/*
 * Lays out a list beside a closable detail pane in a three-column grid: the list sits in the first
 * column, a column splitter in the second and the pane in the third. Each styled property is
 * copied into a child control that the constructor builds once, in OnPropertyChanged. Only the
 * child's content, command or tooltip changes after that. Ouvrir is the one place that shows or
 * hides the pane. It runs at construction, then again whenever EstOuvert or Contenu changes.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Layout;

namespace DravoVik.Views;

/// <summary>
/// Une liste (<see cref="Contenu"/>) et, à sa droite tant que <see cref="EstOuvert"/>, le volet
/// de la ligne choisie : son entête, un bouton qui le ferme et son détail. Une séparation
/// « partage » règle la largeur des deux parts ; les colonnes « secondaire » de la liste
/// s'effacent tant que le volet est ouvert.
/// </summary>
public sealed class VoletDetail : Grid
{
    public static readonly StyledProperty<string?> CleProperty =
        AvaloniaProperty.Register<VoletDetail, string?>(nameof(Cle));
    public static readonly StyledProperty<bool> EstOuvertProperty =
        AvaloniaProperty.Register<VoletDetail, bool>(nameof(EstOuvert));
    public static readonly StyledProperty<ICommand?> FermerCommandProperty =
        AvaloniaProperty.Register<VoletDetail, ICommand?>(nameof(FermerCommand));
    public static readonly StyledProperty<string?> InfobulleFermerProperty =
        AvaloniaProperty.Register<VoletDetail, string?>(nameof(InfobulleFermer));
    public static readonly StyledProperty<Control?> EnteteDetailProperty =
        AvaloniaProperty.Register<VoletDetail, Control?>(nameof(EnteteDetail));
    public static readonly StyledProperty<Control?> DetailProperty =
        AvaloniaProperty.Register<VoletDetail, Control?>(nameof(Detail));
    public static readonly StyledProperty<Control?> ContenuProperty =
        AvaloniaProperty.Register<VoletDetail, Control?>(nameof(Contenu));

    /// <summary>Le nom de la liste.</summary>
    public string? Cle { get => GetValue(CleProperty); set => SetValue(CleProperty, value); }
    public bool EstOuvert { get => GetValue(EstOuvertProperty); set => SetValue(EstOuvertProperty, value); }
    public ICommand? FermerCommand { get => GetValue(FermerCommandProperty); set => SetValue(FermerCommandProperty, value); }
    public string? InfobulleFermer { get => GetValue(InfobulleFermerProperty); set => SetValue(InfobulleFermerProperty, value); }
    public Control? EnteteDetail { get => GetValue(EnteteDetailProperty); set => SetValue(EnteteDetailProperty, value); }
    public Control? Detail { get => GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    public Control? Contenu { get => GetValue(ContenuProperty); set => SetValue(ContenuProperty, value); }

    /// <summary>
    /// These hosts are built once; setting Contenu, EnteteDetail or Detail only swaps their
    /// Content, so the tree laid out below stays the same.
    /// </summary>
    private readonly ContentControl contenu = new(), entete = new(), detail = new();
    private readonly Button fermer = new() { Content = "✕", VerticalAlignment = VerticalAlignment.Top };
    private readonly GridSplitter partage = new() { Width = 6, ResizeDirection = GridResizeDirection.Columns };
    private readonly Border volet = new() { Padding = new Thickness(16) };

    public VoletDetail()
    {
        // The list takes what is left, the Auto column fits the 6-pixel splitter, and the pane
        // starts at 320; dragging the splitter resizes that third column.
        ColumnDefinitions = new ColumnDefinitions("*,Auto,320");
        partage.Classes.Add("partage");
        volet.Classes.Add("verre");
        var haut = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        // The button is docked right and added before the header, so the header, as the last
        // child, fills the rest of the top row.
        DockPanel.SetDock(fermer, Dock.Right);
        haut.Children.Add(fermer);
        haut.Children.Add(entete);
        var corps = new DockPanel();
        // The header docks to the top and the ScrollViewer, added last, fills the remaining
        // height, so only the detail scrolls under a fixed header and close button.
        DockPanel.SetDock(haut, Dock.Top);
        corps.Children.Add(haut);
        corps.Children.Add(new ScrollViewer { Content = detail });
        volet.Child = corps;
        SetColumn(partage, 1);
        SetColumn(volet, 2);
        Children.Add(contenu);
        Children.Add(partage);
        Children.Add(volet);
        // Starts closed, so the pane stays hidden until EstOuvert becomes true.
        Ouvrir(false);
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Ouvrir runs again because a newly set DataGrid must have its "secondaire" columns
        // matched to the current open state.
        if (e.Property == ContenuProperty) { contenu.Content = Contenu; Ouvrir(EstOuvert); }
        else if (e.Property == EnteteDetailProperty) entete.Content = EnteteDetail;
        else if (e.Property == DetailProperty) detail.Content = Detail;
        else if (e.Property == FermerCommandProperty) fermer.Command = FermerCommand;
        else if (e.Property == EstOuvertProperty) Ouvrir(EstOuvert);
        else if (e.Property == InfobulleFermerProperty)
        {
            ToolTip.SetTip(fermer, InfobulleFermer);
            // With no tooltip text, the accessible name falls back to an empty string.
            AutomationProperties.SetName(fermer, InfobulleFermer ?? "");
        }
    }

    private void Ouvrir(bool ouvert)
    {
        // Fermé, le volet garde la largeur de sa colonne, qu'il rouvre à la même : la liste
        // s'étend alors sur les trois colonnes.
        SetColumnSpan(contenu, ouvert ? 1 : 3);
        // The splitter and the pane are always hidden or shown together, so a closed pane leaves
        // nothing to drag.
        partage.IsVisible = volet.IsVisible = ouvert;
        // Only a DataGrid content has columns to toggle; other controls only get the span change.
        // Columns tagged with the string "secondaire" hide while the pane is open and come back
        // when it closes.
        if (Contenu is DataGrid grille)
            foreach (var colonne in grille.Columns.Where(c => c.Tag is "secondaire")) colonne.IsVisible = !ouvert;
    }
}
