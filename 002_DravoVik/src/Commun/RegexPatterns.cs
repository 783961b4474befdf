using System.Text.RegularExpressions;

namespace Commun;

/// <summary>
/// Expresiones regulares compiladas (source generators) para el pipeline de extracción
/// de nóminas. Cada patrón se compila una sola vez y se reutiliza.
/// </summary>
public static partial class RegexPatterns
{
    /// <summary>Importe suelto: espacio(s) + dígitos con separadores de miles/decimales + '€'.</summary>
    [GeneratedRegex(@"^\s*\d[\d.,:]*\s*€\s*$")]
    public static partial Regex ImporteSueltoLine();

    /// <summary>
    /// There is no closing boundary, so "paga extraordinaria" also matches through its "extra"
    /// prefix.
    /// </summary>
    [GeneratedRegex(@"paga\s+(?:extra|verano|navidad|de\s+(?:verano|navidad|junio|diciembre|beneficios))",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex PagaExtra();

    /// <summary>
    /// Dots and a single space between letters are optional, so "IRPF", "I.R.P.F" and "i r p f" all
    /// match. The word boundaries keep the letters from matching inside longer words.
    /// </summary>
    [GeneratedRegex(@"\bi\.?\s?r\.?\s?p\.?\s?f\b|impuesto\s+sobre\s+la\s+renta",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex Irpf();

    /// <summary>
    /// The word boundaries keep "al" from matching inside words such as "salario" or "total".
    /// </summary>
    [GeneratedRegex(@"\bal\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex Al();

    /// <summary>
    /// Marcadores del coste empresarial (aportación de la empresa a la Seguridad Social).
    /// </summary>
    [GeneratedRegex("total\\s+aportaci[oó]n|aportaci[oó]n\\s+(?:de\\s+la\\s+)?empresa"
        + @"|coste?\s+(?:de\s+)?(?:la\s+)?seguridad\s+social\s+empresa",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    public static partial Regex CosteEmpresaMarker();
}
