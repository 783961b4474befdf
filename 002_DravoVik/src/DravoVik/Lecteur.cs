/*
 * Reads an uploaded PDF or image by saving it to a temporary file and, for images or PDFs that
 * EstImage flags, converting it through the local OCR. The resulting file is then analysed on a
 * worker thread. Analyser tries the card statement, then the CaixaBank statement, then the
 * payslip, and falls back to invoice parsing. Any exception becomes a failure result, and the
 * finally block deletes the temporary file and any OCR output.
 */
using System.Text.RegularExpressions;
using DravoVik.Lecture;
using static DravoVik.Lecture.LecturePdfLocale;

namespace DravoVik;

/// <summary>Lit un fichier d'enrichissement (PDF ou image) : facture, relevé bancaire ou bulletin de paie.
/// Analyse déterministe d'abord ; OCR local en repli quand le fichier est une image ou un PDF scanné.</summary>
public static partial class Lecteur {
    private static readonly string[] Images =
        [".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif", ".webp"];

    /// <summary>
    /// Matches "ES", two digits, then five space-separated groups of four digits.
    /// </summary>
    [GeneratedRegex("ES\\d\\d(?: \\d{4}){5}")] private static partial Regex ReIban();

    public static async Task<ResultatLecture> Lire(byte[] contenu, string nomFichier) {
        string ext = Path.GetExtension(nomFichier).ToLowerInvariant();
        bool image = Images.Contains(ext);
        string temp = Path.Combine(Path.GetTempPath(),
            $"DravoVik-lecteur-{Guid.NewGuid():N}{(image ? ext : ".pdf")}");
        string? ocr = null;
        try {
            await File.WriteAllBytesAsync(temp, contenu);
            string chemin = temp;

            if (image || EstImage(temp)) {
                if (!OcrLocal.Present(image))
                    return Echec("ocr-absent");
                ocr = image ? await OcrLocal.ConvertirImage(temp) : await OcrLocal.Convertir(temp);
                if (ocr == null)
                    return Echec("ocr-echec");
                // From here the analysis reads the OCR output file instead of the saved upload.
                chemin = ocr;
            }

            return await Task.Run(() => Analyser(chemin));
        } catch (Exception e) {
            return Echec("erreur_lecture", e);
        } finally {
            File.Delete(temp);
            if (ocr != null) File.Delete(ocr);
        }
    }

    static ResultatLecture Echec(string erreur, Exception? cause = null)
        => new(TypeDocument.Facture, null, null, null, [], false, erreur, cause);

    /// <summary>Le type du document est décidé ici, pas demandé : relevé de carte, relevé de CaixaBank,
    /// bulletin, sinon facture. Un seul appel gère tous les formats.</summary>
    static ResultatLecture Analyser(string chemin) {
        var rangees = Rangees(chemin);
        var lignes = rangees.Select(r => r.Texte).ToList();

        // The tests run in a fixed order, so a document that several readers recognise is handled
        // by the first one that matches.
        if (ReleveCartePdf.Reconnait(lignes))
            return Releve(null, ReleveCartePdf.Lire(rangees).Achats);
        if (ReleveCaixaPdf.Reconnait(lignes)) {
            // The first matching line anywhere in the document gives the IBAN; if no line matches,
            // it stays null.
            string? iban = lignes.Select(l => ReIban().Match(l)).FirstOrDefault(m => m.Success)?.Value;
            var mouvements = ReleveCaixaPdf.Lire(lignes, rangees).Mouvements;
            return Releve(iban, mouvements);
        }
        if (EstBulletin(rangees))
            return new ResultatLecture(TypeDocument.Bulletin, null, AnalyserBulletin(rangees), null, [], false);

        var d = LecturePdfLocale.Analyser(rangees);
        // An invoice counts as incomplete when any line carries the synthesis or gap label.
        bool incomplete = d.Lignes.Any(l => l.Designation is LibelleSynthese or LibelleEcart);
        // An empty invoice number classifies the document as a Ticket.
        return new ResultatLecture(d.Numero == "" ? TypeDocument.Ticket : TypeDocument.Facture, d, null,
            null, [], incomplete);
    }

    static ResultatLecture Releve(string? iban,
            IEnumerable<MouvementBancaire> mouvements) => new(TypeDocument.Releve, null, null, iban,
        [.. mouvements.Where(m => !m.EstHorsFacture).Select(m => new MouvementLu(DateOnly.FromDateTime(m.Date ?? m.DateValeur!.Value),
            m.Libelle, m.Montant, m.EstCarte ? null : m.Solde, m.Cle))], false);
}
