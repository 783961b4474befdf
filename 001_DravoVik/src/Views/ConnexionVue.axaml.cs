/*
 * Avalonia user control with no logic beyond loading its XAML layout.
 */
using Avalonia.Controls;

namespace DravoVik.Views;

public partial class ConnexionVue : UserControl
{
    /// <summary>
    /// InitializeComponent builds the controls from the paired XAML; without it the view shows
    /// nothing.
    /// </summary>
    public ConnexionVue() => InitializeComponent();
}
