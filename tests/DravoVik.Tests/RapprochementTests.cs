/*
 * Tests that Rapprochement.Chercher returns a candidate's Id only when exactly one matches sign,
 * amount and invoice-date window, else null.
 */
using Xunit;

namespace DravoVik.Tests;

public class RapprochementTests
{
    static readonly DateOnly Facture = new(2027, 1, 10);

    static Candidat C(decimal montant, int jour) => new(Guid.NewGuid(), new(2027, 1, jour), montant);

    [Fact]
    public void Chercher_ne_rend_que_le_candidat_unique()
    {
        // Une dépense de 40 : un -40 entre le 8 et le 15.
        var seul = C(-40m, 15);
        // Only day 15 fits: day 16 falls outside, +40 has the wrong sign, -41 the wrong amount.
        Assert.Equal(seul.Id, Rapprochement.Chercher([seul, C(-40m, 16), C(40m, 10), C(-41m, 10)], Sens.Depense, 40m, Facture));
        Assert.Null(Rapprochement.Chercher([C(-40m, 7), C(40m, 10)], Sens.Depense, 40m, Facture));
        // Days 8 and 15 both match, so the result is null.
        Assert.Null(Rapprochement.Chercher([C(-40m, 8), C(-40m, 15)], Sens.Depense, 40m, Facture));
        Assert.NotNull(Rapprochement.Chercher([C(-40m, 8), C(40m, 15)], Sens.Recette, 40m, Facture));
    }
}
