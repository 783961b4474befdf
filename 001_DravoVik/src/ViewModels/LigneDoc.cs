using System;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>Une ligne de la liste des documents : la valeur d'affichage d'un <see cref="DocumentDto"/>.</summary>
public sealed class LigneDoc
{
    private readonly DocumentDto doc;
    public LigneDoc(DocumentDto d) => doc = d;

    /// <summary>La ressource telle que l'API l'a renvoyée.</summary>
    public DocumentDto Dto => doc;

    public Guid Id => doc.Id;
    /// <summary>
    /// A missing date shows as an empty cell rather than a placeholder.
    /// </summary>
    public string Date => doc.Date is { } d ? Langues.Date(d) : "";

    /// <summary>La personne citée sur le document : créancier d'une facture, fournisseur sur qui le chèque a été consommé.</summary>
    public string Tiers => doc.Tiers ?? "";

    /// <summary>
    /// The type is looked up as "Type_" plus its name in the current UI culture; an untranslated
    /// type falls back to its raw name, and no type gives an empty cell.
    /// </summary>
    public string Type => doc.Type is { } t ? T.ResourceManager.GetString("Type_" + t, System.Globalization.CultureInfo.CurrentUICulture) ?? t.ToString() : "";

    public string Sens => T.ResourceManager.GetString("Sens_" + doc.Sens, System.Globalization.CultureInfo.CurrentUICulture) ?? doc.Sens.ToString();
    public string Total => doc.Total is { } m ? Langues.Montant(m) : "";

    /// <summary>l'état brut (la clé de couleur), <see cref="EtatTexte"/> la forme à lire.</summary>
    public string EtatCle => doc.Etat;
    /// <summary>
    /// The state is looked up as "Import_Etat_" plus the raw key, so a server state with no
    /// translation still shows, as its key.
    /// </summary>
    public string EtatTexte => T.ResourceManager.GetString("Import_Etat_" + doc.Etat, System.Globalization.CultureInfo.CurrentUICulture) ?? doc.Etat;

    public bool EstLu => doc.Etat == "lu"; public bool EstAVerifier => doc.Etat == "a_verifier";
    /// <summary>
    /// A document still "a_lire" counts as being processed, not as unread.
    /// </summary>
    public bool EstErreur => doc.Etat == "erreur"; public bool EstEnCours => doc.Etat == "a_lire";

    public string NoteErreur => Langues.NoteErreur(doc);
}
