using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>Un mouvement tel que décrit par un relevé, quelle que soit son provenance (PDF, Norma 43...).</summary>
public class MouvementBancaire
{
    public const string CompteCarte = "Carte bancaire";
    public string Compte { get; set; } = "";
    public DateTime? Date { get; set; }
    public DateTime? DateValeur { get; set; }
    public string Libelle { get; set; } = "";
    public decimal Montant { get; set; }
    public string Reference { get; set; } = "";
    public string Cle { get; set; } = "";
    /// <summary>Page et hauteur Y du relevé qui a donné une ligne (pour la relire depuis le PDF d'origine).</summary>
    public int? RelevePage { get; set; }
    public decimal? ReleveHaut { get; set; }
    public decimal? Solde { get; set; }
    /// <summary>Opération d'un relevé de carte chargée directement sur le compte, hors de la facture de la carte.</summary>
    public bool EstHorsFacture { get; set; }

    /// <summary>
    /// Also true for Norma 43 movements once FaireAchatCarte has rewritten them.
    /// </summary>
    public bool EstCarte => Compte == CompteCarte;

    private static readonly Regex ReAchatCarte = new(@"^\s*Fecha de operaci[oó]n:\s*(\d{2})-(\d{2})-(\d{4})\s*",
        RegexOptions.IgnoreCase);

    /// <summary>Pour situer l'achat par carte dans le relevé du compte principal même sans relevé carte.</summary>
    public static bool EstLiquidationCarte(string libelle)
        => ReLiquidationCarte.IsMatch(libelle);

    private static readonly Regex ReLiquidationCarte = new(
        @"^\s*(LIQ\.?\s*PERSON\.?\s*TARJETA|LIQUIDACI[OÓ]N\s+PERSONALIZADA\s+DE\s+TARJETA|AJUSTE\s+TARJETA|AMORTIZACI[OÓ]N\s+TARJ)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// A label starting with "Fecha de operación: dd-MM-yyyy" is turned into a card purchase: the
    /// operation date becomes Date, the booking date moves to DateValeur, and the prefix is
    /// stripped. Any other label is left untouched.
    /// </summary>
    public static void FaireAchatCarte(MouvementBancaire m)
    {
        var match = ReAchatCarte.Match(m.Libelle);
        if (match is null || !match.Success) return;
        // An impossible date, such as 31-02-2024, leaves the movement unchanged.
        if (!DateTime.TryParseExact($"{match.Groups[1].Value}-{match.Groups[2].Value}-{match.Groups[3].Value}",
            "dd-MM-yyyy", null, DateTimeStyles.None, out var operation)) return;
        // Must run before Date is overwritten, or the booking date is lost.
        m.DateValeur = m.Date;
        m.Date = operation;
        m.Libelle = m.Libelle[match.Length..].Trim();
        m.Compte = CompteCarte;
    }
}
