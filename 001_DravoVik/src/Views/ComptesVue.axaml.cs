/*
 * Ties the layout of the grid named Tableau to PositionsFenetres under one fixed key, then saves
 * it again after column reorders, pointer releases and removal from the visual tree.
 */
using Avalonia.Controls;                  // DataGrid
using Avalonia.Input;                     // PointerReleasedEventArgs
using Avalonia.Interactivity;             // RoutingStrategies
using DravoVik.Services;              // PositionsFenetres

namespace DravoVik.Views;

public partial class ComptesVue : UserControl
{
    public ComptesVue()
    {
        // This has to run first, because Tableau is only set once the markup has loaded.
        InitializeComponent();

        // Se souvenir des largeurs et de l'ordre des colonnes du tableau.
        PositionsFenetres.SuivreDetail(Tableau, "ComptesVue.Tableau");
        Tableau.ColumnReordered += (_, _) =>
            PositionsFenetres.RetenirDetail(Tableau, "ComptesVue.Tableau");
        // The final true means pointer releases that the grid has already marked handled still
        // trigger a save.
        Tableau.AddHandler(PointerReleasedEvent, (_, _) =>
            PositionsFenetres.RetenirDetail(Tableau, "ComptesVue.Tableau"),
            RoutingStrategies.Bubble, true);
        // Saves the layout one last time when the view leaves the visual tree.
        Tableau.DetachedFromVisualTree += (_, _) =>
            PositionsFenetres.RetenirDetail(Tableau, "ComptesVue.Tableau");
    }
}
