using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class PrincipalVue : UserControl
{
}
