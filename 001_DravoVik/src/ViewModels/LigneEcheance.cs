/*
 * Holds one échéance row for display: the original DTO plus texts already formatted by
 * EcheancesViewModel, which finds the row again through E.Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

public sealed record LigneEcheance(EcheanceDto E, string Sens, string Montant, bool Negatif, string Frequence, string Jour, string Prochaine, string Fin, string Compte)
{
    /// <summary>
    /// The label is read from the DTO so that the record does not keep a second copy of it.
    /// </summary>
    public string Libelle => E.Libelle;
}
