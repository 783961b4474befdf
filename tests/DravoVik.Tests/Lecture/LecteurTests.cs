/*
 * End-to-end tests of Lecteur.Lire, which takes a file's bytes and name and returns its document
 * type, any error, and the fields read for that type: statement movements and IBAN, payslip
 * figures, or invoice and receipt details. PDF inputs are built by Pdf.Ecrire from rows of text;
 * the receipt image is read from the test data folder.
 */
using Xunit;
using System.Runtime.CompilerServices;
using DravoVik.Lecture;

namespace DravoVik.Tests.Lecture;

public class LecteurTests
{
    [Fact]
    public async Task ReleveDeCarte_DonneSesAchats_SansLaDepenseChargeeSurLeCompte()
    {
        // The expected movements leave out the 80,00 hotel purchase dated on the Cargo en cuenta
        // date, and the two that remain sum to the stated card total of 20,00; purchases come out
        // negative, labelled as operation, merchant in parentheses and the card's last four
        // digits.
        var pdf = Pdf.Ecrire(
            "Tarjeta de empresa",
            "OPERACIONES DE LA TARJETA NUMERO 1234 56** **** 9876",
            "05.03.2024 | COMPRA | SUPERMERCADO | 12,50",
            "06.03.2024 | COMPRA | FARMACIA | 7,50",
            "07.03.2024 | COMPRA | HOTEL | 80,00",
            "Cargo en cuenta: 07.03.2024",
            "Total Tarjeta 20,00",
            "Total 20,00");

        var r = await Lecteur.Lire(pdf, "carte.pdf");

        Assert.Null(r.Erreur);
        Assert.Equal(TypeDocument.Releve, r.Type);
        Assert.Equal([-12.50m, -7.50m], r.Mouvements.Select(m => m.Montant));
        Assert.Equal(new DateOnly(2024, 3, 5), r.Mouvements[0].Date);
        Assert.Equal("COMPRA (SUPERMERCADO) ••9876", r.Mouvements[0].Libelle);
        Assert.All(r.Mouvements, m => Assert.Null(m.Solde));
    }

    [Fact]
    public async Task ReleveCaixa_DonneIbanMouvementsEtSoldes()
    {
        // Amounts are printed unsigned; the expected signs follow the running balance, 1.000,00 to
        // 1.100,00 giving +100 and 1.100,00 to 1.070,00 giving -30, and each expected label comes
        // from the detail line below its movement.
        var pdf = Pdf.Ecrire(
            "Extracto - Fecha Importe Saldo",
            "ES12 3456 7890 1234 5678 9012 01.03.2024 - 31.03.2024 1.070,00",
            "SALDO ANTERIOR 1.000,00",
            "05.03.2024 TRANSFERENCIA NOMINA 100,00 1.100,00",
            "05.03.2024 Oficina 1 Ref.: ABC123",
            "07.03.2024 RECIBO LUZ 30,00 1.070,00",
            "Más datos: IBERDROLA");

        var r = await Lecteur.Lire(pdf, "extracto.pdf");

        Assert.Equal(TypeDocument.Releve, r.Type);
        Assert.Equal("ES12 3456 7890 1234 5678 9012", r.Iban);
        Assert.Equal([(100m, 1100m, "ABC123"), (-30m, 1070m, "IBERDROLA")],
            r.Mouvements.Select(m => (m.Montant, m.Solde!.Value, m.Libelle)));
    }

    [Fact]
    public async Task Bulletin_DonnePeriodeBrutRetenuesEtNet()
    {
        // The period is read as its first day, the uppercase employee name is expected in title
        // case, and net is gross less deductions, 2000 - 300 = 1700.
        var pdf = Pdf.Ecrire(
            "Nombre del trabajador | Num. afiliacion",
            "PEREZ GOMEZ, JUAN | 281234567890",
            "Periodo: 01/03/2024 al 31/03/2024",
            "Total devengado | 2.000,00",
            "Total a deducir | 300,00",
            "Liquido total a percibir | 1.700,00");

        var r = await Lecteur.Lire(pdf, "nomina.pdf");

        Assert.Equal(TypeDocument.Bulletin, r.Type);
        var b = r.Bulletin;
        Assert.Equal(new DateTime(2024, 3, 1), b.Periode);
        Assert.Equal((2000m, 300m, 1700m), (b.Brut, b.TotalRetenues, b.Net));
        Assert.Equal(("Perez Gomez, Juan", "281234567890"), (b.Salarie, b.Nss));
    }

    /// <summary>
    /// The empty InlineData runs the plain invoice; the second adds an invisible row in 900-point
    /// letters, and both must yield the same fields.
    /// </summary>
    [Theory]
    [InlineData]
    // A stamp scanned onto the page, whose invisible OCR letters are as wide as the page.
    [InlineData("~PAGADO 15/03/2024")]
    public async Task Facture_DonneNumeroDateTiersLignesEtTotaux(params string[] calque)
    {
        var pdf = Pdf.Ecrire([.. Pdf.Facture, .. calque]);

        var r = await Lecteur.Lire(pdf, "factura.pdf");

        Assert.Equal(TypeDocument.Facture, r.Type);
        var f = r.Facture;
        Assert.Equal(("F-2024-001", "2024-03-15"), (f.Numero, f.Date));
        // The postal code and city are split out of the row 28013 Madrid, and the issuer's NIF
        // comes from the NIF: row.
        Assert.Equal(("Ferretería López S.L.", "B12345674", "28013", "Madrid"), (f.Tiers.Societe, f.Tiers.NumeroFiscal, f.Tiers.CodePostal, f.Tiers.Ville));
        Assert.Equal((100m, 121m), (f.TotalHT, f.TotalTTC));
        var ligne = Assert.Single(f.Lignes);
        Assert.Equal(("Montaje de estanterías", 2m, 50m, 21m), (ligne.Designation, ligne.Quantite, ligne.PrixUnitaireHT, ligne.TauxTva));
    }

    [Fact]
    public async Task RecuSansNumero_EstUnTicket()
    {
        // Without an invoice number the document is classed as a Ticket, with an empty Numero and
        // the TOTAL row as its total.
        var pdf = Pdf.Ecrire(
            "Supermercado Sol",
            "Fecha: 16/03/2024",
            "Pan | | | 1,20",
            "Leche | | | 0,95",
            "TOTAL | | | 2,15");

        var r = await Lecteur.Lire(pdf, "ticket.pdf");

        Assert.Equal(TypeDocument.Ticket, r.Type);
        Assert.Equal(("", "2024-03-16", 2.15m), (r.Facture.Numero, r.Facture.Date, r.Facture.TotalTTC));
    }

    [Fact]
    public async Task ImageDeTicket_EstLueParTesseract()
    {
        // The PNG (Donnees/ticket.png) prints the same receipt as above, drawn once with ImageMagick.
        var r = await Lecteur.Lire(await File.ReadAllBytesAsync(Donnees("ticket.png")), "ticket.png");

        Assert.Null(r.Erreur);
        Assert.Equal(TypeDocument.Ticket, r.Type);
        Assert.Equal(("2024-03-16", 2.15m), (r.Facture.Date, r.Facture.TotalTTC));
    }

    /// <summary>
    /// CallerFilePath holds this source file's path at compile time, so from .../Lecture the name
    /// resolves to .../Lecture/../Donnees/ticket.png, the Donnees folder beside Lecture; the source
    /// tree must be present where the tests run.
    /// </summary>
    static string Donnees(string nom, [CallerFilePath] string ici = "") =>
        Path.Combine(Path.GetDirectoryName(ici)!, "..", "Donnees", nom);
}
