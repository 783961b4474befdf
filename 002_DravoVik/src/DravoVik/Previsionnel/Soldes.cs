namespace DravoVik.Previsionnel;

/// <summary>Compte pour la projection : identifiant, nom, solde saisi, date du solde saisi.</summary>
public sealed record CompteConnu(Guid Id, string Nom, decimal? SoldeSaisi, DateOnly? SoldeSaisiLe);

/// <summary>Mouvement déjà passé : date, libellé, montant signé (débit négatif).</summary>
public sealed record MouvementPasse(Guid CompteId, DateOnly Date, string Libelle, decimal Montant);

/// <summary>Ligne datée d'un compte : montant du mouvement et solde du compte après celui-ci.</summary>
public sealed record LigneSoldee(Guid CompteId, DateOnly Date, decimal Montant, decimal Solde);
