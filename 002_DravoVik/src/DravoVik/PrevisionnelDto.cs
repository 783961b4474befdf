namespace DravoVik;

/// <summary>
/// Projection du solde des comptes mois par mois.
/// </summary>
public sealed record PrevisionnelDto(DateOnly Depart, decimal SoldeDepart,
    IReadOnlyList<DepartCompteDto> Comptes, IReadOnlyList<MoisPrevuDto> Mois,
    PointBasDto PointBas, PointBasDto PointBasSansSimulation, bool Simule,
    decimal DepensesCourantesMensuelles, bool DepensesCourantesFixees,
    IReadOnlyList<MouvementPrevuDto> Mouvements, IReadOnlyList<MouvementPrevuDto> Prochaines,
    IReadOnlyList<BandeauDto> Bandeaux);
