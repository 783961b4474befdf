/*
 * Immutable records pair a document with its lines, each line keeping quantity, unit price, VAT
 * rate and amount.
 */
using System;
using System.Collections.Generic;

namespace DravoVik;

public sealed record LigneDto(
    Guid? Id,
    string Designation,
    decimal Quantite,
    decimal PrixUnitaire,
    decimal TauxTva,
    decimal Montant);
public sealed record DocumentDetailDto(
    DocumentDto Document,
    IReadOnlyList<LigneDto> Lignes);
