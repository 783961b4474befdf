/*
 * Provides two source-generated regexes, both ignoring case, that test whether an entire string is
 * a unit abbreviation or a document-type title.
 */
using System.Text.RegularExpressions;

namespace Lumina.Screenshot.Services;

internal static partial class Commun
{
    /// <summary>
    /// Anchored at both ends, so "Kg" matches while "12 kg" does not.
    /// </summary>
    [GeneratedRegex(@"^(?:unid\.?|unidades|uds?\.?|u\.?|m2|m²|ml|m\.l\.|kg|h|horas?|pza\.?|pzas?\.?|pcs?|ens\.?|unit[ée]s?|un\.?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex UnitAbbreviationRegex();

    /// <summary>
    /// Surrounding spaces and one trailing colon are allowed, so " Factura: " matches.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:facture|factura|invoice|devis|presupuesto|quote|rechnung)\s*:?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex DocumentTitleRegex();
}
