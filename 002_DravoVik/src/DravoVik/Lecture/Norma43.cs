/*
 * Parses Norma 43 text lines into one Releve per account block: a 11 header opens the account,
 * each 22 record creates a movement, 23 records append label text to the latest movement, and a 33
 * record checks counts and sums against the collected movements before closing the block. Terminer
 * then gives each movement its key, tidies its label and applies the card-purchase rewrite.
 * Structural problems throw FormatException carrying the line number.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>Lecture d'un relevé Norma 43 (fichier texte normé de la banque espagnole).</summary>
public static partial class Norma43
{
    public record Releve(string? Compte, DateTime? Debut, DateTime? Fin, decimal SoldeFinal, List<MouvementBancaire> Mouvements);

    public static List<Releve> Lire(IEnumerable<string> lignesFichier)
    {
        var resultat = new List<Releve>();
        string? compte = null;
        DateTime? debut = null; DateTime? fin = null;
        var courants = new List<MouvementBancaire>();
        MouvementBancaire? courant = null;
        var occurrences = new Dictionary<string, int>();
        int numeroLigne = 0;
        foreach (var brute in lignesFichier)
        {
            numeroLigne++;
            if (string.IsNullOrWhiteSpace(brute)) continue;
            // Padding to 80 keeps every fixed-position slice below in range on short lines;
            // trimming '\r' handles CRLF input.
            var l = brute.TrimEnd('\r').PadRight(80);
            switch (l[..2])
            {
                case "11":
                    // A new header while the previous account has not reached its 33 totals means
                    // that account is incomplete, so the file is rejected.
                    if (compte != null) throw Erreur(numeroLigne, $"le compte {compte} n'a pas de totaux (enregistrement 33)");
                    // Bank, branch and account number joined by spaces, e.g. "1234 5678
                    // 0123456789".
                    compte = $"{l[2..6]} {l[6..10]} {l[10..20]}";
                    debut = Date(l[20..26]); fin = Date(l[26..32]);
                    // A fresh list per account, because the previous list now belongs to the
                    // Releve that closed it.
                    courants = []; courant = null;
                    break;
                case "22":
                    if (compte == null) throw Erreur(numeroLigne, "mouvement avant l'en-tête de compte");
                    courant = new MouvementBancaire
                    {
                        Compte = compte,
                        Date = Date(l[10..16]),
                        DateValeur = Date(l[16..22]),
                        Montant = (l[27] == '1' ? -1 : 1) * Montant(l[28..42], numeroLigne),
                        Reference = string.Join(" ", new[] { l[42..52], l[52..64], l[64..80] }.Select(r => r.Trim().TrimStart('0')).Where(r => r != ""))
                    };
                    courants.Add(courant);
                    break;
                case "23":
                    if (courant == null) throw Erreur(numeroLigne, "libellé sans mouvement");
                    // Successive 23 records accumulate into the same label.
                    courant.Libelle = $"{courant.Libelle} {l[4..42].Trim()} {l[42..80].Trim()}".Trim();
                    break;
                case "33":
                    if (compte == null) throw Erreur(numeroLigne, "totaux sans en-tête de compte");
                    var nbDebits = int.Parse(l[20..25]);
                    var sommeDebits = Montant(l[25..39], numeroLigne);
                    var nbCredits = int.Parse(l[39..44]);
                    var sommeCredits = Montant(l[44..58], numeroLigne);
                    // A zero amount counts as a credit here; a debit total is compared with the
                    // negated sum of negative amounts.
                    if (nbDebits != courants.Count(m => m.Montant < 0) ||
                        sommeDebits != -courants.Where(m => m.Montant < 0).Sum(m => m.Montant) ||
                        nbCredits != courants.Count(m => m.Montant >= 0) ||
                        sommeCredits != courants.Where(m => m.Montant >= 0).Sum(m => m.Montant))
                        throw Erreur(numeroLigne, $"les totaux du compte {compte} ne correspondent pas aux mouvements (fichier incomplet ?)");
                    // occurrences is shared by every account in the file, so duplicate numbering
                    // continues across blocks.
                    Terminer(courants, occurrences);
                    resultat.Add(new Releve(compte, debut, fin,
                        (l[58] == '1' ? -1 : 1) * Montant(l[59..73], numeroLigne), courants));
                    // Resetting compte lets the next 11 header pass and makes a stray 22 before it
                    // throw.
                    compte = null; courant = null;
                    break;
                case "88" or "24":
                    break;
                default:
                    throw Erreur(numeroLigne, $"type d'enregistrement « {l[..2]} » inconnu : ce n'est pas un fichier Norma 43");
            }
        }
        if (compte != null) throw new FormatException($"Le compte {compte} n'a pas de totaux (enregistrement 33) : fichier incomplet.");
        if (resultat.Count == 0) throw new FormatException("Aucun compte trouvé : ce n'est pas un fichier Norma 43.");
        return resultat;
    }

    /// <summary>Clé stable : identifie un mouvement pour qu'un import recalculé ne le crée pas deux fois.</summary>
    internal static void Terminer(List<MouvementBancaire> mouvements, Dictionary<string, int> occurrences)
    {
        foreach (var m in mouvements)
        {
            // Done before the key is built, so the key carries the reference in place of an empty
            // label.
            if (m.Libelle == "") m.Libelle = m.Reference;
            var bas = $"{m.Compte}|{m.Date:yyyyMMdd}|{m.Montant.ToString(CultureInfo.InvariantCulture)}|{m.Libelle}|{m.Reference}";
            occurrences[bas] = occurrences.GetValueOrDefault(bas) + 1;
            // Identical movements get suffixes |1, |2…, so rereading the same file yields the same
            // keys.
            m.Cle = $"{bas}|{occurrences[bas]}";
            m.Libelle = ReEspaces().Replace(ReNous().Replace(m.Libelle, " "), " ").Trim();
            // Runs after the key is set, so the key keeps the accounting date and the unrewritten
            // label.
            MouvementBancaire.FaireAchatCarte(m);
        }
    }

    [GeneratedRegex(@"telvavel\s+invest\s*,?\s*s\.?\s?l\.?", RegexOptions.IgnoreCase)]
    private static partial Regex ReNous();
    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex ReEspaces();

    private static FormatException Erreur(int ligne, string message)
        => new($"Relevé Norma 43 illisible, ligne {ligne} : {message}.");

    private static decimal Montant(string texte, int ligne)
    {
        if (!long.TryParse(texte, NumberStyles.None, CultureInfo.InvariantCulture, out var v))
            throw Erreur(ligne, $"montant « {texte} » invalide");
        // Two implied decimals; NumberStyles.None rejects signs and spaces, so a blank padded
        // field throws.
        return v / 100m;
    }

    private static DateTime? Date(string texte)
        => DateTime.TryParseExact(texte, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
}
