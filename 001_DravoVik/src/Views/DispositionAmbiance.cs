using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using DravoVik.ViewModels;

namespace DravoVik.Views;

/// <summary>Les dispositions que la fenetre peut donner a son ambiance.</summary>
public enum DispositionAmbiance
{
    /// <summary>
    /// Only two layouts exist: the sign-in screen and the main shell.
    /// </summary>
    Connexion,
    Shell,
}

/// <summary>Le fond de la fenêtre, derrière les cartes : sa disposition suit l'écran montré,
/// et une version de développement le dit.</summary>
public sealed class Ambiance : Control
{
    public static readonly StyledProperty<DispositionAmbiance> DispositionProperty =
        AvaloniaProperty.Register<Ambiance, DispositionAmbiance>(nameof(Disposition));
    public static readonly StyledProperty<bool> DevProperty =
        AvaloniaProperty.Register<Ambiance, bool>(nameof(Dev));

    public DispositionAmbiance Disposition { get => GetValue(DispositionProperty); set => SetValue(DispositionProperty, value); }
    public bool Dev { get => GetValue(DevProperty); set => SetValue(DevProperty, value); }
}
