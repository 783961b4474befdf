using Avalonia.Controls;
using Avalonia.Interactivity;
using DravoVik.Services;

namespace DravoVik.Views;

public partial class PrincipalVue : UserControl
{
    public PrincipalVue()
    {
        // Loads the XAML layout; named controls stay unset until this runs.
        InitializeComponent();
        // Les parts des pages n'existent qu'ici : leurs tailles retenues se reposent à l'arrivée.
        AttachedToVisualTree += (_, e) =>
        {
            if (e.Root is Window w) PositionsFenetres.SuivrePartages(w, "Principale");
        };
    }
    // Déclenche la vérification de mise à jour
    private void RechercherMiseAJour(object sender, RoutedEventArgs e)
    {
        // Meaning of the false argument is set inside MiseAJour.Verifier.
        MiseAJour.Verifier(false);
    }

}
