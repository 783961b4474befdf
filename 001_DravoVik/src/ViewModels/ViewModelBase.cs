using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>
/// Base des ViewModels : l'erreur s'affiche directement où elle survient.
/// </summary>
public abstract partial class ViewModelBase : ObservableObject
{
    [ObservableProperty] private string? erreur;

    /// <summary>Exécute <paramref name="action"/> en rapportant les pannes API.</summary>
    protected async Task Garder(Func<Task> action)
    {
        Erreur = null;
        try { await action(); }
        catch (ApiException ex) when (ex is not ApiSessionException) { Erreur = ex.Message; }
    }
}
