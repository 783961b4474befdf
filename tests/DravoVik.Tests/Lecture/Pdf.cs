using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace DravoVik.Tests.Lecture;

/// <summary>Écrit un PDF d'une page : une rangée par chaîne, de haut en bas ; les cellules séparées par « | »
/// sont posées aux colonnes 50, 250, 350 et 450. Une rangée « ~… » est invisible et en lettres larges d'une page,
/// comme le calque OCR de certains scans.</summary>
internal static class Pdf
{
    static readonly double[] Colonnes = [50, 250, 350, 450];

    /// <summary>Une facture espagnole : numéro, émetteur et son NIF, date, une ligne d'article, base, IVA et total.</summary>
    public static readonly string[] Facture =
    [
        " | | Factura nº F-2024-001",
        "Ferretería López S.L.",
        "Calle Mayor 3",
        "28013 Madrid",
        "NIF: B12345674 | | Fecha: 15/03/2024",
        "",
        "Concepto | Cantidad | Precio | Importe",
        "Montaje de estanterías | 2 | 50,00 | 100,00",
        "Base imponible | | | 100,00",
        "IVA 21% | | | 21,00",
        "Total factura | | | 121,00",
    ];

    public static byte[] Ecrire(params string[] rangees)
    {
        var builder = new PdfDocumentBuilder();
        // DejaVu (Debian fonts-dejavu-core) keeps the accents that the standard 14 fonts lose.
        var police = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
        var page = builder.AddPage(PageSize.A4);
        for (int i = 0; i < rangees.Length; i++)
        {
            bool calque = rangees[i].StartsWith('~');
            page.SetTextRenderingMode(calque ? TextRenderingMode.Neither : TextRenderingMode.Fill);
            string[] cellules = rangees[i].TrimStart('~').Split('|', StringSplitOptions.TrimEntries);
            for (int k = 0; k < cellules.Length; k++)
                if (cellules[k] != "") page.AddText(cellules[k], calque ? 900 : 10, new PdfPoint(Colonnes[k], 780 - 16 * i), police);
        }
        return builder.Build();
    }
}
