/*
 * Holds the invitation panel's open flag, address and message. Envoyer clears the message, then
 * sends the trimmed address through Garder.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// The panel to invite a member by e-mail.
public sealed partial class InviterViewModel : ViewModelBase
{
    private IApi api;

    public InviterViewModel(IApi api)
    {
        this.api = api;
        email = "";
    }

    [ObservableProperty]
    private bool ouvert;

    [ObservableProperty]
    private string email;

    [ObservableProperty]
    private string? info;

    [RelayCommand]
    private void Fermer() => Ouvert = false;

    [RelayCommand]
    private Task Envoyer()
    {
        Info = null;
        return Garder(async () =>
        {
            // A blank address returns without a call and without a message.
            if (string.IsNullOrWhiteSpace(Email)) return;
            await api.Inviter(Email.Trim());
            Info = T.Inviter_Envoye;
            // Reached only when Inviter returns, so a failed send keeps the typed address.
            Email = "";
        });
    }
}
