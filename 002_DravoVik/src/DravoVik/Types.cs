/*
 * Declares sealed record types that only carry data and hold no logic. Each compares by value, so
 * two instances with equal fields are equal.
 */
using System;

namespace DravoVik
{
    public sealed record MouvementPrevuDto(
        DateOnly Date,
        string Libelle,
        decimal Montant,
        GenrePrevu Genre,
        Guid? SourceId);

    public sealed record MoisPrevuDto(
        int Annee,
        int Mois,
        decimal SoldeDebut,
        decimal Recettes,
        decimal Echeances,
        decimal DepensesCourantes,
        decimal Hypotheses,
        decimal SoldeFin,
        decimal SoldeFinSansSimulation);

    public sealed record PointBasDto(
        int Annee,
        int Mois,
        decimal Solde);

    /// <summary>
    /// Solde and Date are nullable, so an absent value can be represented separately from Saisi.
    /// </summary>
    public sealed record DepartCompteDto(
        Guid CompteId,
        string Nom,
        decimal? Solde,
        DateOnly? Date,
        bool Saisi);

    public sealed record BandeauDto(
        string Code,
        Guid CompteId,
        string Compte,
        DateOnly? Date);

    /// <summary>
    /// A null Montant stays distinct from a zero amount.
    /// </summary>
    public sealed record DepensesCourantes(
        decimal? Montant);
}
