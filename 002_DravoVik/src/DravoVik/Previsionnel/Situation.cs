namespace DravoVik.Previsionnel;

/// <summary>Photo des comptes.</summary>
public sealed record Situation(
    System.Collections.Generic.IReadOnlyList<CompteConnu> Comptes,
    System.Collections.Generic.IReadOnlyList<LigneSoldee> Soldes,
    System.Collections.Generic.IReadOnlyList<MouvementPasse> Historique,
    System.Collections.Generic.IReadOnlyList<EcheanceDto> Echeances,
    decimal? DepensesCourantesFixees);
