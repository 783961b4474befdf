/*
 * Declares two immutable positional records that only carry values read from documents; trailing
 * parameters have defaults, so callers may omit them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.Content;

namespace DravoVik.Lecture
{
    /// <summary>
    /// Lignes is a List, so record equality compares it by reference, not by contents.
    /// </summary>
    public record DonneesPdf(
        string Numero, string Date, string Echeance, string Objet, string Conditions,
        TiersPdf Tiers, List<LignePdf> Lignes, decimal TotalHT, decimal TotalTTC,
        decimal Especes = 0, string Devise = "", string NoteDevise = "",
        decimal RetenueIrpf = 0);

    /// <summary>
    /// Periode and Anciennete are nullable, so a missing date stays null rather than a default
    /// DateTime.
    /// </summary>
    public record DonneesBulletin(DateTime? Periode, decimal Brut, decimal TotalRetenues, decimal Irpf, decimal Net,
        decimal Patronales, string Texte,
        string Salarie = "", string Nif = "", string Nss = "", DateTime? Anciennete = null,
        decimal CoutEmployeur = 0, bool PagaExtra = false, bool CoutDeduit = false);
}
