/*
 * Recurrents.Suggestions turns three months of history into recurring charges. PRLV LOYER loses
 * its changing month suffix and is suggested with its amount, day 2, next start after 2 December,
 * account and three occurrences. SPOTIFY is dropped because its key is excluded, and the VIR
 * EPARGNE debit and credit of equal size, a day apart on two accounts, are not proposed.
 */
using DravoVik.Previsionnel;
using Xunit;

namespace DravoVik.Tests.Previsionnel;

public class RecurrentsTests
{
    [Fact]
    public void Suggestions_propose_une_charge_mensuelle_sauf_virement_ou_cle_exclue()
    {
        Guid courant = Guid.NewGuid(), epargne = Guid.NewGuid();
        var historique = new List<MouvementPasse>();
        foreach (var mois in new[] { 10, 11, 12 })
        {
            historique.Add(new(courant, new(2026, mois, 2), $"PRLV LOYER {mois}/2026", -800m));
            historique.Add(new(courant, new(2026, mois, 12), "SPOTIFY", -9.99m));
            // Virement : un débit et un crédit de même montant, sur deux comptes, à un jour d'écart.
            historique.Add(new(courant, new(2026, mois, 5), "VIR EPARGNE", -200m));
            historique.Add(new(epargne, new(2026, mois, 6), "VIR EPARGNE", 200m));
        }

        var s = Recurrents.Suggestions(historique, ["SPOTIFY"], new(2027, 1, 15));

        var loyer = Assert.Single(s);
        Assert.Equal(("PRLV LOYER", -800m, 2, new DateOnly(2027, 1, 2), courant, 3),
            (loyer.CleLibelle, loyer.Montant, loyer.Jour, loyer.Debut, loyer.CompteId, loyer.Occurrences));
    }
}
