using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using T = Caselia.Resources.Textes;

namespace DravoVik.ViewModels;

/// One line, ready for the eye.
public sealed record LigneMvt(MouvementDto M, string Date, string Libelle, string Compte,
                              string Montant, bool Negatif);

/// One account to choose from.
public sealed record ChoixCompte(Guid? Id, string Nom);
