namespace DravoVik;

/// <summary>Un compte.</summary>
public sealed record CompteDto(Guid Id, string Nom, string Iban, int Version);

/// <summary>Demande de création de compte.</summary>
public sealed record NouveauCompte(string Nom, string Iban);

/// <summary>Demande de renommage.</summary>
public sealed record RenommerCompte(string Nom, int Version);

/// <summary>Un mouvement bancaire, éventuellement rapproché d'un justificatif (`DocumentId`).</summary>
public sealed record MouvementDto(Guid Id, Guid CompteId, DateOnly Date, string Libelle, decimal Montant, Guid? DocumentId, int Version);

/// <summary>Un justificatif, éventuellement rapproché d'un compte et d'un mouvement.</summary>
public sealed record DocumentDto(
    Guid Id, Sens Sens, TypeDocument? Type, string Etat, string NomFichier, string Tiers,
    DateOnly? Date, decimal? Total, Guid? CompteId, Guid? MouvementId, string Note, int Version);
