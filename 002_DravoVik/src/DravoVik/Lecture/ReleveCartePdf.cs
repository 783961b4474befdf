using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>
/// Relevés de carte de la <b>Caixa d'Engineyers</b> en PDF : une section
/// par carte, ses opérations puis son total, et le total général. Un
/// « Cargo en cuenta » donne sa date valeur à la dépense qui le précède.
/// </summary>
public static partial class ReleveCartePdf
{
    /// <summary>Fichier reconnu : « Tarjeta de empresa » et « OPERACIONES DE LA TARJETA ».</summary>
    public static bool Reconnait(IReadOnlyList<string> lignes) =>
        lignes.Any(l => l.StartsWith("Tarjeta de empresa")) && lignes.Any(l => ReCarte().IsMatch(l));

    public static ReleveCarte.Lecture Lire(List<LecturePdfLocale.Rangee> rangees)
    {
        // The statement's value date is the second cell of the first row whose third cell is an
        // amount. Every movement gets it unless a later line overrides it.
        var dateValeur = rangees.Select(r => r.Cellules).FirstOrDefault(c => c is [_, _, var d, ..] && ReMontant().IsMatch(d.Texte)) is { } entete
            ? Date(entete[1].Texte) : null;
        var mouvements = new List<MouvementBancaire>();
        int paiements = 0;
        decimal totalEuros = 0, total = 0;
        string? carte = null;
        MouvementBancaire? courant = null;
        decimal courantEuros = 0;
        var cles = new Dictionary<string, int>();
        foreach (var rangee in rangees)
        {
            var cellules = rangee.Cellules;
            var texte = rangee.Texte.TrimStart('>', ' ');
            if (ReCarte().Match(texte) is { Success: true } tete)
            {
                // A repeated header for the same card, such as on a new page, keeps its running
                // total.
                if (tete.Groups[1].Value != carte)
                {
                    courant = null;
                    totalEuros = 0;
                    carte = tete.Groups[1].Value;
                }
                continue;
            }
            // Avant la première carte, rien n'est lu.
            if (carte == null) continue;
            if (ReTotal().Match(texte) is { Success: true } fin)
            {
                var montant = Montant(fin.Groups[2].Value);
                // "Total Tarjeta" checks only this card. "Total" checks the sum of all cards,
                // which is never reset.
                if (fin.Groups[1].Value == "Total Tarjeta" && montant != totalEuros)
                    throw new FormatException(string.Format(Textes.Ban_PdfTotalCarte,
                        carte, Textes.Euro(totalEuros), Textes.Euro(montant)));
                // Amounts are compared exactly, with no half-cent tolerance.
                if (fin.Groups[1].Value == "Total" && montant != total)
                    throw new FormatException(string.Format(Textes.Ban_PdfTotalCarte,
                        "", Textes.Euro(total), Textes.Euro(montant)));
                courant = null;
                continue;
            }
            if (courant != null && ReValeur().Match(texte) is { Success: true } valeur)
            {
                courant.DateValeur = Date(valeur.Groups[1].Value);
                continue;
            }
            if (courant != null && ReCargo().Match(texte) is { Success: true } cargo)
            {
                courant.DateValeur = Date(cargo.Groups[1].Value);
                courant.EstHorsFacture = true;
                // La dépense chargée sur le compte sort du contrôle des totaux.
                totalEuros -= courantEuros;
                total -= courantEuros;
                courant = null;
                continue;
            }
            // Une dépense : date de séance en première cellule, montant en dernière.
            if (cellules.Count < 2) continue;
            if (Date(cellules[0].Texte) is not { } date || !ReMontant().IsMatch(cellules[^1].Texte)) continue;
            var montantEuros = courantEuros = Montant(cellules[^1].Texte);
            totalEuros += montantEuros;
            total += montantEuros;
            // A row with only a date and an amount is read as a purchase refund.
            var nature = cellules.Count >= 3 ? NormalizeTexte(cellules[1].Texte) : "Devolución compra";
            // Advance payments still count in the totals but give no movement. They are only
            // counted in the result.
            if (nature.StartsWith("AVANCE DE PAGO", StringComparison.OrdinalIgnoreCase))
            {
                paiements++;
                courant = null;
                continue;
            }
            // Les cellules entre la nature et le montant complètent le libellé.
            var description = string.Join(" ", cellules.Skip(2).SkipLast(1).Select(x => NormalizeTexte(x.Texte)));
            // A charge on the card is an outflow, so the sign is flipped.
            var montantSigne = -montantEuros;
            // The key is card, date and signed amount. The counter below numbers identical
            // operations so each one gets its own key: 1, 2, and so on.
            var cleBase = $"CB|{carte}|{date:yyyyMMdd}|{montantSigne.ToString(CultureInfo.InvariantCulture)}";
            cles[cleBase] = cles.GetValueOrDefault(cleBase) + 1;
            mouvements.Add(courant = new MouvementBancaire
            {
                Compte = MouvementBancaire.CompteCarte, Date = date, DateValeur = dateValeur,
                Montant = montantSigne,
                Libelle = nature + (description == "" ? "" : " (" + description + ")") + " ••" + carte,
                Cle = cleBase + "|" + cles[cleBase], Reference = "",
            });
            if (rangee.Page > 0)
            {
                courant.RelevePage = rangee.Page;
                courant.ReleveHaut = (decimal)Math.Round(rangee.Haut, 2);
            }
        }
        // A file with neither movements nor advance payments is rejected.
        if (mouvements.Count == 0 && paiements == 0)
            throw new FormatException(Textes.Ban_AucunCompte);
        return new ReleveCarte.Lecture(mouvements, paiements);
    }

    static decimal Montant(string texte)
    {
        texte = texte.Trim();
        // The sign comes after the number, e.g. "12,50-", or before it on a total, e.g. "-12,50".
        var negatif = texte.EndsWith('-');
        var valeur = decimal.Parse(
            texte.TrimEnd('-').Replace(".", "").Replace(',', '.'),
            NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        return negatif ? -valeur : valeur;
    }

    static DateTime? Date(string texte) =>
        DateTime.TryParseExact(texte.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// Every 'Ñ' is replaced by '/'.
    /// </summary>
    internal static string NormalizeTexte(string t) => t.Trim().Replace('Ñ', '/');

    [GeneratedRegex(@"OPERACIONES DE LA TARJETA N[ÚU]MERO \d{4} \d\d\*\* \*{4} (\d{4})")]
    private static partial Regex ReCarte();

    [GeneratedRegex(@"^(Total Tarjeta|Total) (-?\d{1,3}(?:\.\d{3})*,\d\d-?)$")]
    private static partial Regex ReTotal();

    [GeneratedRegex(@"pago personalizado del d[íi]a (\d\d\.\d\d\.\d{4})")]
    private static partial Regex ReValeur();

    [GeneratedRegex(@"^Cargo en cuenta: (\d\d\.\d\d\.\d{4})")]
    private static partial Regex ReCargo();

    [GeneratedRegex(@"^\d{1,3}(?:\.\d{3})*,\d\d-?$")]
    private static partial Regex ReMontant();
}
