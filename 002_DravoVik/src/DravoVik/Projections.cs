/*
 * Declares immutable positional records that only carry data; being records, they compare by
 * value, so instances with equal fields are equal.
 */
namespace DravoVik;

public sealed record EcheanceDto(
    Guid Id,
    string Libelle,
    decimal Montant,
    int? FrequenceMois,
    int Jour,
    DateOnly Debut,
    DateOnly? Fin,
    Guid? CompteId,
    string? CleLibelle,
    int Version);

public sealed record HypotheseDto(
    string Libelle,
    decimal Montant,
    DateOnly Date,
    int? FrequenceMois,
    DateOnly? Fin);

/// <summary>
/// Equality compares the Hypotheses list by reference, so two scenarios holding equal hypotheses in
/// different list instances are not equal.
/// </summary>
public sealed record ScenarioDto(
    Guid Id,
    string Nom,
    IReadOnlyList<HypotheseDto> Hypotheses,
    int Version);

public sealed record SuggestionDto(
    string CleLibelle,
    string Libelle,
    decimal Montant,
    int Jour,
    DateOnly Debut,
    Guid? CompteId,
    int Occurrences);

public sealed record RefusSuggestion(string CleLibelle);

public sealed record SoldeSaisi(decimal? Solde, DateOnly? Date, int Version);
