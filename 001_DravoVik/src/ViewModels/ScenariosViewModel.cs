using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Services;

namespace DravoVik.ViewModels;

// Ecran des hypotheses : des scenarios nommes (« que se passe-t-il si j'achete cette
// maison »), vivant cote serveur ; y passent les mouvements hypothetiques que les
// projections empilent sur le reel. Cliquer une hypothese la charge dans le
// formulaire pour la modifier.
public sealed partial class ScenariosViewModel : ViewModelBase
{
    private readonly IApi api;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RenommerCommand),
        nameof(SupprimerScenarioCommand), nameof(NouvelleHypotheseCommand)),
        NotifyPropertyChangedFor(nameof(AvecScenario))]
    private ScenarioDto? choisi;

    [ObservableProperty] private string nomScenario = "";

    [ObservableProperty] private LigneHypothese? selection;

    // Le formulaire des hypotheses, ouvert en panneau lateral pour un ajout ou
    // pour modifier celle que l'on choisit.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert),
        nameof(PeutSupprimerHypothese))] private bool enEdition;
    [ObservableProperty] private string libelle = "";
    [ObservableProperty] private string montantTxt = "";
    [ObservableProperty] private int sensIndex;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Ponctuelle)),
        NotifyPropertyChangedFor(nameof(Recurrente)), NotifyPropertyChangedFor(nameof(TxtDate))]
    private int frequenceIndex;

    [ObservableProperty] private System.DateTime? date;
    [ObservableProperty] private System.DateTime? fin;

    // Position de l'hypothese dans le scenario choisi ; -1 : un ajout.
    private int index = -1;
    private readonly List<ScenarioDto> scenarios = [];

    public ScenariosViewModel(IApi api)
    {
        this.api = api;
        Pastilles = [];
        Hypotheses = [];
        SensTextes = [T.Sens_Depense, T.Sens_Recette];
        FrequencesTextes = Frequences.Textes();
    }

    // Les hypotheses sont des mouvements : leur saisie a les memes deux sens,
    // « Depense »/« Recette ».
    public System.Collections.ObjectModel.ObservableCollection<Pastille> Pastilles { get; }
    public System.Collections.ObjectModel.ObservableCollection<LigneHypothese> Hypotheses { get; }
    public List<string> SensTextes { get; }
    public List<string> FrequencesTextes { get; }
    public bool AvecScenario => Choisi is not null;
    public bool VoletOuvert => EnEdition;

    // La frequence de l'hypothese. Une unique n'a qu'une date et pas de fin ; les
    // recurrentes saisissent une plage, dont la date est la premiere echeance.
    public bool Ponctuelle => FrequenceIndex == 0;
    public bool Recurrente => !Ponctuelle;
    public string TxtDate => Ponctuelle ? T.Mouvements_Date : T.Ech_Debut;

    public string Titre => index >= 0 ? Libelle : T.Hyp_Nouvelle;

    // Supprimer une hypothese ne concerne que le formulaire qui en porte une.
    public bool PeutSupprimerHypothese => EnEdition && index >= 0;

    // Recharge les scenarios en gardant celui qui est choisi.
    [RelayCommand] public Task Charger() => Garder(() => Relire(Choisi?.Id));

    private async Task Relire(System.Guid? garder)
    {
        scenarios.Clear();
        scenarios.AddRange(await api.Scenarios());

        // Falls back to the first scenario when the kept id is null or no longer exists; with no
        // scenarios at all, Afficher receives null and the form closes.
        Afficher(scenarios.FirstOrDefault(s => s.Id == garder) ?? scenarios.FirstOrDefault());
    }

    // Meme scenario : on reste dans l'edition d'une hypothese (le formulaire suit la
    // ou on est).
    private void Afficher(ScenarioDto? s)
    {
        // Must be computed before Choisi is reassigned, otherwise it would always compare the new
        // scenario with itself.
        var meme = s?.Id == Choisi?.Id;

        Choisi = s;
        NomScenario = s?.Nom ?? "";

        Pastilles.Clear();
        foreach (var x in scenarios) Pastilles.Add(new Pastille(x.Id.ToString(), x.Nom, x.Id == s?.Id));

        Hypotheses.Clear();
        foreach (var (h, i) in (s?.Hypotheses ?? []).Select((h, i) => (h, i)))
            Hypotheses.Add(new LigneHypothese(i, h, Langues.Montant(h.Montant),
                h.Montant < 0, Langues.Date(h.Date), Frequences.Texte(h.FrequenceMois),
                h.Fin is { } f ? Langues.Date(f) : ""));

        // A different scenario, or an index past the end of the reloaded list (the entry vanished
        // server-side), closes the form instead of pointing it at the wrong entry.
        if (!meme || index >= Hypotheses.Count)
        {
            Fermer();
            return;
        }
        // Reselecting reloads the form from the server copy through OnSelectionChanged, so the
        // fields show what was actually saved.
        if (index >= 0) Selection = Hypotheses[index];
    }

    // Choisir une pastille affiche ce scenario.
    [RelayCommand] private void Choisir(string id) =>
        Afficher(scenarios.FirstOrDefault(s => s.Id.ToString() == id));

    // Cree un scenario vide et l'affiche.
    [RelayCommand] private Task NouveauScenario() => Garder(async () =>
    {
        // The empty Guid is sent for a new scenario; the id returned by the call is used to select
        // it after the reread.
        var s = await api.CreerScenario(new ScenarioDto(System.Guid.Empty, T.Sce_Nouveau, [], 0));
        await Relire(s.Id);
    });

    [RelayCommand(CanExecute = nameof(AvecScenario))]
    private Task Renommer() => Garder(async () =>
    {
        // A blank name is ignored without an error message.
        if (Choisi is null || string.IsNullOrWhiteSpace(NomScenario)) return;
        var nom = NomScenario.Trim();
        await Enregistrer(Choisi with { Nom = nom }, () => NomScenario = nom);
    });

    [RelayCommand(CanExecute = nameof(AvecScenario))]
    private Task SupprimerScenario() => Garder(async () =>
    {
        // La confirmation reste: perdre un scenario, c'est perdre un jeu d'hypotheses.
        if (Choisi is not { } s ||
            !await Fenetres.Confirmer(Langues.F(T.Sce_ConfirmerSupprimer, s.Nom), T.Ech_Supprimer))
            return;
        try
        {
            await api.SupprimerScenario(s.Id, s.Version);
        }
        // Modifie ailleurs : on relit et on fait savoir.
        catch (ApiConflitException e) { await Relire(s.Id); Erreur = e.Message; return; }
        // After a successful deletion no id is kept, so the first remaining scenario is shown.
        await Relire(null);
    });

    [RelayCommand(CanExecute = nameof(AvecScenario))]
    private void NouvelleHypothese()
    {
        Erreur = null;
        Selection = null;
        // -1 marks an addition, so saving appends instead of replacing.
        index = -1;
        Libelle = "";
        MontantTxt = "";
        SensIndex = 0;
        FrequenceIndex = 0;
        Fin = null;
        // The default date for a new entry is one month from today.
        Date = System.DateTime.Today.AddMonths(1);
        // Titre and PeutSupprimerHypothese depend on the plain index field, so their change has to
        // be raised by hand.
        OnPropertyChanged(nameof(Titre));
        OnPropertyChanged(nameof(PeutSupprimerHypothese));
        EnEdition = true;
    }

    // Fermer le formulaire sans rien changer.
    [RelayCommand] private void Fermer()
    {
        EnEdition = false;
        Selection = null;
        index = -1;
    }

    partial void OnSelectionChanged(LigneHypothese? value)
    {
        // Null comes from Fermer and NouvelleHypothese clearing the selection; ignoring it keeps
        // the form fields unchanged.
        if (value is null) return;
        Erreur = null;
        index = value.Index;
        var h = value.H;
        Libelle = h.Libelle;
        MontantTxt = Frequences.Ecrire(System.Math.Abs(h.Montant));
        // A zero amount maps to index 0, the expense side.
        SensIndex = h.Montant > 0 ? 1 : 0;
        FrequenceIndex = Frequences.Index(h.FrequenceMois);
        Date = h.Date.ToDateTime(TimeOnly.MinValue);
        Fin = h.Fin?.ToDateTime(TimeOnly.MinValue);
        OnPropertyChanged(nameof(Titre));
        OnPropertyChanged(nameof(PeutSupprimerHypothese));
        EnEdition = true;
    }

    partial void OnLibelleChanged(string value) => OnPropertyChanged(nameof(Titre));

    [RelayCommand] private Task EnregistrerHypothese() => Garder(async () =>
    {
        var s = Choisi;
        if (s is null) return;
        if (string.IsNullOrWhiteSpace(Libelle)) { Erreur = T.Ech_LibelleVide; return; }
        // Zero and negative amounts are rejected; the direction comes only from SensIndex.
        if (Frequences.Lire(MontantTxt) is not { } montant || montant <= 0)
            { Erreur = T.Ech_MontantInvalide; return; }
        if (Date is not { } date) { Erreur = T.Ech_DateManquante; return; }

        // Pas de frequence : un seul mouvement, a la date, sans fin.
        var frequence = Frequences.Valeurs[Math.Clamp(FrequenceIndex, 0, Frequences.Valeurs.Length - 1)];
        var debut = DateOnly.FromDateTime(date);
        // A one-off entry never keeps an end date, even if one was typed before switching
        // frequency.
        var fin = frequence is not null && Fin is { } f ? DateOnly.FromDateTime(f) : (DateOnly?)null;
        if (fin is { } ff && ff < debut) { Erreur = T.Ech_FinAvantDebut; return; }

        // The sign carries the direction: SensIndex 1 stores a positive amount, 0 a negative one;
        // e.g. an expense of 50 is stored as -50.
        var h = new HypotheseDto(Libelle.Trim(), SensIndex == 1 ? montant : -montant,
            debut, frequence, fin);
        var hypotheses = s.Hypotheses.ToList();
        var saisie = (Libelle, MontantTxt, SensIndex, FrequenceIndex, Date, Fin, index);

        // An index past the end falls back to an append rather than throwing.
        if (index >= 0 && index < hypotheses.Count) hypotheses[index] = h;
        else
        {
            // Un ajout : le formulaire passe ensuite sur l'hypothese ajoutee.
            hypotheses.Add(h);
            // After an append the index points at the new entry, so the reload in Enregistrer
            // keeps the form open on it; e.g. two entries plus one gives index 2.
            index = hypotheses.Count - 1;
        }

        // Modifie ailleurs : la saisie revient dans le formulaire rouvert, sur la meme position.
        await Enregistrer(s with { Hypotheses = hypotheses }, () =>
        {
            (Libelle, MontantTxt, SensIndex, FrequenceIndex, Date, Fin, index) = saisie;
            OnPropertyChanged(nameof(Titre));
            EnEdition = true;
        });
    });

    [RelayCommand] private Task SupprimerHypothese() => Garder(async () =>
    {
        if (Choisi is not { } s || index < 0 || index >= s.Hypotheses.Count) return;
        var hypotheses = s.Hypotheses.ToList();
        hypotheses.RemoveAt(index);
        // Reset before saving so the reload in Enregistrer finds no index to reselect and does not
        // load a neighbouring entry into the form.
        index = -1;
        await Enregistrer(s with { Hypotheses = hypotheses }, null);
        Fermer();   // le formulaire servait l'hypothese supprimee
    });

    // Relire apres enregistrer : la version du serveur fait foi.
    private async Task Enregistrer(ScenarioDto s, System.Action? garder)
    {
        try
        {
            var maj = await api.ModifierScenario(s);
            await Relire(maj.Id);
        }
        catch (ApiConflitException e)
        {
            await Relire(s.Id);
            // Modifie ailleurs : apres relecture, on remet la saisie et on fait savoir.
            garder?.Invoke();
            Erreur = e.Message;
        }
    }
}
