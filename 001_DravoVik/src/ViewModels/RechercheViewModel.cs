using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DravoVik.ViewModels;

/// <summary>Une réponse de la recherche (`Api.Rechercher`) mise à plat pour la liste : on garde d'un côté ce qui
/// figure dans la ligne, de l'autre l'objet d'origine (<see cref="Source"/>), pour pouvoir l'ouvrir sans avoir à
/// chercher. Les montants négatifs sont signalés par <see cref="Negatif"/>.</summary>
public sealed record LigneRecherche(
    string Genre,
    string Date,
    string Libelle,
    string Montant,
    bool Negatif,
    object Source);

/// <summary>
/// Le panneau de recherche : une zone de saisie d'abord, puis la liste des réponses (opérations, documents,
/// comptes). Ouvrir une réponse confie l'objet d'origine au panneau de droite par `ouvrir`.
/// </summary>
public sealed partial class RechercheViewModel : ViewModelBase
{
    private IApi api;
    private Action<object?> ouvrir;

    public const int Minimum = 2;

    [ObservableProperty] private string texte;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AvecResultats), nameof(Resume))]
    private IReadOnlyList<LigneRecherche> trouves;
    [ObservableProperty] private LigneRecherche? selection;
    /// <summary>
    /// Bumped on every search; only the call whose number still matches when it returns may fill
    /// the list.
    /// </summary>
    private int generation;

    public RechercheViewModel(IApi api, Action<object?> ouvrir)
    {
        this.api = api;
        this.ouvrir = ouvrir;
        texte = PreferencesMenu.Lire().Recherche;
        trouves = [];
    }

    /// <summary>L'onglet prend le devant (<see cref="Montrer"/>), avant que la recherche ne soit relancée.</summary>
    public event Action? Affichee;

    public Task Montrer()
    {
        Affichee?.Invoke();
        // Searching again on show picks up text restored from preferences or data changed since
        // the last visit.
        return Chercher();
    }

    public bool AvecResultats => Trouves.Count > 0;

    /// <summary>
    /// Uses the same trimmed length test as Chercher, so the summary shows the typing hint exactly
    /// when no server call is made.
    /// </summary>
    public string Resume => Texte.Trim().Length >= Minimum
        ? (Trouves.Count != 0 ? Langues.F(T.Recherche_Resume, Trouves.Count) : T.Recherche_Aucun)
        : T.Recherche_Taper;

    /// <summary>Lance une recherche sur ce qui est dans la zone de saisie ; seul le résultat de la dernière
    /// demande compte. Texte vide ou trop court : la liste se vide, pas d'appel au serveur.</summary>
    [RelayCommand]
    public Task Chercher() => Garder(async () =>
    {
        // Taken before the await, so a search started while this one waits makes this result
        // stale.
        int moi = ++generation;
        string recherche = Texte.Trim();
        // Below two trimmed characters the empty result is used, which still clears the list.
        ResultatsRecherche resultats = recherche.Length < Minimum ? ResultatsRecherche.Vide : await api.Rechercher(recherche);
        if (moi != generation)
        {
            return; // une recherche plus récente a déjà pris la place
        }

        List<LigneRecherche> liste = [];
        liste.AddRange(resultats.Mouvements.Select(m => new LigneRecherche(
            T.Menu_Mouvements,
            Langues.Date(m.Date),
            m.Libelle,
            Langues.Montant(m.Montant),
            m.Montant < 0m,
            m)));
        // A document without a date or total gets empty cells, and without a total it is never
        // marked negative.
        liste.AddRange(resultats.Documents.Select(d => new LigneRecherche(
            T.Menu_Documents,
            d.Date is { } date ? Langues.Date(date) : "",
            d.Tiers ?? d.NomFichier,
            d.Total is { } total ? Langues.Montant(total) : "",
            d.Total is { } deTotal && deTotal < 0m,
            d)));
        // Accounts carry no date or amount, so those cells stay empty.
        liste.AddRange(resultats.Comptes.Select(c => new LigneRecherche(
            T.Menu_Comptes,
            "",
            c.Nom,
            "",
            false,
            c)));

        Trouves = liste;
        // The old selection belongs to the replaced list, so it is cleared, which also disables
        // Ouvrir.
        Selection = null;
    });

    /// <summary>Ouvre la ligne choisie dans le panneau de droite.</summary>
    [RelayCommand(CanExecute = nameof(PeutOuvrir))]
    private void Ouvrir() => ouvrir(Selection!.Source);

    private bool PeutOuvrir() => Selection != null;

    /// <summary>Ouvre une ligne depuis le code-behind (double clic) — la première de la liste si aucune
    /// ligne n'est passée.</summary>
    public void OuvrirLigne(LigneRecherche? ligne)
    {
        // With no line given and an empty list there is nothing to open, and the call does
        // nothing.
        LigneRecherche? choisie = ligne ?? Trouves.FirstOrDefault();
        if (choisie != null)
        {
            ouvrir(choisie.Source);
        }
    }

    partial void OnTexteChanged(string value)
    {
        // Saved on every keystroke so the next start restores the text; searching follows at once
        // without awaiting.
        PreferencesMenu.Modifier(v => v with { Recherche = value });
        _ = Chercher();
    }

    partial void OnSelectionChanged(LigneRecherche? value) => OuvrirCommand.NotifyCanExecuteChanged();
}
