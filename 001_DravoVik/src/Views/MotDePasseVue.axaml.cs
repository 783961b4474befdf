using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DravoVik.ViewModels;

namespace DravoVik.Views;

/// <summary>
/// Implémente toute l'interaction entre la vue et le ViewModel pour la vue MotDePasseVue
/// </summary>
public partial class MotDePasseVue : UserControl
{
    /// <summary>
    /// Initialisation de la vue MotDePasseVue
    /// </summary>
    public MotDePasseVue()
    {
        // Loads the controls declared in MotDePasseVue.axaml; without this call the view shows
        // nothing and no bindings apply.
        InitializeComponent();
    }
}
