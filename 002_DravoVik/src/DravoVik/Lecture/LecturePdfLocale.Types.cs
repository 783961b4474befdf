/*
 * Declares the shapes used when reading PDFs: public records for parsed notes, declarations,
 * transfer orders and company details, plus private types for a text block's position, line span
 * and flags.
 */
using UglyToad.PdfPig;

namespace DravoVik.Lecture;

public static partial class LecturePdfLocale
{
    public partial record Rangee;
    public record Note(int Page, double Centre, string Texte);

    public record DeclarationLue(string? Modele, string? Periode, DateTime? Date, decimal? Montant);

    public record OrdreVirementLu(DateTime? Date, decimal Montant, string Concept, string Beneficiaire, bool Cargo);

    public sealed record SocieteLecture(string Nom = "", string NumeroFiscal = "", string AutresNoms = "");
    private record LigneBloc(string Brut, string Champ, string Valeur);

    /// <summary>
    /// A new block starts as a single line: Debut and Derniere both take the given line index,
    /// Lignes holds only that text, and every flag starts false.
    /// </summary>
    private class Bloc(double x, int ligne, string texte)
    {
        public double X = x;
        public int Debut = ligne;
        public int Derniere = ligne;
        public List<string> Lignes = [texte];
        public bool Emetteur;
        public bool Destinataire;
        public bool ApresTableau;
        public bool Champ;
        public bool Ferme;
    }
}
