/*
 * Avalonia user control whose constructor only builds the layout declared in its markup file.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class EcheancesVue : UserControl
{
    public EcheancesVue()
    {
        InitializeComponent();
    }
}
