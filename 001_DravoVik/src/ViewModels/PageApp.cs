using Avalonia.Threading;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// <summary>
/// Les pages de l'application.
/// </summary>
/// <remarks>
/// Un enum de l'application plutot qu'une chaine repartie entre le code et le XAML.
/// </remarks>
public enum PageApp
{
    /// <summary>
    /// Pages are named by these members in both code and XAML, so renaming one means updating both.
    /// </summary>
    Mois,
    Mouvements,
    Documents,
    Comptes,
    Import,
    Recherche,
    Previsionnel,
}
