/*
 * Keeps a list of accounts loaded from IApi and a side panel for the selected account, where the
 * user can rename it or record a dated balance, and a form to create a new account. Each rename or
 * balance save sends the selection's Version. The returned DTO replaces the entry in Comptes and
 * becomes the new Selection. On ApiConflitException the list is reloaded through Charger and the
 * user's input is put back with the error message. Every selection change resets the edit name,
 * the messages and balance entry mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

public sealed partial class ComptesViewModel : ViewModelBase
{
    /// <summary>
    /// Lowest allowed year for a balance date, so 1999-12-31 is refused.
    /// </summary>
    const int PremiereAnnee = 2000;

    readonly IApi api;

    /// <summary>
    /// SaisirSoldeCommand's CanExecute reads VoletOuvert, so the command is re-evaluated on every
    /// selection change.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert)), NotifyCanExecuteChangedFor(nameof(SaisirSoldeCommand))]
    CompteDto? selection;
    [ObservableProperty] bool saisieSolde;
    [ObservableProperty] string soldeTxt;
    [ObservableProperty] DateTime? soldeLe;
    [ObservableProperty] string? info;
    // Édition du compte sélectionné
    [ObservableProperty] string nomEdition;
    // Création d'un compte
    [ObservableProperty] string nouveauNom;
    [ObservableProperty] string nouvelIban;

    public ComptesViewModel(IApi api)
    {
        this.api = api;
        soldeTxt = "";
        soldeLe = DateTime.Today;
        nomEdition = "";
        nouveauNom = "";
        nouvelIban = "";
        Comptes = [];
    }

    public ObservableCollection<CompteDto> Comptes { get; }

    public bool VoletOuvert => Selection is not null;

    partial void OnSelectionChanged(CompteDto? value)
    {
        NomEdition = value?.Nom ?? "";
        Erreur = Info = null;
        SaisieSolde = false;
    }

    [RelayCommand(CanExecute = nameof(VoletOuvert))]
    void SaisirSolde() { SoldeTxt = ""; SoldeLe = DateTime.Today; Info = Erreur = null; SaisieSolde = true; }

    [RelayCommand]
    async Task EnregistrerSolde() => await Garder(async () =>
    {
        Info = null;
        if (Selection is null) return;
        decimal solde;
        DateTime date;
        // Both a parsed amount and a date are required; otherwise no API call is made.
        if (Frequences.Lire(SoldeTxt) is decimal d && SoldeLe is { } dt) { solde = d; date = dt; }
        else { Erreur = T.Comptes_SoldeInvalide; return; }
        // A balance date may not be in the future or before the year PremiereAnnee.
        if (date.Date > DateTime.Today || date.Year < PremiereAnnee)
        { Erreur = T.Comptes_SoldeDateInvalide; return; }
        try
        {
            CompteDto r = await api.SaisirSolde(Selection.Id, new SoldeSaisi(solde, DateOnly.FromDateTime(date), Selection.Version));
            // IndexOf looks for the old instance, so this must run before Selection is replaced;
            // the list keeps its order.
            Comptes[Comptes.IndexOf(Selection)] = r;
            Selection = r;
            // Info is set after Selection because the selection change clears it.
            Info = T.Comptes_SoldeEnregistre;
        }
        catch (ApiConflitException e)
        {
            // Charger reselects the account, which turns balance entry off and clears Erreur, so
            // the input is captured first and restored afterwards.
            string saisie = SoldeTxt;
            DateTime? gardee = SoldeLe;
            await Charger();
            SaisieSolde = true;
            SoldeTxt = saisie;
            SoldeLe = gardee;
            Erreur = e.Message;
        }
    });

    // Rafraîchit la liste en gardant la sélection si le compte existe encore.
    [RelayCommand]
    public async Task Charger() => await Garder(async () =>
    {
        // The id is kept before Clear; if the account no longer exists, FirstOrDefault gives null
        // and the panel closes.
        Guid? id = Selection?.Id;
        Comptes.Clear();
        foreach (CompteDto c in await api.Comptes()) Comptes.Add(c);
        Selection = Comptes.FirstOrDefault(c => c.Id == id);
    });

    // Ouvre la fiche d'un compte.
    // Recharge la liste si le compte en est absent.
    public async Task Choisir(Guid id)
    {
        if (Comptes.All(c => c.Id != id)) await Charger();
        // If the id is still absent after a reload, Selection becomes null.
        Selection = Comptes.FirstOrDefault(c => c.Id == id);
    }

    [RelayCommand]
    async Task Renommer() => await Garder(async () =>
    {
        if (Selection is null || string.IsNullOrWhiteSpace(NomEdition)) return;
        string nom = NomEdition.Trim();
        try
        {
            CompteDto r = await api.RenommerCompte(Selection.Id, new RenommerCompte(nom, Selection.Version));
            Comptes[Comptes.IndexOf(Selection)] = r;
            Selection = r;
        }
        catch (ApiConflitException e)
        {
            await Charger();
            // Set after Charger because reselecting overwrites NomEdition with the server's name.
            NomEdition = nom;
            Erreur = e.Message;
        }
    });

    [RelayCommand]
    async Task Creer() => await Garder(async () =>
    {
        if (string.IsNullOrWhiteSpace(NouveauNom)) return;
        // The name and IBAN are trimmed, and a blank IBAN is sent as null.
        CompteDto c = await api.CreerCompte(new NouveauCompte(NouveauNom.Trim(),
            string.IsNullOrWhiteSpace(NouvelIban) ? null : NouvelIban.Trim()));
        Comptes.Add(c);
        NouveauNom = NouvelIban = "";
        // Selecting the new account opens its panel.
        Selection = c;
    });

    [RelayCommand]
    void Fermer() => Selection = null;
}
