using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DravoVik.Services;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class MouvementsVue : UserControl
{
    public MouvementsVue()
    {
        InitializeComponent();
        // The column hooks are added once, with the view; each attach restores the saved layout.
        AttachedToVisualTree += (_, _) => PositionsFenetres.SuivreVue(this, "MouvementsVue");
        // Changement de largeur ou déplacement de colonne: on relève.
        TableauMouvements.ColumnReordered += (_, _) => MemoriserColonnes();
        // Column resizes end with a pointer release that the grid may already mark handled, so
        // handledEventsToo is needed; any release also saves, even when no width changed.
        TableauMouvements.AddHandler(PointerReleasedEvent,
            (_, _) => MemoriserColonnes(), RoutingStrategies.Bubble, handledEventsToo: true);
        DetachedFromVisualTree += (_, _) => PositionsFenetres.RetenirVue(this, "MouvementsVue");
    }

    private void MemoriserColonnes()
        => PositionsFenetres.RetenirVue(this, "MouvementsVue");
}
