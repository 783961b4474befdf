using DravoVik.Lecture;

namespace DravoVik;

/// <summary>Opération lue dans un fichier déposé : date, libellé, montant, solde éventuel et clé.</summary>
public sealed record MouvementLu(DateOnly Date, string Libelle, decimal Montant, decimal? Solde, string Cle);

/// <summary>
/// Lecture d'un fichier déposé : le document et les opérations qu'il contient.
/// </summary>
public sealed record ResultatLecture(TypeDocument Type, DonneesPdf Facture, DonneesBulletin Bulletin,
    string Iban, IReadOnlyList<MouvementLu> Mouvements, bool ADoute, string? Erreur = null, Exception? Cause = null);
