/*
 * Tests LecturePdfLocale.Analyser and ReleveCartePdf.Lire on rows built in memory, without a PDF.
 * They cover amount separators, dates in figures, words or OCR misreads, single-line bank
 * documents, choosing the third party against the static Societe, and card statements. The last
 * test goes through Lecteur.Lire to check that a card total which does not match its purchases
 * comes back as an erreur_lecture result carrying the FormatException.
 */
using DravoVik.Lecture;
using Xunit;
using static DravoVik.Lecture.LecturePdfLocale;

namespace DravoVik.Tests.Lecture;

public class ReglesLectureTests
{
    /// <summary>Des rangées en mémoire, cellules séparées par « | » aux colonnes 50, 250, 350 et 450, comme Pdf.Ecrire.</summary>
    static List<Rangee> Rangees(params string[] lignes) =>
        lignes.Select(l => new Rangee(l.Split('|', StringSplitOptions.TrimEntries)
            .Select((t, k) => new Cellule(t, new[] { 50, 250, 350, 450 }[k])).Where(c => c.Texte != "").ToList())).ToList();

    /// <summary>
    /// Thousands may be marked by a point, a comma or a space, a currency sign may follow, and a
    /// lone 1.234 reads as 1234 unless another amount in the document uses a decimal point.
    /// </summary>
    [Theory]
    [InlineData("1234.56", "Total factura | 1.234,56")]
    [InlineData("1234.56", "Total factura | 1,234.56")]
    [InlineData("1234.56", "Total factura | 1 234,56 €")]
    [InlineData("1234.56", "Total factura | 1234.56")]
    [InlineData("1234", "Total factura | 1.234")]
    // In a document written with decimal points, a lone point before three digits is a decimal mark too.
    [InlineData("1.234", "Gastos de envío | 2.50", "Total factura | 1.234")]
    [InlineData("-12.34", "Total factura | -12,34")]
    public void Montants_DansLesDeuxStylesDeSeparateurs(string attendu, params string[] lignes) =>
        Assert.Equal(decimal.Parse(attendu, System.Globalization.CultureInfo.InvariantCulture), LecturePdfLocale.Analyser(Rangees(lignes)).TotalTTC);

    /// <summary>
    /// A Total | 10,00 row is appended to each case; the cases cover two-digit years, Spanish,
    /// French and English month names, ISO dates, a year on one row with day and month on the next,
    /// and OCR reading / as l.
    /// </summary>
    [Theory]
    [InlineData("2024-03-15", "Fecha: 15/03/2024")]
    [InlineData("2024-03-15", "Date | 15.03.24")]
    [InlineData("2024-01-04", "Fecha: 4 de enero de 2024")]
    [InlineData("2024-01-04", "Date : 4 janv. 2024")]
    [InlineData("2024-01-04", "Invoice date: January 4, 2024")]
    [InlineData("2024-01-04", "Madrid, 2024-01-04")]
    [InlineData("2024-05-08", "Fecha: 2024", "viernes 08 de mayo")]
    [InlineData("2024-03-15", "Fecha: 15l03l2024")]
    [InlineData("2024-03-15", "Caja 2 15l03l2024")]
    // A browser's print header carries the print date and time, which are not the document's date.
    [InlineData("2024-01-04", "20/03/2024, 10:42 | https://tienda.example/pedido", "Pedido del 4 de enero de 2024")]
    public void Dates_EnChiffresEnLettresOuLuesParOcr(string attendu, params string[] lignes) =>
        Assert.Equal(attendu, LecturePdfLocale.Analyser(Rangees([.. lignes, "Total | 10,00"])).Date);

    /// <summary>
    /// Each bank document becomes one line of quantity 1, price 45.30 and rate 0, named after the
    /// title or its first words; the -45,30 of the movement detail still gives 45.30.
    /// </summary>
    [Theory]
    [InlineData("Detalle del movimiento", "Detalle del movimiento", "Importe | -45,30 euros", "Fecha | 15/03/2024")]
    [InlineData("Domiciliación de pagos", "Domiciliación de pagos", "Importe | 45,30 €", "Emisor | Seguros del Sol")]
    [InlineData("Recibo de seguro", "Recibo de seguro del hogar", "Póliza | 12-345678", "Prima total | 45,30")]
    public void PiecesBancaires_DonnentUneSeuleLigneAuMontant(string designation, params string[] lignes)
    {
        var d = LecturePdfLocale.Analyser(Rangees(lignes));

        Assert.Equal(new LignePdf(designation, 1, 45.30m, 0), Assert.Single(d.Lignes));
        Assert.Equal((45.30m, 45.30m), (d.TotalHT, d.TotalTTC));
    }

    /// <summary>
    /// Societe holds our name, fiscal number and a ;-separated list of other names; the block on
    /// the left is expected as the third party whether ours is matched by name, with or without the
    /// comma, or through the other-names list.
    /// </summary>
    [Theory]
    [InlineData("Telvavel Invest, S.L.", "", "", "NIF: B12345674 | | NIF: ESB98765432")]
    [InlineData("", "", "Dravo Consulting; Telvavel Invest", "NIF: B12345674 | | NIF: ESB98765432")]
    // A document title below our block ends that block, yet our NIF stays in the rows set apart from the third party.
    [InlineData("Telvavel Invest, S.L.", "", "", " | | NIF: ESB98765432", " | | Factura", "NIF: B12345674")]
    public void Tiers_EstLeBlocQuiNeNousDesignePas(string nom, string numeroFiscal, string autresNoms, params string[] nifs)
    {
        var rangees = Rangees([
            "Ferretería López S.L. | | Telvavel Invest S.L.",
            "Calle Mayor 3 | | Calle Nueva 1",
            "28013 Madrid | | 03700 Dénia",
            .. nifs,
            "Total factura | | | 121,00"]);
        // Societe is static state read by Analyser, so it is restored in finally even when an
        // assertion fails.
        var avant = LecturePdfLocale.Societe;
        try
        {
            LecturePdfLocale.Societe = new(nom, numeroFiscal, autresNoms);
            var tiers = LecturePdfLocale.Analyser(rangees).Tiers;

            Assert.Equal(("Ferretería López S.L.", "B12345674", "Calle Mayor 3"), (tiers.Societe, tiers.NumeroFiscal, tiers.Adresse));
        }
        finally { LecturePdfLocale.Societe = avant; }
    }

    [Fact]
    public void ReleveDeCarte_DonneLaDateDeCargoEtAdmetUnTotalNegatif()
    {
        // The Fecha de cargo date becomes every purchase's value date; 12,50 gives -12.50 and the
        // trailing minus of 20,00- gives +20, and the printed total -7,50 is 12.50 spent less 20
        // refunded.
        var lecture = ReleveCartePdf.Lire(Rangees(
            "Tarjeta de empresa",
            "Fecha de cargo | 05.04.2024 | 7,50-",
            "OPERACIONES DE LA TARJETA NUMERO 1234 56** **** 9876",
            "05.03.2024 | COMPRA | SUPERMERCADO | 12,50",
            "06.03.2024 | 20,00-",
            "Total Tarjeta -7,50"));

        Assert.Equal([-12.50m, 20m], lecture.Achats.Select(a => a.Montant));
        Assert.All(lecture.Achats, a => Assert.Equal(new DateTime(2024, 4, 5), a.DateValeur));
    }

    [Fact]
    public async Task ReleveAuTotalFaux_DonneErreurLecture()
    {
        // The stated total 99,00 disagrees with the single 12,50 purchase, and Lecteur returns
        // this as an error result with its cause instead of throwing.
        var pdf = Pdf.Ecrire(
            "Tarjeta de empresa",
            "OPERACIONES DE LA TARJETA NUMERO 1234 56** **** 9876",
            "05.03.2024 | COMPRA | SUPERMERCADO | 12,50",
            "Total Tarjeta 99,00");

        var r = await Lecteur.Lire(pdf, "carte.pdf");

        Assert.Equal("erreur_lecture", r.Erreur);
        Assert.IsType<FormatException>(r.Cause);
    }
}
