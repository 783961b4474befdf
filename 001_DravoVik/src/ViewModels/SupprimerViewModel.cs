/*
 * Drives the account-deletion confirmation dialog. Ouvrir clears the password and error, asks the
 * API whether this is the last account, and opens the dialog even if that lookup fails. Supprimer
 * sends the typed password, clears it, closes the dialog and hands the callback a message chosen
 * by whether the household was erased.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>Boîte de dialogue de confirmation de suppression de compte.</summary>
public sealed partial class SupprimerViewModel : ViewModelBase
{
    private readonly IApi api;
    private readonly Action<string> surSuppression;

    [ObservableProperty] private bool ouvert;
    [ObservableProperty] private bool dernier;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SupprimerCommand))]
    private string motDePasse;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Texte)),
     NotifyCanExecuteChangedFor(nameof(SupprimerCommand))]
    private bool infoChargee;

    public SupprimerViewModel(IApi api, Action<string> supprime)
    {
        this.api = api; surSuppression = supprime; motDePasse = "";
    }

    /// <summary>
    /// Until the lookup succeeds, the neutral text is shown whatever Dernier holds.
    /// </summary>
    public string Texte =>
        InfoChargee ? (Dernier ? T.Supprimer_Dernier : T.Supprimer_Autre) : T.Supprimer_Neutre;

    /// <summary>
    /// Texte also depends on Dernier, so its change is raised here by hand.
    /// </summary>
    partial void OnDernierChanged(bool value) => OnPropertyChanged(nameof(Texte));

    public async Task Ouvrir()
    {
        Erreur = null; MotDePasse = ""; InfoChargee = false;
        try { Dernier = (await api.InfoSuppression()).Dernier; InfoChargee = true; }
        catch (ApiException ex) when (ex is not ApiSessionException) { Erreur = ex.Message; }
        Ouvert = true;
    }

    [RelayCommand]
    private void Fermer() { Ouvert = false; MotDePasse = ""; }

    [RelayCommand(CanExecute = nameof(PeutSupprimer))]
    private Task Supprimer() => Garder(async () =>
    {
        var r = await api.SupprimerCompte(MotDePasse);
        MotDePasse = "";
        Ouvert = false;
        surSuppression(r.FoyerEfface ? T.Supprimer_FaitFoyer : T.Supprimer_Fait);
    });

    /// <summary>
    /// A failed lookup leaves InfoChargee false, so deletion stays disabled even with a password
    /// typed.
    /// </summary>
    private bool PeutSupprimer() => InfoChargee && MotDePasse.Length > 0;
}
