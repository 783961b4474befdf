/*
 * Declares regular expressions for this class, generated at compile time from each attribute's
 * pattern.
 */
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;
using System.Text.RegularExpressions;

public partial class VueOcr
{
    /// <summary>
    /// Country code, two digits, then five space-separated four-digit groups.
    /// </summary>
    [GeneratedRegex(@"ES\d\d(?: \d{4}){5}")]
    private static partial Regex IbanEspagnol();
    /// <summary>
    /// Only runs of two or more whitespace characters match.
    /// </summary>
    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex EspacesMultiples();
    /// <summary>
    /// Ignores case and accepts optional commas, dots and spacing in the suffix.
    /// </summary>
    [GeneratedRegex(@"telvavel\s+invest\s*,?\s*s\.?\s?l\.?", RegexOptions.IgnoreCase)]
    private static partial Regex MemeSociete();
}
