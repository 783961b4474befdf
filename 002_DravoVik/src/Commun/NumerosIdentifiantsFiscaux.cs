using System.Text.RegularExpressions;

namespace Commun;

/// <summary>
/// Numéros d'identifiants fiscaux (USt-IdNr, NIF, CIF, NIE, DNI, IVA, SIRET, SIREN,
/// TVA intracommunautaire, VAT) indiqués dans les documents.
/// </summary>
public static partial class NumerosIdentifiantsFiscaux
{
    /// <summary>
    /// Reconnaît un numéro qui suit directement l'un des mots-clés. Le mot-clé ne doit pas
    /// être suivi d'une lettre ou d'un chiffre. Entre lui et le numéro, seuls des espaces
    /// et un éventuel ":" ou "." sont tolérés. Le numéro est capturé dans le groupe 1.
    /// </summary>
    [GeneratedRegex(@"\b(?:ust-?id(?:-?nr)?\.?|n\.\s?i\.\s?f\.?|c\.\s?i\.\s?f\.?|dni|nif|cif|nie|iva|siret|siren|n°\s*tva|tva\s*intra\w*|vat(?:\s*no)?)(?![\p{L}\d])\s*[:.]?\s*([A-Z]{2}[A-Z]?\d{7,11}[A-Z0-9]{0,2}|[A-Z]?[\s/\-]?\d[\d./\-]{5,14}[0-9A-Z]|[XYZ][\s\-]?\d{7}[\s\-]?[A-Z])\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex NumeroApresMotCle();
}
