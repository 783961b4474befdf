/*
 * Backs a forecast page with three local tabs: a table of monthly lines, a due-items tab and a
 * scenarios tab, the last two handled by child view models that share the same api. Changing
 * Onglet saves the choice to the menu preferences and loads the matching tab through Garder.
 * Relire rebuilds the scenario checkboxes, keeping earlier ticks by id, then fetches the forecast
 * for the ticked ids, and Afficher rebuilds every collection from it. The chosen cell survives
 * reloads, so the detail pane is recomputed from fresh data until Fermer clears it.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// <summary>
/// Onglet « Prévisionnel » : trois onglets locaux sur une même page. Le souvenir du dernier
/// choisi voyage dans les préférences.
/// </summary>
public sealed partial class PrevisionnelViewModel : ViewModelBase
{
    private readonly IApi api;
    /// <summary>
    /// Last forecast received; null until the first load, and every text property returns an empty
    /// string while it is.
    /// </summary>
    private PrevisionnelDto? prev;
    /// <summary>
    /// Row kind and optional month column of the open detail pane; a null column means the detail
    /// covers all months.
    /// </summary>
    private (SortePrevue Sorte, int? Colonne)? caseChoisie;

    public PrevisionnelViewModel(IApi api)
    {
        this.api = api;
        Echeances = new(api);
        Scenarios = new(api);
    }

    public ObservableCollection<LignePrevue> Lignes { get; } = [];
    public ObservableCollection<ChoixScenario> ChoixScenarios { get; } = [];
    public ObservableCollection<LignePrevueDetail> Prochaines { get; } = [];
    public ObservableCollection<LignePrevueDetail> Detail { get; } = [];
    public ObservableCollection<string> Avertissements { get; } = [];
    public ObservableCollection<MoisPrevu> Mois { get; } = [];
    public IReadOnlyList<string> TitresMois { get; private set; } = [];

    public EcheancesViewModel Echeances { get; }
    public ScenariosViewModel Scenarios { get; }

    /// <summary>
    /// The initial value is the stored preference clamped to 0..2, so a stored 5 opens the
    /// scenarios tab and a stored -1 opens the table.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(EstTableau), nameof(EstEcheances), nameof(EstScenarios))]
    public partial int Onglet { get; set; } = Math.Clamp(PreferencesMenu.Lire().OngletPrevisionnel, 0, 2);

    public bool EstTableau => Onglet == 0;
    public bool EstEcheances => Onglet == 1;
    public bool EstScenarios => Onglet == 2;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert))] public partial string? TitreDetail { get; set; }
    [ObservableProperty] public partial string TotalDetail { get; set; } = "";
    [ObservableProperty] public partial bool EditionDepenses { get; set; }
    [ObservableProperty] public partial string MontantDepenses { get; set; } = "";

    public bool VoletOuvert => TitreDetail is not null;

    public string TxtSolde => prev is null ? "" : Langues.F(T.Prev_SoldeAu, DateSolde(prev).ToString("dd/MM", Langues.Affichee), Langues.Montant(prev.SoldeDepart));

    /// <summary>Le mois où le solde atteint son plus bas.</summary>
    public string TxtPointBas => prev is null ? "" : Langues.F(T.Prev_PointBas, Langues.Montant(prev.PointBas.Solde), Langues.Mois(prev.PointBas.Annee, prev.PointBas.Mois));
    /// <summary>
    /// With no forecast the lifted comparison is null &lt; 0, which is false, so nothing is
    /// coloured.
    /// </summary>
    public bool PointBasNegatif => prev?.PointBas.Solde < 0;
    //  Le point bas auquel on aurait droit sans la simulation.
    public string TxtPointBasReel => prev is null
        ? ""
        : Langues.F(T.Prev_PointBasSansSimulation, Langues.Montant(prev.PointBasSansSimulation.Solde), Langues.Mois(prev.PointBasSansSimulation.Annee, prev.PointBasSansSimulation.Mois));
    public bool PointBasReelNegatif => prev?.PointBasSansSimulation.Solde < 0;
    public bool Simule => prev?.Simule == true;
    public bool AucunScenario => ChoixScenarios.Count == 0;
    public bool DetailVide => Detail.Count == 0;

    public string TxtDepenses => prev is null
        ? ""
        : Langues.F(prev.DepensesCourantesFixees ? T.Prev_DepensesFixees : T.Prev_DepensesEstimees, Langues.Montant(prev.DepensesCourantesMensuelles));

    /// <summary>
    /// Takes the latest date among accounts that have one, or Depart when none do; accounts dated
    /// 03/05 and 10/05 give 10/05.
    /// </summary>
    private static DateOnly DateSolde(PrevisionnelDto p)
        => p.Comptes.Where(c => c.Date is not null).Select(c => c.Date!.Value).DefaultIfEmpty(p.Depart).Max();

    /// <summary>
    /// Runs after the value changes; any value other than 1 or 2 reloads the table, including the
    /// scenario list.
    /// </summary>
    partial void OnOngletChanged(int value)
    {
        PreferencesMenu.Modifier(v => v with { OngletPrevisionnel = value });
        Func<Task> charger = value switch
        {
            1 => Echeances.Charger,
            2 => Scenarios.Charger,
            _ => () => Relire(scenarios: true),
        };
        Garder(charger);
    }

    [RelayCommand]
    private void ChoisirOnglet(string onglet) => Onglet = int.Parse(onglet);

    /// <summary>
    /// Relit le prévisionnel et l'onglet ouvert.
    /// </summary>
    [RelayCommand]
    public Task Charger() => Garder(async () =>
    {
        // The forecast is reread whatever the tab, then the open child tab is reloaded as well.
        await Relire(scenarios: true);
        if (Onglet == 1) await Echeances.Charger();
        if (Onglet == 2) await Scenarios.Charger();
    });

    private async Task Relire(bool scenarios)
    {
        if (scenarios)
        {
            var liste = await api.Scenarios();
            // Ticked ids are collected before clearing, so a scenario that still exists keeps its
            // tick and a deleted one simply disappears.
            var choisis = ChoixScenarios.Where(c => c.Coche).Select(c => c.Id).ToHashSet();
            ChoixScenarios.Clear();
            foreach (var s in liste)
                ChoixScenarios.Add(new(s.Id, s.Nom, () => Garder(() => Relire(scenarios: false))) { Coche = choisis.Contains(s.Id) });
        }
        // With nothing ticked the forecast is requested with an empty id list.
        prev = await api.Previsionnel([.. ChoixScenarios.Where(c => c.Coche).Select(c => c.Id)]);
        Afficher(prev);
    }

    private void Afficher(PrevisionnelDto p)
    {
        // Capitalises the first letter of the month formatted in the display culture, turning a
        // lowercase month abbreviation followed by the year into a capitalised one.
        TitresMois = p.Mois.Select(m => char.ToUpper(new DateTime(m.Annee, m.Mois, 1).ToString("MMM yyyy", Langues.Affichee)[0])
                                        + new DateTime(m.Annee, m.Mois, 1).ToString("MMM yyyy", Langues.Affichee)[1..]).ToArray();

        Lignes.Clear();
        Lignes.Add(new(SortePrevue.SoldeDebut, T.Prev_LigneSoldeDebut, p.Mois.Select(m => m.SoldeDebut).ToArray()));
        Lignes.Add(new(SortePrevue.Recettes, T.Prev_LigneRecettes, p.Mois.Select(m => m.Recettes).ToArray()));
        Lignes.Add(new(SortePrevue.Echeances, T.Prev_LigneEcheances, p.Mois.Select(m => m.Echeances).ToArray()));
        Lignes.Add(new(SortePrevue.DepensesCourantes, p.DepensesCourantesFixees ? T.Prev_LigneDepensesFixees : T.Prev_LigneDepensesEstimees, p.Mois.Select(m => m.DepensesCourantes).ToArray()));
        // The hypotheses row and the row without simulation exist only when the forecast is
        // simulated.
        if (p.Simule) Lignes.Add(new(SortePrevue.Hypotheses, T.Prev_LigneHypotheses, p.Mois.Select(m => m.Hypotheses).ToArray()));
        Lignes.Add(new(SortePrevue.SoldeFin, T.Prev_LigneSoldeFin, p.Mois.Select(m => m.SoldeFin).ToArray()));
        if (p.Simule) Lignes.Add(new(SortePrevue.SoldeFinSansSimulation, T.Prev_LigneSoldeFinReel, p.Mois.Select(m => m.SoldeFinSansSimulation).ToArray()));

        // Expanded months are remembered by their (year, month) key and reopened after the
        // rebuild.
        var ouverts = Mois.Where(m => m.Ouvert).Select(m => m.Cle).ToHashSet();
        Mois.Clear();
        foreach (var m in p.Mois)
            Mois.Add(new(m, m.Annee == p.PointBas.Annee && m.Mois == p.PointBas.Mois, p.Simule) { Ouvert = ouverts.Contains((m.Annee, m.Mois)) });

        Prochaines.Clear();
        foreach (var m in p.Prochaines) Prochaines.Add(Ligne(m));

        Avertissements.Clear();
        foreach (var b in p.Bandeaux)
            Avertissements.Add(b.Code == "solde_ancien" && b.Date is { } d
                ? Langues.F(T.Prev_SoldeAncien, b.Compte, Langues.Date(d))
                : Langues.F(T.Prev_SoldeInconnu, b.Compte));

        //  Un détail déjà ouvert suit les données fraîches.
        if (caseChoisie is { } choisie && Lignes.Any(l => l.Sorte == choisie.Sorte))
            Detailler(choisie.Sorte, choisie.Colonne);
        else
            Fermer();
        //  Les couleurs (négatif, point bas) voyagent par de vraies propriétés.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Running-expense movements and unlabelled ones share the generic expenses label; the last
    /// argument marks negative amounts.
    /// </summary>
    private static LignePrevueDetail Ligne(MouvementPrevuDto m)
        => new(Langues.Date(m.Date), m.Genre == GenrePrevu.DepensesCourantes || string.IsNullOrEmpty(m.Libelle) ? T.Prev_LigneDepenses : m.Libelle, Langues.Montant(m.Montant), m.Montant < 0);

    /// <summary>Ouvre le détail d'une ligne du tableau (et de sa colonne, s'il y en a une).</summary>
    public void Choisir(LignePrevue l, int? colonne) => Detailler(l.Sorte, colonne);

    private void Detailler(SortePrevue sorte, int? colonne)
    {
        if (prev is null) return;
        caseChoisie = (sorte, colonne);
        // First day of the second month; column 0 takes every earlier date, so movements dated
        // before the forecast start land there too. With a single month, MaxValue lets column 0
        // take all dates.
        var mois1 = prev.Mois.Count > 1 ? new DateOnly(prev.Mois[1].Annee, prev.Mois[1].Mois, 1) : DateOnly.MaxValue;
        // A null column accepts every date; any other column matches its own year and month
        // exactly.
        bool Colonne(int? col, DateOnly d) => col switch { null => true, 0 => d < mois1, int c => d.Year == prev.Mois[c].Annee && d.Month == prev.Mois[c].Mois };
        bool Sorte(GenrePrevu g) => sorte switch
        {
            SortePrevue.Recettes => g == GenrePrevu.Recette,
            SortePrevue.Echeances => g == GenrePrevu.Echeance,
            SortePrevue.DepensesCourantes => g == GenrePrevu.DepensesCourantes,
            SortePrevue.Hypotheses => g == GenrePrevu.Hypothese,
            //  La colonne réelle n'a pas de mouvements à elle : les hypothèses n'y figurent pas.
            SortePrevue.SoldeFinSansSimulation => g != GenrePrevu.Hypothese,
            _ => true,
        };

        // The opening balance of a column equals the previous column's closing balance, so column
        // 3 lists the movements of column 2; column 0 or a null column gives an empty list.
        var mouvements = sorte == SortePrevue.SoldeDebut
            ? colonne > 0 ? prev.Mouvements.Where(m => Colonne(colonne - 1, m.Date)).ToList() : [] // solde de départ, le 1er est fondateur
            : prev.Mouvements.Where(m => Colonne(colonne, m.Date) && Sorte(m.Genre)).ToList();

        Detail.Clear();
        foreach (var m in mouvements) Detail.Add(Ligne(m));

        // The title reuses the row's displayed name, which already says fixed or estimated for
        // expenses.
        var nom = Lignes.FirstOrDefault(l => l.Sorte == sorte)?.Nom ?? "";
        TitreDetail = $"{nom} — {(colonne is null ? T.Prev_DouzeMois : Langues.Mois(prev.Mois[colonne.Value].Annee, prev.Mois[colonne.Value].Mois))}";
        // The total is the plain sum of the listed amounts, zero when the list is empty.
        TotalDetail = Langues.F(T.Prev_Total, Langues.Montant(mouvements.Sum(m => m.Montant)));
        // DetailVide is computed, not observed, so its change has to be raised by hand.
        OnPropertyChanged(nameof(DetailVide));
    }

    [RelayCommand]
    private void Fermer()
    {
        // Clearing caseChoisie keeps Afficher from reopening the pane on the next reload.
        caseChoisie = null;
        TitreDetail = null;
        Detail.Clear();
    }

    [RelayCommand]
    private void ModifierDepenses()
    {
        Onglet = 0; //  En contexte, le formulaire revient à sa place.
        // Prefills the field with the current monthly amount written by Frequences.
        MontantDepenses = prev is null ? "" : Frequences.Ecrire(prev.DepensesCourantesMensuelles);
        EditionDepenses = true;
    }

    [RelayCommand]
    private void AnnulerDepenses() { EditionDepenses = false; Erreur = null; }

    [RelayCommand]
    private Task EnregistrerDepenses() => Garder(async () =>
    {
        // Unparseable or negative input sets the error and skips the api call; zero is accepted.
        if (Frequences.Lire(MontantDepenses) is not { } montant || montant < 0)
        {
            Erreur = T.Prev_MontantInvalide;
            return;
        }
        await api.FixerDepensesCourantes(montant);
        EditionDepenses = false;
        // Rereads without refreshing scenarios, so the list and its ticks stay as they are.
        await Relire(scenarios: false);
    });

    /// <summary>Rend le contrôle au calcul sur les dépenses du mois.</summary>
    [RelayCommand]
    private Task EstimerDepenses() => Garder(async () =>
    {
        // Sending null hands running expenses back to the estimate.
        await api.FixerDepensesCourantes(null);
        EditionDepenses = false;
        await Relire(scenarios: false);
    });

    /// <summary>
    /// Ouvre l'onglet des échéances avec une échéance préremplie depuis un mouvement,
    /// sans ressaisir le nom ni le montant.
    /// </summary>
    public async Task NouvelleEcheanceDepuis(MouvementDto m)
    {
        // Switching to tab 1 loads the due items through OnOngletChanged; when the tab is already
        // open no change fires, so it is loaded explicitly.
        if (Onglet != 1) Onglet = 1; else await Echeances.Charger();
        // Prefills with an empty id, the movement's label, amount and day of month, and a date one
        // month later; a movement on 15/03 gives day 15 and 15/04.
        Echeances.Preremplir(new(Guid.Empty, m.Libelle, m.Montant, 1, m.Date.Day, m.Date.AddMonths(1), null, m.CompteId,
            Previsionnel.Recurrents.Normaliser(m.Libelle), 0));
    }
}
