/*
 * Immutable records hold a reconciliation target with a version, a monthly summary of totals,
 * counts and recent movements, and search results.
 */
using System;
using System.Collections.Generic;

namespace DravoVik;

public sealed record Rapprocher(Guid? MouvementId, int Version);
public sealed record ResumeMois(
    int Annee,
    int Mois,
    decimal Depenses,
    decimal Recettes,
    int AVerifier,
    int ARapprocher,
    int EnErreur,
    IReadOnlyList<MouvementDto> Derniers);
public sealed record ResultatsRecherche(
    IReadOnlyList<MouvementDto> Mouvements,
    IReadOnlyList<DocumentDto> Documents,
    IReadOnlyList<CompteDto> Comptes)
{
    /// <summary>
    /// One shared instance whose three lists are empty.
    /// </summary>
    public static readonly ResultatsRecherche Vide = new([], [], []);
}
