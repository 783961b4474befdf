/*
 * Tests Calcul.Calculer, which projects twelve chained months from a Situation of accounts,
 * statement balances, past movements, scheduled items and monthly running expenses, optionally
 * applying scenarios. Checked are the starting balance taken from the latest anchor, expenses
 * fixed or estimated from history, the low point with and without simulation, banners for missing
 * or dated balances, and the dates Occurrences yields inside a period. A fixed today keeps every
 * result deterministic.
 */
using DravoVik.Previsionnel;
using Xunit;

namespace DravoVik.Tests.Previsionnel;

public class CalculTests
{
    static readonly DateOnly Aujourdhui = new(2027, 1, 15);
    static readonly Guid Courant = Guid.NewGuid(), Epargne = Guid.NewGuid();

    static DateOnly D(string iso) => DateOnly.Parse(iso, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The day of the month comes from the start date, the account is always Courant, and the key
    /// is Recurrents.Normaliser of the label.
    /// </summary>
    static EcheanceDto Echeance(string libelle, decimal montant, int? frequence, string debut, string? fin = null)
        => new(Guid.NewGuid(), libelle, montant, frequence, D(debut).Day, D(debut), fin is null ? null : D(fin), Courant,
            Recurrents.Normaliser(libelle), 1);

    static Situation Situation(decimal? depenses, params EcheanceDto[] echeances)
        => new([new(Courant, "Compte courant", 1000m, Aujourdhui)], [], [], echeances, depenses);

    /// <summary>
    /// January: the 1st and 5th are past, leaving 1000 × 16/31 = 516.13 of expenses, so 483.87;
    /// February and March add 2000 - 800 - 1000 = 200 each, April adds 200 - 3000, giving the low
    /// of -1916.13; eight more months of +200 end at -316.13.
    /// </summary>
    [Fact]
    public void Calculer_projette_douze_mois_enchaines_et_leur_point_bas()
    {
        // Net +200 par mois, sauf un achat de 3 000 en avril.
        var p = Calcul.Calculer(Situation(1000m,
            Echeance("SALAIRE", 2000m, 1, "2026-01-01"), Echeance("LOYER", -800m, 1, "2026-01-05"),
            Echeance("VOITURE", -3000m, null, "2027-04-20")), Aujourdhui, []);

        Assert.Equal(12, p.Mois.Count);
        Assert.Equal((2027, 1), (p.Mois[0].Annee, p.Mois[0].Mois));
        Assert.Equal((2027, 12), (p.Mois[11].Annee, p.Mois[11].Mois));
        // Zip pairs each month with the one before it, so every month must open on the previous
        // month's closing balance.
        Assert.All(p.Mois.Skip(1).Zip(p.Mois), x => Assert.Equal(x.Second.SoldeFin, x.First.SoldeDebut));
        // Janvier : rien après le 15 hormis 16/31 des dépenses courantes.
        Assert.Equal(1000m - 516.13m, p.Mois[0].SoldeFin);
        Assert.Equal(new PointBasDto(2027, 4, 483.87m + 400m - 2800m), p.PointBas);
        Assert.Equal(p.PointBas, p.PointBasSansSimulation);
        Assert.Equal(-316.13m, p.Mois[11].SoldeFin);
        Assert.Equal(new[] { "SALAIRE", "LOYER" }, p.Prochaines.Select(m => m.Libelle));
        Assert.False(p.Simule);
        Assert.Empty(p.Bandeaux);
    }

    /// <summary>
    /// The starting balance is the later of the entered 1000 and the statement's 500, plus
    /// movements after that date up to today; a movement dated on the anchor day, the -100 of the
    /// 5th, is not added again, so 1000 - 10 = 990 or 500 - 10 = 490, and the date kept is that of
    /// the last movement applied.
    /// </summary>
    [Theory]
    [InlineData("2027-01-10", "2027-01-03", 990, true)]    // saisi plus récent
    [InlineData("2027-01-03", "2027-01-10", 490, false)]   // relevé plus récent
    [InlineData("2027-01-05", "2027-01-05", 990, true)]    // égalité : le saisi l'emporte
    public void Le_depart_part_du_solde_le_plus_recent_reporte_des_mouvements_suivants(string saisiLe, string releveLe,
        int attendu, bool saisi)
    {
        // Seul le -10 du 12 suit les deux ancres ; le +7 du 20 est à venir.
        var s = new Situation([new(Courant, "Compte courant", 1000m, D(saisiLe))],
            [new(Courant, D(releveLe), -20m, 500m)],
            [new(Courant, D("2027-01-05"), "CARREFOUR", -100m), new(Courant, D("2027-01-12"), "BAR", -10m),
             new(Courant, D("2027-01-20"), "BIZUM", 7m)],
            [], 0m);

        var p = Calcul.Calculer(s, Aujourdhui, []);

        Assert.Equal(new DepartCompteDto(Courant, "Compte courant", attendu, D("2027-01-12"), saisi), Assert.Single(p.Comptes));
        Assert.Equal(attendu, p.SoldeDepart);
        Assert.Equal(attendu, p.Mois[0].SoldeDebut);
    }

    /// <summary>
    /// Only October to December count; the paired -200/+200 between two accounts and the rent
    /// matching the LOYER item are removed, leaving 300 a month, and January takes 16/31 of it,
    /// 154.84 for 300 or 309.68 for 600.
    /// </summary>
    [Theory]
    [InlineData(null, 300, false)]
    [InlineData(600, 600, true)]
    public void Les_depenses_courantes_sont_fixees_ou_estimees_sans_virements_ni_echeances(int? fixees, int attendu, bool fixe)
    {
        // Estimation : les débits d'octobre à décembre, virement et loyer ôtés, soit 900 / 3.
        var historique = new List<MouvementPasse>
        {
            new(Courant, D("2026-09-30"), "HORS PERIODE", -999m),
            new(Courant, D("2026-11-10"), "VIR EPARGNE", -200m), new(Epargne, D("2026-11-11"), "VIR EPARGNE", 200m),
            new(Courant, D("2027-01-02"), "MOIS EN COURS", -999m),
        };
        foreach (var mois in new[] { 10, 11, 12 })
        {
            historique.Add(new(Courant, new(2026, mois, 3), "CARREFOUR", -300m));
            historique.Add(new(Courant, new(2026, mois, 5), "LOYER 2026", -800m));
        }
        var s = new Situation([new(Courant, "Compte courant", 0m, Aujourdhui)], [], historique,
            [Echeance("LOYER", -800m, 1, "2026-01-05")], fixees);

        var p = Calcul.Calculer(s, Aujourdhui, []);

        Assert.Equal(((decimal)attendu, fixe), (p.DepensesCourantesMensuelles, p.DepensesCourantesFixees));
        Assert.Equal(-Math.Round(attendu * 16m / 31, 2), p.Mois[0].DepensesCourantes);
        Assert.All(p.Mois.Skip(1), m => Assert.Equal(-attendu, m.DepensesCourantes));
    }

    /// <summary>
    /// Monthly hypotheses: January 0, February +100, March +100 - 500 = -400, April +100, May 0, a
    /// net -200 that stays from May onwards, while the unsimulated balances and low point keep the
    /// scenario-free values.
    /// </summary>
    [Fact]
    public void Un_scenario_change_le_solde_de_fin_mais_pas_celui_sans_simulation()
    {
        var s = Situation(1000m, Echeance("SALAIRE", 2000m, 1, "2026-01-01"));
        var scenario = new ScenarioDto(Guid.NewGuid(), "Travaux",
            [new("Devis", -500m, D("2027-03-10"), null, null), new("Location", 100m, D("2027-02-01"), 1, D("2027-04-30"))], 1);

        var sans = Calcul.Calculer(s, Aujourdhui, []);
        var avec = Calcul.Calculer(s, Aujourdhui, [scenario]);

        Assert.True(avec.Simule);
        Assert.Equal(new[] { 0m, 100m, -400m, 100m, 0m }, avec.Mois.Take(5).Select(m => m.Hypotheses));
        Assert.Equal(sans.Mois.Select(m => m.SoldeFin), avec.Mois.Select(m => m.SoldeFinSansSimulation));
        Assert.Equal(sans.Mois.Select(m => m.SoldeFin - 200m).Skip(4), avec.Mois.Select(m => m.SoldeFin).Skip(4));
        Assert.Equal(sans.PointBas, avec.PointBasSansSimulation);
        Assert.All(avec.Mouvements.Where(m => m.Genre == GenrePrevu.Hypothese), m => Assert.Equal(scenario.Id, m.SourceId));
    }

    /// <summary>
    /// A null balance gives solde_inconnu with no date and adds nothing to the start, 1000 + 5000 =
    /// 6000; the balance from 2026-12-01 gives solde_ancien and today's gives no banner, with
    /// banners in account order.
    /// </summary>
    [Fact]
    public void Un_compte_sans_solde_ou_au_solde_ancien_a_son_bandeau()
    {
        var inconnu = Guid.NewGuid();
        var s = new Situation(
            [new(Courant, "Compte courant", 1000m, Aujourdhui), new(inconnu, "Carte bancaire", null, null),
             new(Epargne, "Livret", 5000m, D("2026-12-01"))],
            [], [], [], 0m);

        var p = Calcul.Calculer(s, Aujourdhui, []);

        Assert.Equal(new BandeauDto[] { new("solde_inconnu", inconnu, "Carte bancaire", null),
            new("solde_ancien", Epargne, "Livret", D("2026-12-01")) }, p.Bandeaux);
        Assert.Equal(6000m, p.SoldeDepart);
    }

    /// <summary>
    /// Day 31 is cut to 28 and 30 in short months yet returns to 31 in March; a null frequency
    /// gives one date, a start on the lower bound is excluded, and every two months from 5 November
    /// yields 5 January and 5 March, the end date included.
    /// </summary>
    [Theory]
    [InlineData("2027-01-31", 1, null, "2027-01-31 2027-02-28 2027-03-31 2027-04-30")]   // ramené aux mois courts
    [InlineData("2027-03-10", null, null, "2027-03-10")]                                 // une seule fois
    [InlineData("2027-01-01", null, null, "")]                                           // borne basse exclue
    [InlineData("2026-11-05", 2, "2027-03-05", "2027-01-05 2027-03-05")]                 // fin incluse
    public void Occurrences_dans_la_periode(string debut, int? frequence, string? fin, string attendues)
    {
        var dates = Calcul.Occurrences(D(debut), frequence, D(debut).Day, fin is null ? null : D(fin), D("2027-01-01"), D("2027-04-30"));

        Assert.Equal(attendues, string.Join(' ', dates.Select(d => d.ToString("yyyy-MM-dd"))));
    }
}
