/*
 * Lists the selectable periodicities and their localized labels, and reads and writes amounts in
 * the display culture. Valeurs puts null (no periodicity) ahead of the computed periodicities, so
 * Textes and Index line up with it.
 */
using DravoVik.Previsionnel;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// Périodicité d'un prévisionnel, en affichage et en saisie.
public static class Frequences
{
    public static readonly int?[] Valeurs =
        [null, .. Calcul.Frequences];

    /// <summary>
    /// A null value looks up "Freq_0"; a missing resource gives an empty string.
    /// </summary>
    public static string Texte(int? f) => T.ResourceManager.GetString("Freq_" + f.GetValueOrDefault(), System.Globalization.CultureInfo.CurrentUICulture) ?? "";
    public static List<string> Textes() => Valeurs.Select(Texte).ToList();
    /// <summary>
    /// Unknown values fall back to 0, the null entry.
    /// </summary>
    public static int Index(int? f) => Math.Max(0, Array.IndexOf(Valeurs, f));

    /// <summary>
    /// Ordinary, no-break and narrow no-break spaces are removed first; null or unparsable input
    /// returns null.
    /// </summary>
    public static decimal? Lire(string? texte) => decimal.TryParse(
        texte?.Replace(" ", "").Replace("\u00A0", "").Replace("\u202F", ""),
        System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint
        | System.Globalization.NumberStyles.AllowThousands, Langues.Affichee, out var d) ? d : null;
    /// 30 et non 30,00 : la valeur est la même.
    public static string Ecrire(decimal d) => d.ToString(d == decimal.Truncate(d) ? "0" : "0.00", Langues.Affichee);
}
