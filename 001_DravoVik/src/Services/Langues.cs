using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DravoVik.Services;

/// <summary>
///   La langue de l'interface : celle du système si elle est prise en charge, le français sinon.
/// </summary>
public static class Langues
{
    /// <summary>
    /// Supported interface languages; anything else falls back to French.
    /// </summary>
    public static readonly string[] Codes = ["fr", "es", "en"];

    /// <summary>Remplace l'espace fine insécable des séparateurs de milliers par une espace insécable ordinaire.</summary>
    public static CultureInfo SansEspaceFine(CultureInfo c)
    {
        // Only cultures that use a narrow no-break space as a group separator are copied. For
        // example, 1 234,50 then uses U+00A0 rather than U+202F.
        if (c.NumberFormat.NumberGroupSeparator != "\u202F" && c.NumberFormat.CurrencyGroupSeparator != "\u202F")
            return c;
        var sans = (CultureInfo)c.Clone();
        // Percent separators are changed too, so every number format of the copy uses the same
        // space.
        sans.NumberFormat.NumberGroupSeparator = sans.NumberFormat.CurrencyGroupSeparator = sans.NumberFormat.PercentGroupSeparator = "\u00A0";
        return sans;
    }

    // Le format français, pour les messages mis en forme par F quelle que soit la langue.
    static readonly CultureInfo Francais = SansEspaceFine(CultureInfo.GetCultureInfo("fr-FR"));

    /// <summary>Le montant avec le symbole euro, dans le format de l'écran (<c>19,90 €</c>).</summary>
    public static string Montant(decimal m) =>
        Courante == "en"
            // L'anglais met le signe devant le symbole ; un montant qui s'arrondit à zéro ne prend pas de signe.
            ? (Math.Round(m, 2) < 0 ? "-" : "") + "€" + Math.Abs(m).ToString("N2", Affichee)
            : m.ToString("N2", Affichee) + "\u00A0€";

    /// <summary>Le montant à l'euro près, arrondi loin de zéro.</summary>
    public static string MontantEntier(decimal m)
    {
        // Le signe se lit sur le montant arrondi.
        var r = decimal.Round(m, 0, MidpointRounding.AwayFromZero);
        // Rounds before taking the sign, so -0.4 gives "€0" in English rather than "-€0".
        return Courante == "en"
            ? (r < 0 ? "-" : "") + "€" + Math.Abs(r).ToString("N0", Affichee)
            : r.ToString("N0", Affichee) + "\u00A0€";
    }

    /// <summary>
    /// Read on every call from the current UI culture; a regional culture such as es-MX still
    /// matches on "es".
    /// </summary>
    public static string Courante => Codes.Contains(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
        ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : "fr";
    /// <summary>
    /// Sets the UI culture for the current thread and as the default for new threads, with narrow
    /// spaces replaced.
    /// </summary>
    public static void Appliquer(string code)
    {
        var c = SansEspaceFine(Culture(code));
        CultureInfo.DefaultThreadCurrentUICulture = c;
        CultureInfo.CurrentUICulture = c;
    }

    /// <summary>L'anglais prend le format britannique ; les autres langues vont avec leur code.</summary>
    public static CultureInfo Culture(string code) => CultureInfo.GetCultureInfo(code == "en" ? "en-GB" : code);

    /// <summary>Le format de l'écran, d'après la langue courante, relu à chaque appel.</summary>
    public static CultureInfo Affichee => SansEspaceFine(Culture(Courante));

    /// <summary>Un libellé de liste comme le serveur l'envoie, et le nom de son texte traduit.</summary>
    static readonly Dictionary<string, string> Affichages = new()
    {
        ["Brouillon"] = "Code_Brouillon", ["Émise"] = "Code_Emise", ["Annulée"] = "Code_Annulee",
        ["Reçue"] = "Code_Recue", ["À vérifier"] = "Code_AVerifier", ["Contestée"] = "Code_Contestee",
        ["À traduire"] = "Code_ATraduire", ["Envoyé"] = "Code_Envoye", ["Accepté"] = "Code_Accepte",
        ["Refusé"] = "Code_Refuse", ["Sans facture"] = "Code_SansFacture",
        ["Facture partielle"] = "Code_FacturePartielle", ["Validée"] = "Code_Validee",
        ["Sans règlement"] = "Code_SansReglement", ["À rapprocher"] = "Code_ARapprocher",
        ["Rapprochée en partie"] = "Code_RapprocheeEnPartie", ["Rapprochée"] = "Code_Rapprochee",
        ["Rapproché"] = "Code_Rapproche", ["Partiellement rapproché"] = "Code_PartiellementRapproche",
        ["Facture à réclamer"] = "Code_FactureAReclamer", ["Paiement de la carte"] = "Code_PaiementCarte",
        ["Virement"] = "Code_Virement", ["Chèque"] = "Code_Cheque", ["Espèces"] = "Code_Especes",
        ["Carte bancaire"] = "Code_CarteBancaire", ["Prélèvement"] = "Code_Prelevement",
        ["Payé perso"] = "Code_PayePerso", ["En cours"] = "Code_EnCours", ["Clôturé"] = "Code_Cloture",
        ["Toutes"] = "Code_Toutes", ["Non rapprochées"] = "Code_NonRapprochees",
        ["Débits"] = "Code_Debits", ["Crédits"] = "Code_Credits",
        ["Erreurs de lecture"] = "Code_ErreursLecture", ["Écarts d'arrondi"] = "Code_EcartsArrondi",
        ["Sans catégorie"] = "Code_SansCategorie",
        ["Factures et commandes"] = "Code_FacturesEtCommandes", ["Factures clients"] = "Code_FacturesClients",
        ["Bulletins"] = "Code_Bulletins", ["Compte courant"] = "Code_CompteCourant", ["Impôts et taxes"] = "Code_ImpotsEtTaxes",
        ["Impayée"] = "Code_DocImpayee", ["Partiellement réglée"] = "Code_DocPartielle", ["Réglée"] = "Code_DocReglee",
        ["Réglée non rapprochée"] = "Code_DocRegleeNonRapprochee",
        ["Impayé"] = "Code_BulImpaye", ["Partiellement payé"] = "Code_BulPartiel", ["Payé"] = "Code_BulPaye",
        ["Erreur"] = "Code_Erreur", ["À traiter"] = "Code_ATraiter", ["Rapprochés"] = "Code_Rapproches", ["Tous"] = "Code_Tous",
        ["Paiement sans facture"] = "Code_PaiementSansFacture",
        ["Banque"] = "Rimp_Banque", ["Carte"] = "Rimp_Carte"
    };

    /// <summary>Le motif d'un document en erreur de lecture ; <c>null</c> s'il n'est pas en erreur.</summary>
    public static string? NoteErreur(DocumentDto d) =>
        d.Etat != "erreur" ? null
        : T.ResourceManager.GetString("Note_" + (d.Note ?? "").Replace('-', '_'), CultureInfo.CurrentUICulture) ?? T.Note_erreur_lecture;

    /// <summary>Le mois d'un relevé, en toutes lettres, dans le format de l'écran.</summary>
    public static string Mois(int annee, int mois) => new DateTime(annee, mois, 1).ToString("MMMM yyyy", Affichee);

    /// <summary>Une date au format jour/mois/année de l'écran.</summary>
    public static string Date(DateOnly d) => d.ToString("dd/MM/yyyy", Affichee);

    /// <summary>Met en forme avec la culture française pour les valeurs numériques (séparateur décimal virgule), quelle que soit la langue d'affichage.</summary>
    public static string F(string modele, params object?[] valeurs) => string.Format(Francais, modele, valeurs);

    /// <summary>Sépare un libellé du détail qui suit (« Statuts : … »), avec l'espace devant les deux-points que veut la typographie française ; les autres langues n'en mettent pas.</summary>
    public static string DeuxPoints(string libelle, string? langue = null) => libelle + ((langue ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) == "fr" ? " : " : ": ");

    /// <summary>Un texte de l'application dans une langue donnée ; son nom s'il manque.</summary>
    public static string Texte(string nom, string langue) => T.ResourceManager.GetString(nom, CultureInfo.GetCultureInfo(langue)) ?? nom;

    /// <summary>Un libellé venu du serveur dans la langue voulue ; un code inconnu passe tel quel.</summary>
    public static string Affichage(string code, string? langue = null) =>
        Affichages.TryGetValue(code ?? "", out var nom) ? Texte(nom, langue ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) : code ?? "";
}
