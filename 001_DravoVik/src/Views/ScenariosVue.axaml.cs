using Avalonia.Controls;
using Avalonia.Interactivity;

namespace DravoVik.Views;

/// <summary>
/// Vue de pilotage des scénarios prévisionnels : un scénario édité à la main dans une grille
/// d'hypothèses saisies.
/// </summary>
public partial class ScenariosVue : UserControl
{
    public ScenariosVue()
    {
        // Loads the markup; named controls such as TableauHypotheses exist only after this call.
        InitializeComponent();
    }
}
