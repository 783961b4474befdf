/*
 * Source-generated, case-insensitive, culture-invariant patterns that recognise payslip labels:
 * gross totals, earnings and deductions headings, company cost, worker and affiliation.
 */
using System.Text.RegularExpressions;

namespace Commun;

public static partial class MotifsBulletin
{
    /// <summary>
    /// In "brut", the word boundaries reject "bruto" standing alone, which only matches through
    /// "salario bruto" or "total bruto".
    /// </summary>
    [GeneratedRegex(@"total\s+devengado|total\s+devengos|salario\s+bruto|total\s+bruto|\bbrut\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex GrossSalaryRegex();

    /// <summary>
    /// Without Multiline, ^ and $ anchor the whole input, so "Devengos" matches but "Total
    /// devengos" does not.
    /// </summary>
    [GeneratedRegex(@"^\s*devengos\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex DevengosLineRegex();

    [GeneratedRegex(@"\bdeveng(?:os|ado)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex DevengadoWordRegex();

    /// <summary>
    /// "devengos" must come before "descuentos" on one line.
    /// </summary>
    [GeneratedRegex(@"\bdevengos\b.*\bdescuentos\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex DevengosDescuentosRegex();

    [GeneratedRegex(@"^\s*descuentos\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex DescuentosLineRegex();

    /// <summary>
    /// Group 1 captures the text after the label, so "Coste empresa: 2.345,67" yields "2.345,67".
    /// </summary>
    [GeneratedRegex(@"coste\s+(?:de\s+)?(?:la\s+)?empresa\s*:?\s*(.*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex CompanyCostRegex();

    [GeneratedRegex(@"trabajador", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex WorkerRegex();

    [GeneratedRegex(@"afiliaci[oó]n", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    internal static partial Regex AffiliationRegex();
}
