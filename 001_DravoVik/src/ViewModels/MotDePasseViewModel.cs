/*
 * Collects a password and hands it to the callback given at construction, with a fixed title and
 * optional detail. Valider refuses short input and sets EnCours while the callback runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// The panel that chooses a password.
public sealed partial class MotDePasseViewModel : ViewModelBase
{
    private string titre;

    private Func<string, Task> envoyer;

    private string? detail;

    public const int Minimum = 10;

    public MotDePasseViewModel(string titre, Func<string, Task> envoyer, string? detail = null)
    {
        this.titre = titre;
        this.envoyer = envoyer;
        this.detail = detail;
        motDePasse = "";
    }

    public string Titre => titre;

    public string? Detail => detail;

    [ObservableProperty]
    private string motDePasse;

    [ObservableProperty]
    private bool enCours;

    [RelayCommand]
    private async Task Valider()
    {
        // Length counts characters as typed, with no trimming: 9 characters are refused, 10 pass.
        if (MotDePasse.Length < Minimum)
        {
            Erreur = T.Lien_MotDePasseCourt;
            return;
        }
        EnCours = true;
        // The finally clears EnCours even when the call throws.
        try { await Garder(() => envoyer(MotDePasse)); }
        finally { EnCours = false; }
    }
}
