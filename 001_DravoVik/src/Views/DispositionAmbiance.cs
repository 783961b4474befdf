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
