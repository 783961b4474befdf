/*
 * Tests the fixed-width bank file readers: Norma43.Lire turns account records into statements with
 * signed movements and a final balance, and ReleveCarte recognises and reads a card statement into
 * purchases and a payment count. Every input line comes from Ligne, so each test spells out its
 * record layout column by column. The last test checks that totals which disagree with the
 * movements, or movements that never reach their totals, throw FormatException.
 */
using DravoVik.Lecture;
using Xunit;

namespace DravoVik.Tests.Lecture;

public class FichiersBancairesTests
{
    /// <summary>Une ligne à largeur fixe : chaque champ posé à sa colonne, le reste en espaces.</summary>
    static string Ligne(int largeur, params (int Colonne, string Texte)[] champs)
    {
        // Fields are copied over spaces at their columns, so a later field overwrites an earlier
        // one where they overlap, and a field running past the width makes CopyTo throw.
        var l = new string(' ', largeur).ToCharArray();
        foreach (var (colonne, texte) in champs) texte.CopyTo(0, l, colonne, texte.Length);
        return new string(l);
    }

    [Fact]
    public void Norma43_DonneLeCompteSesMouvementsEtSonSolde()
    {
        // In the 22 records column 27 holds 1 for a debit and 2 for a credit, so 4530 cents
        // becomes -45.30 and 100000 becomes 1000; each following 23 record gives the label, and
        // the 33 record states one debit of 45.30, one credit of 1000 and a final balance of
        // 195470 cents, 1954.70.
        string[] fichier =
        [
            Ligne(80, (0, "11"), (2, "2100"), (6, "0001"), (10, "0123456789"), (20, "240301"), (26, "240331")),
            Ligne(80, (0, "22"), (10, "240305"), (16, "240306"), (27, "1"), (28, "00000000004530"), (42, "0000012345")),
            Ligne(80, (0, "23"), (4, "RECIBO ELECTRICIDAD")),
            Ligne(80, (0, "22"), (10, "240310"), (16, "240310"), (27, "2"), (28, "00000000100000")),
            Ligne(80, (0, "23"), (4, "TRANSFERENCIA NOMINA")),
            Ligne(80, (0, "33"), (20, "00001"), (25, "00000000004530"), (39, "00001"), (44, "00000000100000"), (58, "0"), (59, "00000000195470")),
            Ligne(80, (0, "88")),
        ];

        var releve = Assert.Single(Norma43.Lire(fichier));

        Assert.Equal(("2100 0001 0123456789", new DateTime(2024, 3, 1), 1954.70m), (releve.Compte, releve.Debut!.Value, releve.SoldeFinal));
        // The reference at column 42 loses its leading zeros, 0000012345 giving 12345, and a
        // movement with that field blank gets an empty reference.
        Assert.Equal([(-45.30m, "RECIBO ELECTRICIDAD", "12345"), (1000m, "TRANSFERENCIA NOMINA", "")],
            releve.Mouvements.Select(m => (m.Montant, m.Libelle, m.Reference)));
    }

    [Fact]
    public void ReleveCarte_DonneLesAchatsSansLesAvancesDePaiement()
    {
        // Each purchase puts the value date at column 4, the card's last four digits at 54, the
        // operation date at 89, the merchant at 106, the city at 146, an amount in cents at 175
        // and its sign at 187.
        string Achat(string commercant, string montant, char signe) => Ligne(200, (0, "10"), (4, "05032024"), (54, "9876"),
            (64, "REF0001"), (89, "03032024"), (106, commercant), (146, "MADRID"), (175, montant), (187, signe.ToString()));
        string[] fichier =
        [
            Ligne(200, (0, "0010 RELACION DE OPERACIONES")),
            Achat("LIBRERIA CENTRAL", "000000002350", ' '),
            Achat("AVANCE DE PAGO", "000000010000", ' '),
            Achat("LIBRERIA CENTRAL", "000000000500", '-'),
        ];

        Assert.True(ReleveCarte.Reconnait(fichier[0]));
        var lecture = ReleveCarte.Lire(fichier);

        // The AVANCE DE PAGO line is counted as a payment and kept out of the purchases; a blank
        // sign gives a debit, 2350 cents becoming -23.50, and '-' gives a credit, 500 cents
        // becoming 5.
        Assert.Equal(1, lecture.PaiementsCarte);
        Assert.Equal([(-23.50m, "LIBRERIA CENTRAL (MADRID) ••9876"), (5m, "LIBRERIA CENTRAL (MADRID) ••9876")],
            lecture.Achats.Select(a => (a.Montant, a.Libelle)));
        Assert.Equal((new DateTime(2024, 3, 3), new DateTime(2024, 3, 5)), (lecture.Achats[0].Date!.Value, lecture.Achats[0].DateValeur!.Value));
    }

    [Fact]
    public void Norma43_AuxTotauxFaux_EstRefuse()
    {
        string[] fichier =
        [
            Ligne(80, (0, "11"), (2, "2100"), (6, "0001"), (10, "0123456789"), (20, "240301"), (26, "240331")),
            Ligne(80, (0, "22"), (10, "240305"), (16, "240306"), (27, "1"), (28, "00000000004530")),
            Ligne(80, (0, "33"), (20, "00001"), (25, "00000000009999"), (39, "00000"), (44, "00000000000000"), (58, "0"), (59, "00000000000000")),
        ];

        // The 33 record claims a debit total of 99.99 against the single 45.30 movement.
        Assert.Throws<FormatException>(() => Norma43.Lire(fichier));
        // Movements followed straight by the next account's header never reached their totals.
        string totauxVides = Ligne(80, (0, "33"), (20, "00000"), (25, "00000000000000"), (39, "00000"), (44, "00000000000000"), (58, "0"), (59, "00000000000000"));
        Assert.Throws<FormatException>(() => Norma43.Lire([fichier[0], fichier[1], fichier[0], totauxVides]));
    }
}
