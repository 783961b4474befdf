/*
 * Loads one document through the API, shows its header fields and lines for editing, saves
 * corrections, and links the document to a bank movement. Charger and Enregistrer both pass the
 * API's answer to Afficher, then reload candidate movements around the document's date. Modifie
 * tracks unsaved edits: the change hooks and line listeners set it, and only Afficher clears it.
 * Save and link calls send the loaded doc and its Version, and a "version_perimee" conflict
 * becomes a message instead of an exception. PeutFermer uses Modifie to ask before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>
/// La fiche d'un document : ce qu'il indique (tiers, date, montant total), ses lignes,
/// et le mouvement bancaire qui lui est rapproché.
/// </summary>
public sealed partial class DocumentFicheViewModel : ViewModelBase
{
    private readonly IApi _api;
    private readonly Guid _id;
    private readonly Action _fermer;

    public DocumentFicheViewModel(IApi api, Guid id, Action fermer)
    {
        _api = api;
        _id = id;
        _fermer = fermer;

        Lignes = [];
        Candidats = [];
    }

    public Guid Id => _id;

    /// <summary>
    /// Without a loaded document, or for any other type, the generic title is used.
    /// </summary>
    public string TitreType => doc?.Type switch
    {
        TypeDocument.Facture => T.Fiche_TitreFacture,
        TypeDocument.Releve => T.Fiche_TitreReleve,
        TypeDocument.Bulletin => T.Fiche_TitreBulletin,
        _ => T.Fiche_Titre
    };

    /// <summary>Le titre complet : le type suivi du tiers.</summary>
    public string Titre => string.IsNullOrWhiteSpace(Tiers) ? TitreType : $"{TitreType} - {Tiers}";

    public string? NoteErreur => doc is null ? null : Langues.NoteErreur(doc);

    public int Version => doc?.Version ?? 0;
    public string NomFichier => doc?.NomFichier ?? "";
    /// <summary>Un mouvement est lié au document.</summary>
    public bool Rapproche => doc?.MouvementId is not null;

    /// <summary>
    /// Candidats changes do not notify this property, so ChargerMouvements raises it after each
    /// reload.
    /// </summary>
    public bool AucunCandidat => !Rapproche && Candidats.Count == 0;

    public ObservableCollection<LigneEdition> Lignes { get; }
    public ObservableCollection<LigneMvt> Candidats { get; }

    public decimal TotalLignes => Lignes.Sum(l => l.Montant);
    public string TotalLignesTxt => Langues.Montant(TotalLignes);
    /// <summary>
    /// False with no lines; an empty or unreadable total counts as 0, so lines summing to 12.50
    /// under an empty total show a difference.
    /// </summary>
    public bool TotalDifferent => Lignes.Count > 0 && LigneEdition.Lire(TotalTxt).GetValueOrDefault() != TotalLignes;

    /// <summary>
    /// The totals are computed on read, so every change to the lines must announce them again.
    /// </summary>
    private void Recalculer()
    {
        OnPropertyChanged(nameof(TotalLignes));
        OnPropertyChanged(nameof(TotalLignesTxt));
        OnPropertyChanged(nameof(TotalDifferent));
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Titre))]
    private string tiers = "";
    [ObservableProperty]
    private DateTime? date;
    [ObservableProperty]
    private bool modifie;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalDifferent))]
    private string totalTxt = "";

    [ObservableProperty]
    private LigneEdition? selection;
    [ObservableProperty]
    private string? info;
    [ObservableProperty]
    private LigneMvt? mouvementActuel;

    /// <summary>
    /// These hooks also fire while Afficher fills the fields, which is why Afficher clears Modifie
    /// last.
    /// </summary>
    partial void OnTiersChanged(string value) => Modifie = true;
    partial void OnDateChanged(DateTime? value) => Modifie = true;
    partial void OnTotalTxtChanged(string value) => Modifie = true;

    private DocumentDto? doc;

    private void Afficher(DocumentDetailDto d)
    {
        doc = d.Document;
        Tiers = d.Document.Tiers ?? "";
        Date = d.Document.Date?.ToDateTime(TimeOnly.MinValue);
        // A null total shows as an empty field.
        TotalTxt = d.Document.Total is { } t ? LigneEdition.Ecrire(t, "0.00") : "";

        Lignes.Clear();
        // Each line goes through AjouterEcoutee so that editing it marks the sheet modified.
        foreach (var l in d.Lignes) AjouterEcoutee(LigneEdition.De(l));
        Selection = null;

        OnPropertyChanged(nameof(Version));
        OnPropertyChanged(nameof(NomFichier));
        OnPropertyChanged(nameof(Rapproche));
        OnPropertyChanged(nameof(TitreType));
        OnPropertyChanged(nameof(Titre));
        OnPropertyChanged(nameof(NoteErreur));
        Recalculer();
        // Must come after the field assignments above, whose hooks set Modifie back to true.
        Modifie = false;
    }

    private void AjouterEcoutee(LigneEdition l)
    {
        // Any property change on a line marks the sheet modified and refreshes the totals.
        l.PropertyChanged += (_, _) =>
        {
            Modifie = true;
            Recalculer();
        };
        Lignes.Add(l);
    }

    /// <summary>
    /// Other exceptions go on to Garder unchanged.
    /// </summary>
    private Task Gerer(Func<Task> action) => Garder(async () =>
    {
        try { await action(); }
        catch (ApiConflitException e) when (e.Code == "version_perimee")
        {
            Erreur = T.Fiche_Conflit;
        }
    });

    [RelayCommand]
    public Task Charger() => Gerer(async () =>
    {
        Info = null;
        Afficher(await _api.Document(_id));
        await ChargerMouvements();
    });

    [RelayCommand]
    private Task Recharger() => Charger();

    private async Task ChargerMouvements()
    {
        // The finally refreshes AucunCandidat even when reading the movements fails.
        try { await LireMouvements(); }
        finally { OnPropertyChanged(nameof(AucunCandidat)); }
    }

    private async Task LireMouvements()
    {
        Candidats.Clear();
        MouvementActuel = null;
        // Without a date, no movements are read, so there is no current movement and no candidate.
        if (doc?.Date is not { } date) return;

        // Les mois de la semaine avant et de la semaine après la date du document : une facture
        // ne se paye pas toujours le jour de son émission.
        var mouvements = new List<MouvementDto>();
        // A document dated the 28th of a 31-day month gives the 21st and the 4th of the next
        // month, so two months are fetched; mid-month dates give one month and one call.
        foreach (var (annee, mois) in new[] { date.AddDays(-7), date.AddDays(7) }
            .Select(d => (d.Year, d.Month)).Distinct())
            mouvements.AddRange(await _api.Mouvements(annee, mois));

        // The linked movement is shown only if it falls within the fetched months.
        if (doc.MouvementId is { } lie && mouvements.FirstOrDefault(m => m.Id == lie) is { } actuel)
            MouvementActuel = Ligne(actuel);

        // Candidates are sought only for an unlinked document that has a total.
        if (doc.MouvementId is not null || doc.Total is not { } total) return;
        // An expense of 120 expects a movement of -120; any other direction expects +120.
        var attendu = doc.Sens == Sens.Depense ? -total : total;

        // Only unlinked movements with the exact amount and at most 7 days from the document date
        // qualify, oldest first.
        foreach (var m in mouvements
                     .Where(m => m.DocumentId is null && m.Montant == attendu && Math.Abs(m.Date.DayNumber - date.DayNumber) <= 7)
                     .OrderBy(m => m.Date))
            Candidats.Add(Ligne(m));
    }

    internal static LigneMvt Ligne(MouvementDto m) => new(m, Langues.Date(m.Date), m.Libelle, "",
        Langues.Montant(m.Montant), m.Montant < 0);

    [RelayCommand]
    private Task Enregistrer() => Gerer(async () =>
    {
        Info = null;
        // An empty total saves as null; a total that is present but unreadable stops the save.
        decimal? total = null;
        if (!string.IsNullOrWhiteSpace(TotalTxt))
            if (LigneEdition.Lire(TotalTxt) is { } f) total = f;
            else { Erreur = T.Fiche_MontantInvalide; return; }

        if (Lignes.Any(l => string.IsNullOrWhiteSpace(l.Designation)))
        {
            Erreur = T.Fiche_DesignationVide;
            return;
        }
        if (Lignes.Any(l => !l.Valide))
        {
            Erreur = T.Fiche_MontantInvalide;
            return;
        }

        // The ! operators assume that every line passing the Valide check has a readable quantity,
        // price and VAT.
        var lignes = Lignes.Select(l => new LigneDto(l.Id, l.Designation.Trim(), LigneEdition.Lire(l.QuantiteTxt)!.Value,
            l.PrixHT!.Value, LigneEdition.Lire(l.TvaTxt)!.Value, l.Montant)).ToList();

        // The copy keeps the loaded Version and the other document fields, replacing only tiers,
        // date and total.
        var d = await _api.Corriger(new DocumentDetailDto(doc! with
        {
            Tiers = string.IsNullOrWhiteSpace(Tiers) ? null : Tiers.Trim(),
            Date = Date is { } dt ? DateOnly.FromDateTime(dt) : null,
            Total = total
        }, lignes));

        // Afficher clears Modifie; candidates are reloaded because the date or total may have
        // changed.
        Afficher(d);
        Info = T.Fiche_Enregistre;
        await ChargerMouvements();
    });

    [RelayCommand]
    private void AjouterLigne()
    {
        var l = new LigneEdition();
        AjouterEcoutee(l);
        Selection = l;
        Modifie = true;
        Recalculer();
    }

    [RelayCommand]
    private void SupprimerLigne()
    {
        if (Selection is not { } l) return;
        Lignes.Remove(l);
        Selection = null;
        Modifie = true;
        Recalculer();
    }

    [RelayCommand]
    private Task Rapprocher(LigneMvt? m) => Gerer(async () =>
    {
        Info = null;
        // The command parameter is expected to be non-null.
        await _api.Rapprocher(_id, new Rapprocher(m!.M.Id, doc!.Version));
        await Relier();
    });

    [RelayCommand]
    private Task Defaire() => Gerer(async () =>
    {
        Info = null;
        // A null movement id removes the existing link.
        await _api.Rapprocher(_id, new Rapprocher(null, doc!.Version));
        await Relier();
    });

    /// <summary>
    /// Only doc is refreshed, not the edited fields or lines, so unsaved edits stay on screen.
    /// </summary>
    private async Task Relier()
    {
        doc = (await _api.Document(_id)).Document;
        OnPropertyChanged(nameof(Version));
        OnPropertyChanged(nameof(Rapproche));
        await ChargerMouvements();
    }

    [RelayCommand]
    private async Task Fermer()
    {
        if (await PeutFermer()) _fermer();
    }

    /// <summary>La fermeture sans question sur les modifications en attente.</summary>
    public void FermerSansQuestion() => _fermer();

    /// <summary>Les modifications en attente, avant tout : enregistrées, abandonnées, ou rien.</summary>
    public async Task<bool> PeutFermer(Window? fenetre = null)
    {
        if (!Modifie) return true;
        // Without a given or registered window this throws.
        fenetre ??= Fenetres.De(this) ?? throw new InvalidOperationException("fiche sans fenêtre");
        var reponse = await Fenetres.Demander(Langues.F(T.VM_Modifiee, Titre),
            T.Fiche_Enregistrer, T.Commun_Abandonner, fenetre);
        // True means save, false means abandon and close, and null (dialog dismissed) keeps the
        // sheet open.
        if (reponse != true) return reponse == false;
        await Enregistrer();
        // Closes only if the save cleared Modifie and set no error.
        return !Modifie && Erreur is null;
    }
}
