/*
 * Reads the text lines of a Caixa d'Engineyers account statement PDF into a Norma43.Releve. The
 * header gives the account, the period and the closing balance, and SALDO ANTERIOR gives the
 * opening balance. Each movement line's sign is worked out from the running balance. The lines
 * that follow it add a value date, a reference or "Más datos" text. Nothing is returned unless the
 * running balance ends on the closing balance; after that the labels are built and
 * Norma43.Terminer runs.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>
/// Relevé de compte de la <b>Caixa d'Engineyers</b>, en PDF natif.
/// <para>
/// Chaque mouvement est imprimé sur une ligne — date, nature, montant,
/// solde — suivie de sa date valeur, parfois avec une référence, et
/// parfois d'une ligne « Más datos: ».
/// </para>
/// <para>
/// Le solde du relevé est le contrôle : la chaîne des mouvements lus en
/// PDF doit le retrouver, sinon rien n'est importé.
/// </para>
/// </summary>
public static partial class ReleveCaixaPdf
{
    /// <summary>
    /// A Spanish-format amount: dot thousands, comma decimals and an optional leading minus, as in
    /// "1.234,56" or "-12,00".
    /// </summary>
    const string Nombre = @"-?\d{1,3}(?:\.\d{3})*,\d\d";

    /// <summary>Fichier reconnu : en-tête de compte et « SALDO ANTERIOR ».</summary>
    public static bool Reconnait(IReadOnlyList<string> lignes) =>
        lignes.Any(l => ReEntete().IsMatch(l)) && lignes.Any(l => l.StartsWith("SALDO ANTERIOR"));

    /// <summary>
    /// The optional positions list is indexed like the lines and places each movement on its page.
    /// A FormatException is thrown if the header or SALDO ANTERIOR is missing, or if any balance
    /// does not chain.
    /// </summary>
    public static Norma43.Releve Lire(
        IReadOnlyList<string> lignes, IReadOnlyList<LecturePdfLocale.Rangee>? positions = null)
    {
        var enTete = lignes.Select(l => ReEntete().Match(l))
            .FirstOrDefault(m => m.Success)
            ?? throw new FormatException(Textes.Ban_AucunCompte);
        // The "iban" group starts with ES and two digits. This drops those four characters and the
        // spaces, leaving 20 digits.
        var iban = enTete.Groups["iban"].Value[4..].Replace(" ", "");
        // Digits at indexes 8–9 are skipped: "34567890123456789012" becomes "3456 7890
        // 3456789012".
        var compte = $"{iban[..4]} {iban[4..8]} {iban[10..]}";
        var du = Date(enTete.Groups["du"].Value);
        var au = Date(enTete.Groups["au"].Value);
        var soldeFinal = Montant(enTete.Groups["solde"].Value);
        // The opening balance seeds the running balance that each movement line is checked
        // against.
        var soldeAnt = Montant((lignes.Select(l => ReAnterieur().Match(l))
            .FirstOrDefault(m => m.Success)
            ?? throw new FormatException(Textes.Ban_AucunCompte)).Groups[1].Value);

        var mouvements = new List<MouvementBancaire>();
        MouvementBancaire? courant = null;
        // These are keyed by movement and filled while later lines arrive, so labels are only
        // built once the balance check has passed. A repeated line for the same movement
        // overwrites the earlier text.
        var references = new Dictionary<MouvementBancaire, string>();
        var donnees = new Dictionary<MouvementBancaire, string>();
        for (var i = 0; i < lignes.Count; i++)
        {
            var texte = lignes[i].Trim();
            if (ReMouvement().Match(texte) is { Success: true } m)
            {
                var montant = Montant(m.Groups["montant"].Value);
                var solde = Montant(m.Groups["solde"].Value);
                int signe;
                // The sign is whichever of previous+amount or previous−amount lands on the printed
                // balance within half a cent. With previous 100,00, amount 30,00 and balance
                // 70,00, the sign is −1. An amount of zero takes +1, and a line that matches
                // neither throws with its one-based line number.
                if (Math.Abs((soldeAnt + montant) - solde) < 0.005m) signe = 1;
                else if (Math.Abs((soldeAnt - montant) - solde) < 0.005m) signe = -1;
                else
                    throw new FormatException(string.Format(
                        Textes.Ban_Illisible, i + 1, string.Format(Textes.Ban_PdfSolde, texte)));
                courant = new MouvementBancaire
                {
                    Compte = compte, Date = Date(m.Groups["date"].Value),
                    Montant = signe * montant, Reference = m.Groups["nature"].Value.Trim(),
                    Solde = solde,
                };
                // The value date stays the operation date unless a value-date line follows.
                courant.DateValeur = courant.Date;
                mouvements.Add(courant);
                if (positions != null && i < positions.Count)
                {
                    courant.RelevePage = positions[i].Page;
                    courant.ReleveHaut = (decimal)Math.Round(positions[i].Haut, 2);
                }
                // The printed balance becomes the base for the next movement line.
                soldeAnt = solde;
            }
            else if (courant != null && ReValeur().Match(texte) is { Success: true } v)
            {
                courant.DateValeur = Date(v.Groups["date"].Value);
                if (v.Groups["ref"].Success) references[courant] = v.Groups["ref"].Value.Trim();
            }
            else if (courant != null && texte.StartsWith("Más datos:"))
                donnees[courant] = texte["Más datos:".Length..].Trim();
            else if (texte.StartsWith('>') || texte.StartsWith("Aviso"))
                courant = null;
        }
        // A skipped or unreadable movement leaves the running balance short of the header's
        // closing balance.
        if (Math.Abs(soldeAnt - soldeFinal) >= 0.005m)
            throw new FormatException(string.Format(Textes.Ban_PdfSoldeFinal,
                Textes.Euro(soldeAnt), Textes.Euro(soldeFinal)));

        foreach (var mv in mouvements)
        {
            var reference = references.GetValueOrDefault(mv);
            var donnee = donnees.GetValueOrDefault(mv);
            // Text starting "Fecha de operaci" goes before the reference; otherwise the reference
            // comes first. Null or empty parts are dropped, so a movement with neither gets "".
            var supplement = donnee?.StartsWith("Fecha de operaci") == true
                ? new[] { donnee, reference } : new[] { reference, donnee };
            mv.Libelle = string.Join(" ", supplement.Where(t => !string.IsNullOrEmpty(t)));
        }
        Norma43.Terminer(mouvements, new Dictionary<string, int>());
        // Un mouvement resté sans libellé prend sa nature.
        foreach (var mv in mouvements.Where(m => m.Libelle == ""))
            mv.Libelle = mv.Reference;
        return new Norma43.Releve(compte, du, au, soldeFinal, mouvements);
    }

    /// <summary>
    /// "1.234,56" loses its dots to "1234,56", then becomes "1234.56" and parses invariantly as
    /// 1234.56.
    /// </summary>
    static decimal Montant(string texte) => decimal.Parse(
        texte.Replace(".", "").Replace(',', '.'),
        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
        CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns null instead of throwing when the date is impossible, such as day 31 in a 30-day
    /// month.
    /// </summary>
    static DateTime? Date(string texte) =>
        DateTime.TryParseExact(texte, "dd.MM.yyyy", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d) ? d : null;

    [GeneratedRegex(@"^(?<iban>ES\d\d(?: \d{4}){5}) (?<du>\d\d\.\d\d\.\d{4}) - (?<au>\d\d\.\d\d\.\d{4}) (?<solde>" + Nombre + @")$")]
    private static partial Regex ReEntete();

    [GeneratedRegex(@"^SALDO ANTERIOR (" + Nombre + @")$")]
    private static partial Regex ReAnterieur();

    /// <summary>
    /// The lazy nature group leaves the last two numbers on the line to be the amount and the
    /// balance.
    /// </summary>
    [GeneratedRegex(@"^(?<date>\d\d\.\d\d\.\d{4}) (?<nature>.+?) (?<montant>" + Nombre + @") (?<solde>" + Nombre + @")$")]
    private static partial Regex ReMouvement();

    // Ligne de date valeur : un bureau (« Oficina 1 ») et une référence facultatifs.
    [GeneratedRegex(@"^(?<date>\d\d\.\d\d\.\d{4})(?: Oficina \d+)?(?: Ref\.: (?<ref>.*))?$")]
    private static partial Regex ReValeur();
}
