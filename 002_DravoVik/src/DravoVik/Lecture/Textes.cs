/*
 * French error messages for the statement readers, most with placeholders filled by string.Format,
 * plus Euro, which formats amounts in the French style for those messages.
 */
using System.Globalization;

namespace DravoVik.Lecture;

/// <summary>
/// Les messages d'erreur de la bibliothèque.
/// </summary>
public static class Textes
{
    public const string Ban_AucunCompte = "Aucun compte trouvé : ce n'est pas un fichier Norma 43.";
    /// <summary>
    /// {0} is the card's last four digits, or empty when the grand total is wrong. {1} is the sum
    /// that was read and {2} is the printed total.
    /// </summary>
    public const string Ban_PdfTotalCarte = "carte {0} : les opérations font {1}, le relevé annonce {2} ; rien n'est importé.";
    /// <summary>
    /// {0} is the last running balance and {1} is the header's closing balance.
    /// </summary>
    public const string Ban_PdfSoldeFinal = "le dernier solde lu ({0}) n'est pas celui du relevé ({1}) : des mouvements manquent, rien n'est importé.";
    /// <summary>
    /// This is inserted as {1} of Ban_Illisible, after the line number.
    /// </summary>
    public const string Ban_PdfSolde = "le solde ne suit pas le montant : {0}";

    public const string Ban_Illisible = "Relevé Norma 43 illisible, ligne {0} : {1}.";
    public const string Ban_TypeInconnu = "type d'enregistrement « {0} » inconnu : ce n'est pas un fichier Norma 43";
    public const string Ban_TotauxSans = "totaux sans en-tête de compte";
    public const string Ban_TotauxFaux = "les totaux du compte {0} ne correspondent pas aux mouvements (fichier incomplet ?)";
    public const string Ban_MontantInvalide = "montant « {0} » invalide";
    public const string Ban_LibelleSans = "libellé sans mouvement";
    public const string Ban_CarteMontant = "Relevé carte illisible, ligne {0} : montant « {1} » invalide.";
    public const string Ban_CarteDate = "Relevé carte illisible, ligne {0} : date « {1} » invalide.";
    public const string Ban_CarteCourte = "Relevé carte illisible, ligne {0} : ligne trop courte.";
    public const string Ban_AvantEntete = "mouvement avant l'en-tête de compte";
    public const string Ban_SansTotaux = "Le compte {0} n'a pas de totaux (enregistrement 33) : fichier incomplet.";

    public const string Err_ScanOcrBulletin = "Ce bulletin est une image (scan) et la reconnaissance de texte locale (ocrmypdf) n'est pas installée : saisissez les montants à la main.";

    /// <summary>Montant en euros comme le relevé le donne : <c>663,89 €</c>.</summary>
    public static string Euro(decimal v) => v.ToString("N2", CultureInfo.GetCultureInfo("fr-FR")) + " €";
}
