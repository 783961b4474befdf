/*
 * Holds the home screen state for one month: a summary read from the API, up to ten of its latest
 * movements formatted for display, and an optional forecast low point. Charger reads the month and
 * the low point, while the month commands shift Annee and Mois and reread only the summary, so the
 * low point keeps its last value. After each read, one change notification refreshes every
 * computed property. The remaining commands just forward to the callbacks given to the
 * constructor.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>Un des derniers mouvements du mois, déjà formaté.</summary>
public sealed record LigneMouvement(string DateComptable, string Libelle, string MontantFormate, bool EstDepense);

/// <summary>
/// Le mois en cours, les derniers mouvements, et le point bas à venir.
/// </summary>
public sealed partial class AccueilViewModel : ViewModelBase
{
    private readonly IApi api;
    private readonly Action<string> versDocuments;
    private readonly Action<Sens> importer;
    private readonly Action? versPrevisionnel;

    public AccueilViewModel(IApi api, Action<string> versDocuments, Action<Sens> importer,
        Action? versPrevisionnel = null)
    {
        this.api = api;
        this.versDocuments = versDocuments;
        this.importer = importer;
        this.versPrevisionnel = versPrevisionnel;
        // Year and month start from today; nothing is read until Charger runs.
        annee = DateTime.Today.Year;
        mois = DateTime.Today.Month;
    }

    [ObservableProperty] private int annee;
    [ObservableProperty] private int mois;

    public ObservableCollection<LigneMouvement> Derniers { get; } = new();

    private ResumeMois? resume;
    private PointBasDto? pointBas;

    // Libellé du mois, en toutes lettres — « mai 2026 », jamais « 05/2026 ».
    public string TitreMois
    {
        get
        {
            var m = new DateTime(Annee, Mois, 1).ToString("MMMM yyyy", Langues.Affichee);
            // Uppercases only the first character, so "mai 2026" becomes "Mai 2026".
            return char.ToUpper(m[0]) + m[1..];
        }
    }

    public string Depenses => Langues.Montant(resume?.Depenses ?? 0m);
    public string Recettes => Langues.Montant(resume?.Recettes ?? 0m);
    /// <summary>
    /// A missing summary counts as zero on both sides; recettes 1200 and depenses 1500 give -300,
    /// and SoldeNegatif is then true.
    /// </summary>
    public string Solde => Langues.Montant((resume?.Recettes ?? 0m) - (resume?.Depenses ?? 0m));
    public bool SoldeNegatif => (resume?.Recettes ?? 0m) < (resume?.Depenses ?? 0m);
    public bool AucunMouvement => Derniers.Count == 0;

    public int AVerifier => resume?.AVerifier ?? 0;
    public int ARapprocher => resume?.ARapprocher ?? 0;
    public int EnErreur => resume?.EnErreur ?? 0;

    // Le compte en mots, avec chiffre — « 3 à contrôler ».
    public string TxtAVerifier => string.Format(T.Mois_AVerifier, AVerifier);
    public string TxtARapprocher => string.Format(T.Mois_ARapprocher, ARapprocher);
    public string TxtEnErreur => string.Format(T.Mois_EnErreur, EnErreur);

    public bool AvecPointBas => pointBas is not null;
    public string PointBas => pointBas is null ? "" : Langues.Montant(pointBas.Solde);
    public string PointBasMois => pointBas is null ? "" : Langues.F(T.Mois_PointBasMois, Langues.Mois(pointBas.Annee, pointBas.Mois));
    /// <summary>
    /// With no low point the lifted comparison yields false rather than throwing.
    /// </summary>
    public bool PointBasNegatif => pointBas?.Solde < 0m;

    [RelayCommand]
    public Task Charger() => Lire(true);

    // Le point bas voyage avec tous les comptes : on ne le reprend qu'au
    // chargement, pas quand on ne fait que changer de mois.
    private Task Lire(bool avecPointBas) => Garder(async () =>
    {
        resume = await api.Resume(Annee, Mois);
        Derniers.Clear();
        // Only the first ten movements are shown, and a negative amount marks the line as an
        // expense.
        foreach (var m in resume.Derniers.Take(10))
            Derniers.Add(new LigneMouvement(Langues.Date(m.Date), m.Libelle,
                Langues.Montant(m.Montant), m.Montant < 0m));
        if (avecPointBas)
            try { pointBas = (await api.Previsionnel([])).PointBas; }
            catch (ApiException e) when (e is not ApiSessionException) { pointBas = null; }
        // An empty property name tells bindings that everything changed, which covers the computed
        // properties that raise no notification of their own.
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand] private Task MoisPrecedent() => Decaler(-1);
    [RelayCommand] private Task MoisSuivant() => Decaler(+1);

    private Task Decaler(int n)
    {
        // AddMonths handles the year boundary: January 2026 shifted by -1 gives December 2025.
        var d = new DateTime(Annee, Mois, 1).AddMonths(n);
        (Annee, Mois) = (d.Year, d.Month);
        return Lire(false);
    }

    [RelayCommand]
    private void VoirDocuments(string etat) => versDocuments(etat);

    [RelayCommand]
    private void ImporterDepense() => importer(Sens.Depense);

    [RelayCommand]
    private void ImporterRecette() => importer(Sens.Recette);

    /// <summary>
    /// Does nothing when no callback was supplied.
    /// </summary>
    [RelayCommand]
    private void VoirPrevisionnel() => versPrevisionnel?.Invoke();
}
