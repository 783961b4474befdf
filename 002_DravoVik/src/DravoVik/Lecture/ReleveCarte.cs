using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>
/// Relevé détaillé des achats par carte (format « colonne ») : il porte la date d'opération réelle de
/// chaque achat, quand le Norma 43 ne donne qu'une date comptable — indispensable pour les achats faits
/// fin de mois.
/// </summary>
public static partial class ReleveCarte
{
    public record Lecture(List<MouvementBancaire> Achats, int PaiementsCarte);

    /// <summary>
    /// Checked on the first line only, to pick this reader over Norma 43.
    /// </summary>
    public static bool Reconnait(string premiereLigne) => premiereLigne.StartsWith("0010") && premiereLigne.Contains("RELACI");

    public static Lecture Lire(IEnumerable<string> lignesFichier)
    {
        var achats = new List<MouvementBancaire>();
        int paiements = 0;
        int numeroLigne = 0;
        foreach (var brute in lignesFichier)
        {
            numeroLigne++;
            // Only detail records starting with "10" are read; headers and any other lines are
            // ignored.
            if (!brute.StartsWith("10")) continue;
            // The fixed-offset slices below reach column 188, so shorter lines would throw on
            // Substring.
            if (brute.Length < 200) throw new FormatException($"Relevé carte illisible, ligne {numeroLigne} : ligne trop courte.");

            string commercant = ReEspaces().Replace(brute.Substring(106, 40).Trim(), " ");
            // Les paiements de la carte apparaissent aussi dans ce fichier : ils sont déjà dans le relevé du
            // compte, les compter ici ferait doublon en classification — on garde seulement les vrais achats.
            if (commercant.StartsWith("AVANCE DE PAGO", StringComparison.OrdinalIgnoreCase)) { paiements++; continue; }

            // Reversed sign: a purchase, unsigned, becomes negative; a '-' flag, such as a refund,
            // becomes positive.
            decimal montant = (brute[187] == '-' ? 1 : -1) * Montant(brute.Substring(175, 12), numeroLigne);
            // The purchase date becomes Date and the booking date becomes DateValeur, in line with
            // FaireAchatCarte.
            var dateAchat = Date(brute.Substring(89, 8), numeroLigne);
            var dateComptable = Date(brute.Substring(4, 8), numeroLigne);
            string reference = brute.Substring(64, 23).Trim();
            string complement = brute.Substring(146, 25).Trim();
            achats.Add(new MouvementBancaire
            {
                Compte = MouvementBancaire.CompteCarte, Date = dateAchat, DateValeur = dateComptable, Montant = montant,
                Libelle = commercant + (complement == "" ? "" : " (" + complement + ")") + " ••" + brute.Substring(54, 4),
                Reference = reference,
                Cle = $"CB|{reference}|{dateAchat:yyyyMMdd}|{montant.ToString(CultureInfo.InvariantCulture)}"
            });
        }
        return new Lecture(achats, paiements);
    }

    public static bool VientDuReleveCarte(MouvementBancaire m) => m.Cle.StartsWith("CB|");

    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex ReEspaces();

    private static decimal Montant(string texte, int ligne)
    {
        if (!long.TryParse(texte, NumberStyles.None, CultureInfo.InvariantCulture, out var v))
            throw new FormatException($"Relevé carte illisible, ligne {ligne} : montant « {texte} » invalide.");
        return v / 100m;
    }

    private static DateTime Date(string texte, int ligne)
    {
        if (!DateTime.TryParseExact(texte, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            throw new FormatException($"Relevé carte illisible, ligne {ligne} : date « {texte} » invalide.");
        return d;
    }
}
