using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media.Imaging;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>Un chip de filtre : la clé d'état (null pour tout), son texte, et s'il est celui du filtre.</summary>
public sealed record Pastille(string? Cle, string Libelle, bool EstActive);

/// <summary>
/// Les documents reçus : ceux que l'utilisateur a envoyés lui-même (pour qu'ils soient relus) et
/// ceux que des opérations lui ont rapportés, par exemple le chèque qu'un relevé liste.
/// </summary>
public sealed partial class DocumentsViewModel : ViewModelBase
{
    private readonly IApi api;
    private readonly Action<Guid> ouvrirFiche;
    private readonly string? dossier;

    /// <summary>Les états proposés en filtre. Null montre tout.</summary>
    private static readonly string[] Etats = ["a_lire", "lu", "a_verifier", "a_rapprocher", "erreur"];

    public DocumentsViewModel(IApi api, Action<Guid> ouvrirFiche, string? dossier = null, Action<string>? ouvrir = null)
    {
        this.api = api;
        this.ouvrirFiche = ouvrirFiche;
        this.dossier = dossier;
        this.ouvrirFichier = ouvrir;
        Pastilles.Add(new Pastille(null, T.Documents_Tous, true));
        foreach (var e in Etats)
            Pastilles.Add(new Pastille(e, e == "a_rapprocher" ? T.Documents_ARapprocher : T.ResourceManager.GetString("Import_Etat_" + e, System.Globalization.CultureInfo.CurrentUICulture) ?? e, e == Filtre));
    }

    public ObservableCollection<LigneDoc> Lignes { get; } = [];

    /// <summary>Un chip par état ; celui du filtre est mis en avant.</summary>
    public ObservableCollection<Pastille> Pastilles { get; } = [];

    /// <summary>Null quand rien n'est ouvert : le volet ne prend pas de place, la liste est toute la vue.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert)), NotifyPropertyChangedFor(nameof(PeutOuvrirFichier)), NotifyCanExecuteChangedFor(nameof(OuvrirFicheCommand)), NotifyCanExecuteChangedFor(nameof(OuvrirFichierCommand))]
    public partial LigneDoc? Selection { get; set; }
    public bool VoletOuvert => Selection is not null;
    public bool PeutOuvrirFichier => Selection is not null;
    public bool Vide => Lignes.Count == 0;

    /// <summary>Un aperçu, seulement pour une image : un PDF ne s'affiche pas à l'intérieur d'une fenêtre.</summary>
    [ObservableProperty] public partial Bitmap? Apercu { get; set; }

    private static readonly string[] Images = [".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp"];

    [ObservableProperty] public partial string? Filtre { get; set; }

    partial void OnSelectionChanged(LigneDoc? value)
    {
        Apercu?.Dispose();
        Apercu = null;
        // Only known image extensions get a preview, compared in lower case, so "SCAN.JPG"
        // qualifies; anything else leaves the preview empty.
        if (value is null || !Images.Contains(Path.GetExtension(value.Dto.NomFichier).ToLowerInvariant())) return;
        Garder(async () =>
        {
            var fichier = await api.Fichier(value.Id);
            // The download may finish after the user picked another line; only the line still
            // selected gets its preview, so a late response cannot overwrite a newer one.
            if (!ReferenceEquals(Selection, value)) return; // l'utilisateur a déjà changé
            // A file that does not decode as an image leaves the preview empty instead of raising
            // an error.
            try { Apercu = new Bitmap(new MemoryStream(fichier)); }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException) { }
        });
    }

    [RelayCommand]
    public Task Charger() => Garder(async () =>
    {
        // The id is kept before the list is cleared, because clearing may reset the selection.
        var garde = Selection?.Id;
        // "a_rapprocher" is not a server state, so it fetches the read documents and narrows them
        // below.
        var lignes = await api.Documents(Filtre == "a_rapprocher" ? "lu" : Filtre);
        Lignes.Clear();
        // "a rapprocher" n'est pas un état du serveur mais l'ensemble des lus qu'un mouvement n'emporte pas avec lui.
        foreach (var d in lignes.Where(d => Filtre != "a_rapprocher" || d.MouvementId is null && d.Type != TypeDocument.Releve)) Lignes.Add(new LigneDoc(d));
        // The chips are records, so they are rebuilt to move the active flag onto the current
        // filter.
        Pastilles.Clear();
        Pastilles.Add(new Pastille(null, T.Documents_Tous, Filtre == null));
        foreach (var e in Etats)
            Pastilles.Add(new Pastille(e, e == "a_rapprocher" ? T.Documents_ARapprocher : T.ResourceManager.GetString("Import_Etat_" + e, System.Globalization.CultureInfo.CurrentUICulture) ?? e, Filtre == e));
        // Garder la ligne ouverte tant qu'elle existe.
        Selection = Lignes.FirstOrDefault(l => l.Id == garde);
        // An empty name tells bindings that every property may have changed, covering Vide too.
        OnPropertyChanged(string.Empty); // chips et message de vide : des valeurs calculées
    });


    [RelayCommand]
    private Task Filtrer(string? cle) { Filtre = cle; return Charger(); }

    [RelayCommand(CanExecute = nameof(PeutOuvrirFichier))]
    private void OuvrirFiche() => ouvrirFiche(Selection!.Id);

    /// <summary>Enregistre le fichier dans le dossier donné, par défaut les téléchargements, puis l'ouvre.</summary>
    [RelayCommand(CanExecute = nameof(PeutOuvrirFichier))]
    private Task OuvrirFichier() => Garder(async () =>
    {
        var d = Selection!;
        try
        {
            // Le nom réel, suivi du début de l'identifiant.
            var dest = Path.Combine(dossier ?? Plateforme.DossierTelechargements, Path.GetFileNameWithoutExtension(d.Dto.NomFichier) + $" ({d.Id.ToString()[..8]})" + Path.GetExtension(d.Dto.NomFichier));
            // The folder may not exist yet, especially when one is given.
            Directory.CreateDirectory(dossier ?? Plateforme.DossierTelechargements);
            await File.WriteAllBytesAsync(dest, await api.Fichier(d.Id));
            (ouvrirFichier ?? Plateforme.OuvrirFichier)(dest);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception or ArgumentException or InvalidOperationException)
        {
            Erreur = T.Documents_FichierImpossible;
        }
    });

    /// <summary>Libère l'aperçu quand la vue se referme.</summary>
    public void Liberer() { Apercu?.Dispose(); Apercu = null; }
    [RelayCommand]
    private void Fermer() => Selection = null;

    private readonly Action<string>? ouvrirFichier;
}
