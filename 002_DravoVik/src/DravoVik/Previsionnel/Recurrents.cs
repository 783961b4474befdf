using System.Globalization;
using System.Text;

namespace DravoVik.Previsionnel;

/// <summary>
/// Charges détectées automatiquement dans l'historique des mouvements, pour les proposer à l'ajout.
///
/// On repère les libellés (normalisés : casse, accents, chiffres) revenant à peu près chaque mois
/// pour un montant voisin, au moins trois fois ; les virements entre comptes sont écartés avant
/// de compter. Le jour proposé est le plus fréquent des jours d'apparition, puis le plus récent
/// s'il y a égalité. Un libellé déjà sur la liste n'est jamais proposé.
/// </summary>
public static class Recurrents
{
    /// <summary>Nombre d'apparitions à partir duquel un libellé est proposé.</summary>
    public const int MinimumOccurrences = 3;

    /// <summary>Mois d'historique observés avant la date du jour.</summary>
    public const int MoisObserves = 6;

    /// <summary>Écart en jours admis entre deux apparitions successives d'une même charge.</summary>
    public const int EcartMinJours = 25, EcartMaxJours = 35;

    /// <summary>Écart maximal en jours entre les deux côtés d'un virement entre comptes.</summary>
    public const int JoursVirement = 3;

    /// <summary>
    /// Au-delà de ce nombre de mouvements sur la période, un libellé n'est pas examiné.
    /// </summary>
    public const int MaxParLibelle = 60;

    /// <summary>
    /// Deux mouvements de même libellé sont la même charge si leur écart ne dépasse pas 20 %
    /// du montant de référence.
    /// </summary>
    public const decimal EcartMontant = 0.20m;

    /// <summary>
    /// Normalise un libellé de relevé en clé stable : majuscules, accents retirés, mots contenant
    /// un chiffre ôtés, autres caractères que des lettres remplacés par des espaces.
    /// </summary>
    public static string Normaliser(string libelle)
    {
        var s = new StringBuilder();
        // A null separator splits on any whitespace. FormD splits accented letters into base
        // letter plus mark, so the marks can be dropped below.
        foreach (var mot in libelle.Normalize(NormalizationForm.FormD).ToUpperInvariant()
            .Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            // A word holding any digit is dropped whole, so "A123" and "12/2026" vanish and the
            // same charge keeps one key from month to month.
            if (mot.Any(char.IsDigit)) continue;   // dates, références : rien à l'identité du libellé
            s.Append(' ');
            foreach (var c in mot)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;  // accent décomposé
                s.Append(char.IsLetter(c) ? c : ' ');
            }
        }
        // Joining the non-empty pieces collapses repeated spaces and trims the ends. A label made
        // only of digit words becomes "", which Suggestions skips.
        return string.Join(' ', s.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Les virements entre deux comptes figurent dans leurs deux relevés : un débit et un crédit
    /// de même montant, sur deux comptes distincts, à au plus <see cref="JoursVirement"/> jours
    /// d'écart. On les ôte, des deux côtés, avant de compter.
    /// </summary>
    public static List<MouvementPasse> SansVirements(IEnumerable<MouvementPasse> historique)
    {
        var l = historique.ToList();
        var pris = new bool[l.Count];                       // un mouvement sert une fois
        // Zero amounts are left out, and grouping is on the absolute amount, so a -200 and a +200
        // meet in one group.
        foreach (var g in Enumerable.Range(0, l.Count).Where(i => l[i].Montant != 0m)
            .GroupBy(i => Math.Abs(l[i].Montant)))          // même montant
        {
            var credits = g.Where(i => l[i].Montant > 0m).ToList();
            var debits = g.Where(i => l[i].Montant < 0m).ToList();
            foreach (var d in debits)                      // chaque débit, avec le crédit le plus proche en date
            {
                // Only an unused positive amount on another account within JoursVirement days
                // qualifies. The nearest date wins, so a -200 on the 5th pairs with a +200 on the
                // 6th rather than one on the 8th.
                var k = credits.Where(k => !pris[k] && l[k].CompteId != l[d].CompteId &&
                        Math.Abs(l[k].Date.DayNumber - l[d].Date.DayNumber) <= JoursVirement)
                    .OrderBy(k => Math.Abs(l[k].Date.DayNumber - l[d].Date.DayNumber)).Cast<int?>().FirstOrDefault();
                // Both sides are marked, so neither can pair again and both leave the history. A
                // debit with no match stays.
                if (k is { } j) pris[d] = pris[j] = true;
            }
        }
        // The output keeps the input order, minus the paired movements.
        return l.Where((m, i) => !pris[i]).ToList();
    }

    /// <summary>
    /// Plus longue suite de mouvements qui vont ensemble. Un mouvement rejoint la suite s'il est
    /// proche du montant de référence et suit le précédent de 25 à 35 jours ; la suite retenue est
    /// la plus longue parmi toutes les références possibles.
    /// </summary>
    private static List<MouvementPasse> PlusLongueSuite(List<MouvementPasse> l)
    {
        var meilleure = new List<MouvementPasse>();
        // Each index b is tried as the reference and as the end of the chain. With the inner loops
        // this is cubic in the count, which is why Suggestions skips labels with more than
        // MaxParLibelle movements.
        for (int b = 0; b < l.Count; b++)
        {
            var reference = l[b].Montant;
            if (reference == 0m) continue;  // un mouvement nul : jamais une charge
            // A match needs the same sign and a gap of at most 20 % of the reference. With -820,
            // amounts from -984 to -656 match; -800 does and -45 does not.
            bool Proche(MouvementPasse t) => Math.Sign(t.Montant) == Math.Sign(reference) &&
                Math.Abs(t.Montant - reference) <= EcartMontant * Math.Abs(reference);
            // longueur[d] is the longest chain ending at d. precedent[d] is the index before d in
            // that chain, or -1 at its start.
            var longueur = new int[b + 1]; var precedent = new int[b + 1];
            for (int d = 0; d <= b; d++)
            {
                (longueur[d], precedent[d]) = (Proche(l[d]) ? 1 : 0, -1);
                if (longueur[d] == 0) continue;
                for (int i = 0; i < d; i++)
                    if (longueur[i] > 0)
                    {
                        // The list is sorted by date, so the gap is never negative. Two movements
                        // on the same day (gap 0) never link.
                        var ecart = l[d].Date.DayNumber - l[i].Date.DayNumber;
                        if (ecart >= EcartMinJours && ecart <= EcartMaxJours && longueur[i] + 1 > longueur[d])
                            (longueur[d], precedent[d]) = (longueur[i] + 1, i);
                    }
            }
            // Using < rather than <= lets a later reference of equal length replace the earlier
            // one, so on a tie the most recent ending wins. l[b] always matches itself, so
            // longueur[b] is at least 1.
            if (longueur[b] < meilleure.Count) continue;  // plus courte que la meilleure : ignorée
            var suite = new List<MouvementPasse>();
            // The chain is walked back through precedent from b and rebuilt oldest first.
            for (int d = b; d >= 0; d = precedent[d]) suite.Insert(0, l[d]);
            meilleure = suite;
        }
        return meilleure;
    }

    /// <summary>
    /// Charges détectées qui ne sont pas déjà sur la liste, en décaissement comme en encaissement.
    /// Le jour est le plus fréquent des jours d'apparition, et le plus récent s'il y a égalité ;
    /// le début est l'échéance du mois qui suit la dernière apparition.
    /// <paramref name="aujourdhui"/> fixe la période : les <see cref="MoisObserves"/> mois qui le précèdent.
    /// </summary>
    public static List<SuggestionDto> Suggestions(IEnumerable<MouvementPasse> historique,
        IEnumerable<string> exclues, DateOnly aujourdhui)
    {
        // OfType drops null entries from the exclusion list.
        var aExclure = exclues.OfType<string>().ToHashSet();   // clés déjà sur la liste
        // The lower bound is exclusive. With aujourdhui 2027-01-15 the period is 2026-07-16 to
        // 2027-01-15, so a movement on 2026-05-10 is not counted.
        var depuis = aujourdhui.AddMonths(-MoisObserves);  // six mois observés
        var suggestions = new List<SuggestionDto>();
        // Transfers are removed from the full history before the date filter, so a pair can still
        // match when one side falls just outside the period.
        foreach (var g in SansVirements(historique)
            .Where(m => m.Date > depuis && m.Date <= aujourdhui).GroupBy(m => Normaliser(m.Libelle)))
        {
            // An empty key means the label was only digits. Labels above MaxParLibelle are skipped
            // without being examined.
            if (g.Key == "" || aExclure.Contains(g.Key) || g.Count() > MaxParLibelle) continue;
            var serie = PlusLongueSuite(g.OrderBy(m => m.Date).ToList());
            if (serie.Count < MinimumOccurrences) continue;
            // The suggestion takes the label text, amount and account of the last movement in the
            // chain.
            var dernier = serie[^1];
            // The most frequent day of the month wins, and the latest date breaks a tie. For days
            // 1, 2, 1 the result is 1.
            var jour = serie.GroupBy(m => m.Date.Day)
                .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Max(m => m.Date)).First().Key;
            // Starting from the first day of the month makes AddMonths move one whole month,
            // whatever the day of the last movement.
            var echeanceMoisSuivant = Calcul.Premier(dernier.Date).AddMonths(1);
            suggestions.Add(new SuggestionDto(g.Key, dernier.Libelle, dernier.Montant, jour,
                new DateOnly(echeanceMoisSuivant.Year, echeanceMoisSuivant.Month,
                    Math.Min(jour, DateTime.DaysInMonth(echeanceMoisSuivant.Year, echeanceMoisSuivant.Month))),
                dernier.CompteId, serie.Count));
        }
        // The order is by label under the current culture, ignoring case, so it can differ between
        // machines.
        return suggestions.OrderBy(s => s.Libelle, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>Autotest court : normalisation, détection sur montant variable, virements entre comptes.</summary>
    internal static void AutoTest()
    {
        void V(bool ok, string message)
        {
            if (!ok) throw new Exception("Récurrents : " + message);
        }

        // Normalisation : chiffres du libellé ignorés (dates, références), accents repliés.
        V(Normaliser("Prélèvement  Free Mobile 12/2026 réf. A123") == "PRELEVEMENT FREE MOBILE REF",
          "normalisation : " + Normaliser("Prélèvement  Free Mobile 12/2026 réf. A123"));
        // The dot in "SEG.REAS" becomes a space, and a label made only of digit words gives "".
        V(Normaliser("GENERALI SEG.REAS A48037642333") == "GENERALI SEG REAS" && Normaliser("12/01 1234") == "",
          "normalisation des références");

        var compte = Guid.NewGuid();
        var depuis = MakeDate(2027, 1, 15);
        var historique = new List<MouvementPasse>
        {
            // Loyer : montant constant, trois mois consécutifs.
            new(compte, MakeDate(2026, 10, 1), "PRLV LOYER REF 101", -800m),
            new(compte, MakeDate(2026, 11, 2), "PRLV LOYER REF 102", -800m),
            new(compte, MakeDate(2026, 12, 1), "Prlv loyer réf 103", -800m),   // le plus récent fait référence
            // Abonnement : deux occurrences seulement.
            new(compte, MakeDate(2026, 11, 20), "NETFLIX", -13.99m),
            new(compte, MakeDate(2026, 12, 20), "NETFLIX", -13.99m),
            // Électricité : libellé constant, montant trop variable.
            new(compte, MakeDate(2026, 10, 8), "EDF", -60m),
            new(compte, MakeDate(2026, 11, 8), "EDF", -95m),
            new(compte, MakeDate(2026, 12, 8), "EDF", -61m),
            // Spotify : déjà sur la liste.
            new(compte, MakeDate(2026, 10, 12), "SPOTIFY", -9.99m),
            new(compte, MakeDate(2026, 11, 12), "SPOTIFY", -9.99m),
            new(compte, MakeDate(2026, 12, 12), "SPOTIFY", -9.99m),
            // Épicerie : deux achats le même jour, pas de suite mensuelle de trois.
            new(compte, MakeDate(2026, 11, 3), "CARREFOUR", -50m),
            new(compte, MakeDate(2026, 11, 3), "CARREFOUR", -45m),
            new(compte, MakeDate(2026, 12, 3), "CARREFOUR", -48m),
            // Salaire : la première apparition tombe hors de la période observée.
            new(compte, MakeDate(2026, 5, 10), "SALAIRE", 2000m),
            new(compte, MakeDate(2026, 12, 10), "SALAIRE", 2000m),
            new(compte, MakeDate(2027, 1, 10), "SALAIRE", 2100m)
        };
        // Épargne : virements réguliers entre deux comptes, présents dans les deux relevés.
        var epargne = Guid.NewGuid();
        // Each saving is a -200 and a +200 one day apart on two accounts, so SansVirements removes
        // both sides.
        foreach (var (mois, jour) in new[] { (10, 5), (11, 5), (12, 5) })
        {
            historique.Add(new(compte, MakeDate(2026, mois, jour), "VIR EPARGNE", -200m));
            historique.Add(new(epargne, MakeDate(2026, mois, jour + 1), "VIR EPARGNE", 200m));
        }
        // Only the rent should remain. NETFLIX has two movements, the EDF 95 is outside 20 % of
        // 61, the CARREFOUR pair shares a day, and the SALAIRE of May is outside the period.
        var suggestion = Suggestions(historique, new[] { "SPOTIFY" }, depuis);
        V(suggestion is [{ CleLibelle: "PRLV LOYER REF", Libelle: "Prlv loyer réf 103", Montant: -800m, Jour: 1, Occurrences: 3 }]
            && suggestion[0].Debut == MakeDate(2027, 1, 1)
            && suggestion[0].CompteId == compte,
          "suggestions : " + string.Join(" ; ", suggestion));

        // Un achat isolé au milieu d'une charge mensuelle n'interrompt pas la suite.
        var agence = new List<MouvementPasse>
        {
            new(compte, MakeDate(2026, 9, 1), "AGENCE DUPONT", -800m),
            new(compte, MakeDate(2026, 10, 1), "AGENCE DUPONT", -800m),
            new(compte, MakeDate(2026, 11, 1), "AGENCE DUPONT", -820m),
            new(compte, MakeDate(2026, 11, 15), "AGENCE DUPONT", -45m),
            new(compte, MakeDate(2026, 12, 1), "AGENCE DUPONT", -820m)
        };
        // The 45 on the 15th is not close to -820 and is skipped, so the chain of four stays
        // whole.
        V(Suggestions(agence, Array.Empty<string>(), depuis) is [{ Montant: -820m, Jour: 1, Occurrences: 4 }],
          "achat isolé : " + string.Join(" ; ", Suggestions(agence, Array.Empty<string>(), depuis)));

        V(SansVirements(new[] { new MouvementPasse(compte, MakeDate(2026, 12, 1), "X", -50m),
              new MouvementPasse(compte, MakeDate(2026, 12, 1), "Y", 50m),
              new MouvementPasse(epargne, MakeDate(2026, 12, 9), "Z", 50m) }).Count == 3,
          "même compte ou plus de 3 jours : pas un virement");

        // Un libellé trop fréquent dépasse le seuil et n'est pas examiné : la mesure reste rapide.
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // 2000 movements under one label are more than MaxParLibelle, so they are skipped and the
        // time stays short.
        V(Suggestions(Enumerable.Range(0, 2000).Select(i => new MouvementPasse(compte,
            MakeDate(2026, 8, 1).AddDays(i % 160), "BIZUM", -10 - i % 7)).ToList(), new string[0], depuis).Count == 0
            && sw.ElapsedMilliseconds < 1000,
          $"2 000 mouvements du même libellé : {sw.ElapsedMilliseconds} ms");

        // Salaire : avec l'apparition de novembre, la suite atteint trois ; le jour est le 10.
        historique.Add(new MouvementPasse(compte, MakeDate(2026, 11, 10), "SALAIRE", 2100m));
        // The rent is now excluded as well. The November salary completes the 10th-of-month chain,
        // so the next due date is 2027-02-10.
        var tard = Suggestions(historique, new[] { "SPOTIFY", "PRLV LOYER REF" },
            depuis);
        V(tard is [{ CleLibelle: "SALAIRE", Montant: 2100m, Jour: 10, Debut.Month: 2 }],
          "salaire : " + string.Join(" ; ", Suggestions(historique,
              new[] { "SPOTIFY", "PRLV LOYER REF" }, depuis)));
    }

    internal static DateOnly MakeDate(int a, int m, int j) => new(a, m, j);
}
