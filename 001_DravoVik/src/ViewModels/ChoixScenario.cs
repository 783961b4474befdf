using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DravoVik.ViewModels;

/// <summary>
/// Un scénario proposé pour la prévision. Cocher ou décocher la case du scénario
/// déclenche le rafraîchissement de la prévision affichée.
/// </summary>
public sealed partial class ChoixScenario : ObservableObject
{
    private readonly Guid id;
    private readonly string nom;
    private readonly Action change;

    /// <summary>
    /// L'identifiant du scénario, son nom et l'action de rafraîchissement appelée
    /// quand la case change.
    /// </summary>
    public ChoixScenario(Guid id, string nom, Action change)
    {
        this.id = id;
        this.nom = nom;
        this.change = change;
    }

    public Guid Id => id;

    /// <summary>
    /// Le nom du scénario, tel que saisi par l'utilisateur.
    /// </summary>
    public string Nom => nom;

    [ObservableProperty]
    private bool coche;

    /// <summary>
    /// The generated setter calls this only when the value really changes, so assigning the same
    /// state never refreshes. A null change action would throw on the first toggle.
    /// </summary>
    partial void OnCocheChanged(bool value) => change();
}
