/*
 * Avalonia view that, on construction, loads the layout declared in its paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DravoVik.ViewModels;


namespace DravoVik.Views;

public partial class ProgressionVue : FeuilleVue
{
    public ProgressionVue()
    {
        this.InitializeComponent();
    }
}
