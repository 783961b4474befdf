using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>
/// The display strings are built once when loading, so they follow the language and the accounts as
/// they were then.
/// </summary>
public sealed record LigneEcheance(EcheanceDto E, string Sens, string Montant, bool Negatif, string Frequence, string Jour, string Prochaine, string Fin, string Compte)
{
    public string Libelle => E.Libelle;
}

/// <summary>Les toutes prochaines échéances : la base du "le loyer est tombé ?".</summary>
public sealed partial class EcheancesViewModel : ViewModelBase
{
    private readonly IApi api;
    public EcheancesViewModel(IApi api) => this.api = api;

    /// <summary>La fiche d'une opération est la page maîtresse qui la liste, retour compris.</summary>
    public Action<Guid>? OuvrirOperation { get; set; }

    public ObservableCollection<LigneEcheance> Lignes { get; } = [];
    public bool Vide => Lignes.Count == 0;

    [RelayCommand]
    public Task Charger() => Garder(async () =>
    {
        // The server's order is kept as it stands.
        var avenir = await api.Echeances();
        Lignes.Clear();
        // A negative amount is flagged so the view can mark it; an end date or account that is
        // missing, or an account not found among Comptes, shows as empty.
        foreach (var e in avenir) Lignes.Add(new LigneEcheance(e, Langues.Sens(e.Sens, true), Langues.MontantSigne(e.Montant, e.Sens), e.Montant < 0, Langues.Frequence(e.Frequence, e.Intervalle), Langues.JourFrequence(e.Frequence, e.JourMois, e.JourSemaine, e.DateDebut), Langues.Date(e.DateProchaine), e.DateFin is null ? "" : Langues.Date(e.DateFin.Value), e.CompteId is null ? "" : Comptes.FirstOrDefault(c => c.Id == e.CompteId)?.Nom ?? ""));
        // Only Vide depends on the list, so only it is notified.
        OnPropertyChanged(nameof(Vide));
    });

    /// <summary>Ouvre la fiche de ce qui se répète : ses mouvements, son fichier absorbé, un bouton pour en poser un mouvement.</summary>
    [RelayCommand]
    private void OuvrirFiche(LigneEcheance? l) { if (l is not null) OuvrirOperation?.Invoke(l.E.OperationId); }
}
