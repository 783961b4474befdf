/*
 * Avalonia user control whose tap handler forwards to the bound AccueilViewModel's
 * VoirPrevisionnelCommand.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class AccueilVue : UserControl
{
    public AccueilVue()
    {
        InitializeComponent();
    }

    private void OuvrirPrevisionnel(object? sender, TappedEventArgs e)
    {
        // A null or other-typed DataContext makes the tap do nothing.
        if (DataContext is not AccueilViewModel vm) return;
        vm.VoirPrevisionnelCommand.Execute(null);
    }
}
