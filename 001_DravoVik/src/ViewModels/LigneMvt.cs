using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;

namespace DravoVik.ViewModels;

/// One line, ready for the eye.
public sealed record LigneMvt(MouvementDto M, string Date, string Libelle, string Compte,
                              string Montant, bool EstNegatif)
{
    /// Le mouvement porte un document.
    public bool Rapproche => M.DocumentId is not null;
}

/// One account to choose from.
public sealed record ChoixCompte(Guid? Id, string Nom);
