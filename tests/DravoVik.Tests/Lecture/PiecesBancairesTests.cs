/*
 * Tests the LecturePdfLocale readers for single bank documents, each given as lines of text: a
 * movement detail giving date and signed amount, transfer orders in three layouts, a tax return
 * from the Agencia Tributaria, and EstVirement's check of whether lines describe a transfer or a
 * direct-debit receipt.
 */
using DravoVik.Lecture;
using Xunit;

namespace DravoVik.Tests.Lecture;

public class PiecesBancairesTests
{
    [Fact]
    public void DetailMouvement_DonneDateEtMontantSigne()
    {
        var mouvement = LecturePdfLocale.DetailMouvement(["Detalle del movimiento", "Importe -1.045,30 euros", "Fecha 15/03/2024"]);

        Assert.Equal((new DateTime(2024, 3, 15), -1045.30m), mouvement);
    }

    /// <summary>
    /// All three layouts must yield 250 as a positive amount, with direction carried by the cargo
    /// flag; the French detail's -250,00 € still gives 250 and true, and the two-digit year in
    /// 15-03-24 reads as 2024.
    /// </summary>
    [Theory]
    [InlineData(true, "Orden de transferencia", "15-03-24", "Importe nominal", "EUR 250,00", "Factura 17", "Datos del beneficiario", "ACME SL ES12 3456 7890 1234 5678 9012")]
    [InlineData(false, "Transferencia a su favor", "15-03-24", "Importe", "250,00", "CONCEPTO Factura 17", "ORDENANTE ACME SL al ordenante")]
    [InlineData(true, "Détail du mouvement", "Date 15/03/2024", "Montant -250,00 €", "Concept spécifique Factura 17", "Nom du bénéficiaire ACME SL")]
    public void OrdreVirement_LitLesTroisMisesEnPage(bool cargo, params string[] lignes) =>
        Assert.Equal(new LecturePdfLocale.OrdreVirementLu(new DateTime(2024, 3, 15), 250m, "Factura 17", "ACME SL", cargo),
            LecturePdfLocale.OrdreVirement(lignes));

    [Fact]
    public void DeclarationAeat_DonneModelePeriodeDateEtMontant()
    {
        // Period and year are joined as 2T 2024, and the submission date is read from its
        // dd-MM-yyyy form.
        var declaration = LecturePdfLocale.DeclarationAeat([
            "Agencia Tributaria", "Modelo 303", "Ejercicio 2024 Periodo 2T",
            "Presentación realizada el: 20-07-2024", "Importe del ingreso 1.234,56"]);

        Assert.Equal(new LecturePdfLocale.DeclarationLue("303", "2T 2024", new DateTime(2024, 7, 20), 1234.56m), declaration);
    }

    /// <summary>
    /// A Domiciliación de pagos document counts as a transfer when it carries a RECIBO line, not
    /// when it only states an amount.
    /// </summary>
    [Theory]
    [InlineData(true, "Justificante de la transferencia", "Importe 20,00")]
    [InlineData(true, "Domiciliación de pagos", "RECIBO 2024/0042")]
    [InlineData(false, "Domiciliación de pagos", "Importe 20,00")]
    [InlineData(false, "Factura F-1", "Total 20,00")]
    public void EstVirement_ReconnaitVirementsEtRecusDomicilies(bool attendu, params string[] lignes) =>
        Assert.Equal(attendu, LecturePdfLocale.EstVirement(lignes));
}
