/*
 * Holds the records for a party and an invoice line extracted from a PDF, plus small private state
 * classes for the PDF reader. Each state class stores the context a LINQ predicate or projection
 * needs, such as rows, a VAT rate, column positions or exclusion ranges, and exposes it through
 * instance methods. Callers must assign the fields first. Those declared with null! are read
 * without null checks.
 */
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

public record TiersPdf(
    string? Nom,
    string? Societe,
    string? NumeroFiscal,
    string? Adresse,
    string? CodePostal,
    string? Ville,
    string? Pays,
    string? Email,
    string? Telephone);

public record LignePdf(
    string Designation,
    decimal Quantite,
    decimal PrixUnitaireHT,
    decimal TauxTva);

public static partial class LecturePdfLocale
{
    private sealed class LineParseState
    {
        public Rangee Row;
        public decimal tvaDocument;
        public List<(decimal, bool)> nombres = null!;

        /// <summary>
        /// True when x lies less than 40 units from the last cell's X. Row needs at least one cell,
        /// or the ^1 index throws.
        /// </summary>
        internal bool IsNearLastCellX(double x) =>
            Math.Abs(Row.Cellules[^1].X - x) < 40;

        internal decimal ResolveVatRate(IEnumerable<(decimal, bool)> autres)
        {
            // A flagged number counts as a rate only if it is at most 30. An unflagged one counts
            // only if TauxUsuels contains it. If nothing matches, the default tuple gives 0 and
            // the document rate is used. For example, [(120,false),(20,true)] gives 20.
            var taux = autres.FirstOrDefault(n => n.Item2 ? n.Item1 <= 30 : TauxUsuels.Contains(n.Item1)).Item1;
            return taux > 0 ? taux : tvaDocument;
        }

        /// <summary>
        /// The int in the pair is an index into nombres, not a value.
        /// </summary>
        internal bool IsUnflaggedNumber((decimal, int) x) => !nombres[x.Item2].Item2;
    }

    private sealed record CandidatePair<T1, T2>(T1 First, T2 Second);

    private sealed class NeighbourPairFilter
    {
        public CandidatePair<(decimal, bool, int), (decimal, bool, int)> Pair = null!;

        /// <summary>
        /// Comparison is by index, so equal amounts at other positions are kept.
        /// </summary>
        internal bool IsOutsidePair((decimal, bool, int) x) =>
            x.Item3 != Pair.First.Item3 && x.Item3 != Pair.Second.Item3;
    }

    private sealed class AliexpressState
    {
        public List<(string, decimal, int?)> articles = null!;
        public decimal totalTTC;
        public decimal tva;

        internal int ComputeQuantity((string, decimal, int?) a)
        {
            // An explicit quantity wins. Otherwise, when there is a single article, the quantity
            // is estimated from the order total. For example, total 30.50 at price 10 estimates 3,
            // and the gap of 0.50 is within 3.05, so 3 is used. Any other case falls back to 1.
            if (a.Item3 is { } quantite)
                return quantite;
            if (articles.Count == 1)
            {
                var estime = Math.Round(totalTTC / a.Item2);
                if (estime >= 1 && Math.Abs(totalTTC - estime * a.Item2) <= totalTTC * 0.10m)
                    return (int)estime;
            }
            return 1;
        }

        /// <summary>
        /// tva is a percentage. With 20, a TTC of 120 becomes 120 / 1.2 = 100, rounded to 6
        /// decimals.
        /// </summary>
        internal decimal ToExcludingVat(decimal ttc) =>
            Math.Round(ttc / (1 + tva / 100), 6);

        internal LignePdf BuildLine((string, decimal, int?) a) =>
            new(a.Item1 == "" ? "Article AliExpress" : a.Item1, ComputeQuantity(a), ToExcludingVat(a.Item2), tva);

        /// <summary>
        /// Uses the TTC price, unlike BuildLine, which stores the HT price.
        /// </summary>
        internal decimal ComputeLineTotal((string, decimal, int?) a) =>
            ComputeQuantity(a) * a.Item2;
    }

    private sealed class ArticleTableState
    {
        public decimal tva;
        public int debut;
        public int fin;
        public double[] colonnesMontant = null!;
        public List<Rangee> rangees = null!;
        public Dictionary<int, List<string>> avant = null!;
        public bool dessus;
        public int donnees;
        public bool numeros;
        public Dictionary<int, List<string>> apres = null!;

        internal (int, LignePdf) PairRowWithArticle(Rangee r, int i) =>
            (i, LigneArticle(r, tva, debut >= 0 && i > debut && i < fin ? colonnesMontant : null));

        internal bool IsValidArticle((int, LignePdf) a) =>
            a.Item2 is not null && (debut < 0 || a.Item1 > debut && a.Item1 < fin);

        internal LignePdf FillDesignation((int, LignePdf) a)
        {
            // An empty designation is taken from the following row, but only if that row contains
            // a letter.
            if (a.Item2.Designation != "" || a.Item1 + 1 >= rangees.Count
                || !rangees[a.Item1 + 1].Texte.Any(char.IsLetter))
                return a.Item2;
            return a.Item2 with { Designation = rangees[a.Item1 + 1].Texte.Trim() };
        }

        internal IEnumerable<Cellule> CellsOf((int, LignePdf) a) => rangees[a.Item1].Cellules;

        internal bool HasLetters(int k) => rangees[k].Texte.Any(char.IsLetter);

        internal bool IsUnlabelledTextRow(int k) =>
            rangees[k].Cellules.Count > 0 && rangees[k].Texte.Any(char.IsLetter) && !avant.ContainsKey(k);

        internal string FindNearbyLabel(int i)
        {
            // With labels below, search forward from i+1 up to fin-1 for the first text row that
            // has no avant entry.
            if (!dessus)
                return Enumerable.Range(i + 1, Math.Max(0, fin - i - 1))
                    .Where(IsUnlabelledTextRow)
                    .Select(k => rangees[k].Texte.Trim())
                    .FirstOrDefault() ?? "";
            // With labels above, scan backward from i-1 down to donnees. The scan stops at the
            // first row that already has an avant entry.
            return Enumerable.Range(donnees, Math.Max(0, i - donnees))
                .Reverse()
                .TakeWhile(k => !avant.ContainsKey(k))
                .Where(IsUnlabelledTextRow)
                .Select(k => rangees[k].Texte.Trim())
                .FirstOrDefault(t => t != "") ?? "";
        }

        internal string StripItemNumber(int i, string d)
        {
            // Drops a leading item number of up to three digits that repeats the first cell. For
            // example, cell "12" with "12 Vis" gives "Vis".
            if (numeros && rangees[i].Cellules is { Count: >= 2 } cellules && cellules[0] is { } premiere)
            {
                var numero = premiere.Texte.Trim();
                if (numero.Length <= 3 && numero.All(char.IsDigit) && d.StartsWith(numero + " "))
                    return d[(numero.Length + 1)..];
            }
            return d;
        }

        /// <summary>
        /// When the designation is non-empty, both avant and apres must contain a.Item1, or the
        /// indexer throws. The lines are joined in the order before, own text, after.
        /// </summary>
        internal LignePdf BuildDesignation((int, LignePdf) a) =>
            a.Item2 with
            {
                Designation = a.Item2.Designation == ""
                    ? FindNearbyLabel(a.Item1)
                    : string.Join("\n", avant[a.Item1]
                        .Append(StripItemNumber(a.Item1, a.Item2.Designation))
                        .Concat(apres[a.Item1]))
            };
    }

    private sealed class AnchorDistance
    {
        public int Anchor;

        internal int DistanceToAnchor((int, LignePdf) a) => Math.Abs(a.Item1 - Anchor);

        /// <summary>
        /// Returns 1 after the anchor and 0 otherwise, so it can serve as a sort key.
        /// </summary>
        internal int IsAfterAnchor((int, LignePdf) a) => a.Item1 > Anchor ? 1 : 0;
    }

    private sealed class CellAlignment
    {
        public List<Cellule> Cells = null!;

        /// <summary>
        /// Inclusive tolerance of 15 units.
        /// </summary>
        internal bool IsAlignedWithFirstCell(double x) => Math.Abs(Cells[0].X - x) <= 15;
    }

    private sealed class AmountCorrection
    {
        public decimal brut;
        public string chiffres = null!;
        public decimal attendu;

        /// <summary>
        /// Accepts candidates from brut up to 1.7 times brut, bounds included.
        /// </summary>
        internal bool IsInRange(decimal v) => v >= brut && v <= brut * 1.7m;

        /// <summary>
        /// Removes one digit and reads the rest as cents. For example, "12345" with i=2 gives
        /// "1245", which becomes 12.45.
        /// </summary>
        internal decimal ParseWithoutDigit(int i) => decimal.Parse(chiffres.Remove(i, 1)) / 100;

        internal decimal DifferenceFromExpected(decimal x) => Math.Abs(x - attendu);
    }

    private sealed class NifFinder
    {
        public Bloc emetteur = null!;
        public List<Rangee> rangees = null!;
        public List<(int, int)> exclues = null!;
        public Func<Rangee, int, (Match, int, string)> NifMatcher = null!;

        internal bool IsNotIssuer(Bloc b) => !ReferenceEquals(b, emetteur);

        /// <summary>
        /// The context joins up to two preceding rows and row k. k=0 gives only row 0, and k=5
        /// gives rows 3 to 5.
        /// </summary>
        internal (Match, int, string) MatchNifWithContext(Rangee r, int k) =>
            (ReNif().Match(r.Texte), k,
                string.Join(" ", rangees.Skip(Math.Max(0, k - 2)).Take(Math.Min(k, 2) + 1).Select(x => x.Texte)));

        /// <summary>
        /// Exclusion ranges are inclusive at both ends.
        /// </summary>
        internal bool IsNifOutsideExclusions((Match, int) x) =>
            x.Item1.Success && !exclues.Any(z => x.Item2 >= z.Item1 && x.Item2 <= z.Item2);

        internal bool IsMatchOutsideExclusions((Match, int) x) =>
            x.Item1.Success && !exclues.Any(z => x.Item2 >= z.Item1 && x.Item2 <= z.Item2);
    }

    private sealed class ThirdPartyFilter
    {
        public List<(int, int)> zonesNous = null!;
        public string nomTiers = null!;

        /// <summary>
        /// Keeps successful matches whose row index falls outside every inclusive zone in
        /// zonesNous.
        /// </summary>
        internal bool IsNifOutsideOwnZones((Match, int, string) x) =>
            x.Item1.Success && !zonesNous.Any(z => x.Item2 >= z.Item1 && x.Item2 <= z.Item2);

        internal bool IsNamedThirdParty((string, string) x) => Nomme(x.Item2, nomTiers);
    }

    private sealed class BlockLineReader
    {
        public List<string> bloc = null!;
        public LigneBloc nomLigne = null!;
        public int indexCp;

        internal string ExtractFirstGroup(Regex re) =>
            bloc.Select(l => re.Match(l)).FirstOrDefault(m => m.Success)?.Groups[1].Value.Trim() ?? "";

        internal bool IsAddressLine((LigneBloc, int) x) =>
            x.Item1 != nomLigne && x.Item2 != indexCp && !IsContactLine(x.Item1)
            && (ReChampAdresse().IsMatch(x.Item1.Champ)
                || x.Item1.Champ == "" && (indexCp < 0 || x.Item2 < indexCp));
    }
}
