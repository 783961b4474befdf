using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// <summary>ViewModel de la fenêtre de connexion et d'inscription.</summary>
public sealed partial class ConnexionViewModel : ViewModelBase
{
    // Le serveur. En démo, <see cref="api"/> le remplace : tout le reste du ViewModel
    // demande cette propriété et ne sait pas qu'un autre serveur est derrière.
    private DravoVik.Services.IApi api;

    // Le vrai serveur, retrouvé à la sortie de la démo.
    private readonly DravoVik.Services.IApi serveur;

    private AccueilViewModel? accueil;
    private ComptesViewModel? comptes;
    private MouvementsViewModel? mouvements;
    private DocumentsViewModel? documents;
    private ImportViewModel? import;
    private InviterViewModel? inviter;
    private PrevisionnelViewModel? previsionnel;
    private RechercheViewModel? recherche;
    private readonly List<DocumentFicheViewModel> fiches = new();
    private SupprimerViewModel? supprimer;

    [ObservableProperty] private string email = "";
    [ObservableProperty] private string motDePasse = "";
    [ObservableProperty] private string nomFoyer = "";
    [ObservableProperty] private string? info;

    [ObservableProperty]
    private bool enCours;

    [ObservableProperty]
    private bool inscription;

    [ObservableProperty]
    private bool connecte;

    /// <summary>L'offre de démonstration en cours. Vrai tant que la session est en démo ;
    /// la bannière et le menu "quitter" le montrent.</summary>
    [ObservableProperty] private bool enDemo;

    [ObservableProperty]
    private int langueIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EstMois), nameof(EstMouvements), nameof(EstDocuments),
                              nameof(EstComptes), nameof(EstImport), nameof(EstRecherche),
                              nameof(EstPrevisionnel))]
    private PageApp page;

    // Filtre appliqué par AllerDocuments : maintenu séparé car la page peut ne pas
    // être construite à ce moment.
    [ObservableProperty] private string? filtreDocuments;

    // Retour sur une action qui n'a pas abouti (type 403/404) ou confirmation.
    [ObservableProperty] private string? annonce;
    [ObservableProperty] private bool annonceErreur;

    // Formulaire de nouveau mot de passe, ouvert à la demande de lien. Tant qu'il
    // est ouvert, la connexion ne montre pas sa carte.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MontrerConnexion))]
    private MotDePasseViewModel? nouveauMotDePasse;

    /// <summary>Le contenu de la fenêtre une fois connecté : l'application. Nul tant que
    /// personne n'est connecté.</summary>
    [ObservableProperty] private ConnexionViewModel? contenu;

    /// <summary>La bascule du menu latéral : un geste manuel, retenu entre deux sessions.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MenuOuvert), nameof(LargeurMenu), nameof(TxtBasculeMenu))]
    private bool menuReplie;

    public ConnexionViewModel(DravoVik.Services.IApi api)
    {
        // IndexOf returns -1 for a language missing from Langues.Codes. Math.Max then falls back
        // to index 0.
        langueIndex = Math.Max(0, Array.IndexOf(Langues.Codes, Langues.Courante));
        menuReplie = PreferencesMenu.Lire().Replie;
        this.api = api;
        serveur = api;
    }

    /// <summary>La carte de connexion s'affiche hors session, quand aucun formulaire
    /// de nouveau mot de passe n'est ouvert.</summary>
    public bool MontrerConnexion => !Connecte && NouveauMotDePasse is null;

    // L'état du menu replié est retenu dans les préférences pour les sessions suivantes.
    partial void OnMenuReplieChanged(bool value) =>
        PreferencesMenu.Modifier(v => v with { Replie = value });

    [RelayCommand]
    private void BasculerMenu() => MenuReplie = !MenuReplie;

    /// <summary>Le menu s'affiche déplié.</summary>
    public bool MenuOuvert => !MenuReplie;
    /// <summary>
    /// Width in pixels: 64 folded, which keeps the icons only, and 220 unfolded.
    /// </summary>
    public double LargeurMenu => MenuReplie ? 64 : 220;

    public bool EstMois => Page == PageApp.Mois;
    public bool EstMouvements => Page == PageApp.Mouvements;
    public bool EstDocuments => Page == PageApp.Documents;
    public bool EstComptes => Page == PageApp.Comptes;
    public bool EstImport => Page == PageApp.Import;
    public bool EstRecherche => Page == PageApp.Recherche;
    public bool EstPrevisionnel => Page == PageApp.Previsionnel;

    /// <summary>Code de la langue choisie, en majuscules.</summary>
    public string CodeLangue => Langues.Codes[Math.Max(0, LangueIndex)].ToUpperInvariant();

    /// <summary>Page affichée une fois connecté.</summary>
    public AccueilViewModel Accueil =>
        accueil ??= new AccueilViewModel(api,
            etat =>
            {
                // Stored before the page change, because OnPageChanged copies FiltreDocuments into
                // Documents.Filtre.
                FiltreDocuments = etat;
                Page = PageApp.Documents;
            },
            sens =>
            {
                // Importer creates the import page if needed, so Sens is set before Reprendre runs
                // on the page change.
                Importer.Sens = sens;
                Page = PageApp.Import;
            },
            () => Page = PageApp.Previsionnel);

    public PrevisionnelViewModel Previsionnel => previsionnel ??= new PrevisionnelViewModel(api);

    public RechercheViewModel Recherche =>
        recherche ??= new RechercheViewModel(api, OuvrirResultat);

    public ComptesViewModel Comptes => comptes ??= new ComptesViewModel(api);
    public MouvementsViewModel Mouvements =>
        mouvements ??= new MouvementsViewModel(api, OuvrirFiche, EnFaireEcheance);

    public DocumentsViewModel Documents =>
        documents ??= new DocumentsViewModel(api, OuvrirFiche, null, null);

    /// <summary>Les fiches actuellement ouvertes, dans l'ordre d'ouverture. Leur ensemble
    /// dicte le nombre d'onglets.</summary>
    public IReadOnlyList<DocumentFicheViewModel> Fiches => fiches;

    /// <summary>Une fiche vient d'être ouverte ou montrée à nouveau. L'écran principal
    /// y amène l'onglet.</summary>
    public event Action<DocumentFicheViewModel>? FicheOuverte;

    /// <summary>Une fiche vient d'être fermée.</summary>
    public event Action<DocumentFicheViewModel>? FicheFermee;

    /// <summary>Page d'import. Une seule instance : le fichier choisi et le mapping restent
    /// d'une visite l'autre.</summary>
    public ImportViewModel Importer => import ??= Creer(new ImportViewModel(api));

    private ImportViewModel Creer(ImportViewModel i)
    {
        // The import reports a lost session straight to this ViewModel, which returns to the form.
        i.SessionPerdue += SessionPerdue;
        return i;
    }

    public InviterViewModel Inviter => inviter ??= new InviterViewModel(api);

    /// <summary>Suppression du compte.</summary>
    public SupprimerViewModel Supprimer => supprimer ??= new SupprimerViewModel(api, message =>
    {
        // Raised before Connecte turns false, so subscribers still see the session that is being
        // deleted.
        CompteSupprime?.Invoke();
        Connecte = false;
        Annonce = message;
        AnnonceErreur = false;
    });

    // Le serveur courant, vu de l'extérieur. Relu plutôt que gardé : la démo le remplace.
    public IApi Api => api;

    public event Action? CompteSupprime;

    [RelayCommand(CanExecute = nameof(PeutEntrerDemo))]
    private void EntrerDemo()
    {
        // Repeats the CanExecute condition, because the method can also be reached without going
        // through the command.
        if (!PeutEntrerDemo()) return;

        // Messages left from the login form must not stay visible once the demo has started.
        Erreur = Info = null;
        Annonce = null;
        MotDePasse = "";
        // La langue courante : les libellés des données sont produits côté serveur,
        // et la démo est produite en local.
        api = new Services.Demo(Langues.Courante);
        EnDemo = true;
        Connecte = true;
    }

    /// <summary>La démo n'attend pas une autre réponse et ne remplace pas la session en cours.
    /// Condition de l'entrée en démo, exprimée comme condition de sa commande.</summary>
    private bool PeutEntrerDemo() => !Connecte && !EnCours;

    [RelayCommand]
    private void QuitterDemo() => Connecte = false;

    private bool enFermeture;

    // Vide toutes les listes et toutes les pages, actives ou pas : une session suivante
    // part sans rien de la précédente.
    private void Oublier()
    {
        import?.Arreter();
        documents?.Liberer();
        accueil = null;
        previsionnel = null;
        recherche = null;
        comptes = null;
        mouvements = null;
        documents = null;
        import = null;
        inviter = null;
        supprimer = null;
        // Iterates over a copy, because each fiche is removed from the list inside the loop. Each
        // removal raises FicheFermee so the main screen drops its tab.
        foreach (var f in fiches.ToList())
        {
            fiches.Remove(f);
            FicheFermee?.Invoke(f);
        }
    }

    private void EnFaireEcheance(MouvementDto m)
    {
        Page = PageApp.Previsionnel;
        // The page changes first. The new due item is then prepared from the transaction and
        // followed for a lost session.
        Suivre(Previsionnel.NouvelleEcheanceDepuis(m));
    }

    /// <summary>Ouvre la fiche du document, ou l'amène devant si elle l'est déjà : chaque
    /// fiche s'ouvre dans l'écran principal, pas dans une fenêtre de son côté.</summary>
    public void OuvrirFiche(Guid id)
    {
        var existante = fiches.FirstOrDefault(x => x.Id == id);
        // A document already open keeps its single fiche. The event only brings its tab to the
        // front.
        if (existante is not null)
        {
            FicheOuverte?.Invoke(existante);
            return;
        }

        // Declared before it is built so the close callback can capture the variable. The lambda
        // reads it only when the fiche closes, after the assignment below.
        DocumentFicheViewModel fiche = null!;
        // The callback passes this same instance to FermerFiche. Remove then matches it by
        // reference.
        fiche = new DocumentFicheViewModel(api, id, () => FermerFiche(fiche));
        fiches.Add(fiche);
        FicheOuverte?.Invoke(fiche);
        Suivre(fiche.Charger());
    }

    private void FermerFiche(DocumentFicheViewModel f)
    {
        // A fiche already closed is not in the list. Returning here keeps FicheFermee from firing
        // twice and skips a needless reload.
        if (!fiches.Remove(f)) return;
        FicheFermee?.Invoke(f);

        // Documents n'était pas dessous : l'édition peut avoir changé son état et les
        // montants de ses lignes.
        if (Connecte && !enFermeture) Suivre(Task.WhenAll(Documents.Charger(), Mouvements.Charger()));
    }

    // Attend une tâche lancée sans être attendue : une session perdue ramène au formulaire.
    private async Task Suivre(Task t)
    {
        try
        {
            await t;
        }
        catch (ApiSessionException e) { SessionPerdue(e.Message); }
    }

    /// <summary>Les listes propres à la session se rechargent toutes, comptes avant
    /// mouvements. Une session perdue ramène au formulaire.</summary>
    private async Task Demarrer()
    {
        try
        {
            await Accueil.Charger();
            // Accounts are loaded before transactions. Each await finishes before the next list
            // starts.
            await Comptes.Charger();
            await Documents.Charger();
            await Mouvements.Charger();
            // The forecast reloads only if it is the page on screen. Otherwise OnPageChanged loads
            // it when the user goes there.
            if (Page == PageApp.Previsionnel) await Previsionnel.Charger();
        }
        catch (ApiSessionException e) { SessionPerdue(e.Message); }
    }

    /// <summary>Ouvre une nouvelle session : si une autre était ouverte, tout ce qu'elle
    /// avait chargé est oublié et l'application repart du mois courant.</summary>
    private void Rouvrir(SessionDto s)
    {
        if (Connecte)
        {
            // Setting Connecte to true again would not raise OnConnecteChanged. The new session
            // therefore repeats that handler's work here: forget, rebind, reset the page and
            // reload.
            Oublier();
            // Contenu is set to null and then back to this. Assigning the same instance would
            // raise no change, and the view would keep the previous session's bindings.
            Contenu = null;
            Contenu = this;
            Page = PageApp.Mois;
            // Not awaited. Demarrer catches a lost session itself and sends the user back to the
            // form.
            _ = Demarrer();
        }
        else Connecte = true;
        Ouverte?.Invoke(s);
    }

    public void Fermer()
    {
        // Set before Oublier, so fiches closed during shutdown do not trigger list reloads.
        enFermeture = true;
        Oublier();
    }

    [RelayCommand]
    private void AllerMois() => Page = PageApp.Mois;

    [RelayCommand]
    private void AllerMouvements() => Page = PageApp.Mouvements;

    [RelayCommand]
    private void AllerDocuments()
    {
        // A visit from the menu always shows every document, whatever filter the home page set.
        FiltreDocuments = null;
        if (Page == PageApp.Documents)
        {
            // La page n'est pas rechargée par un changement de page : un filtre oublié
            // n'arriverait nulle part.
            Documents.Filtre = null;
            Suivre(Documents.Charger());
        }
        Page = PageApp.Documents;
    }

    [RelayCommand]
    private void AllerComptes() => Page = PageApp.Comptes;

    [RelayCommand]
    private void AllerRecherche() => Page = PageApp.Recherche;

    [RelayCommand]
    private void AllerPrevisionnel() => Page = PageApp.Previsionnel;

    private void OuvrirResultat(object trouve)
    {
        switch (trouve)
        {
            case DocumentDto d:
                OuvrirFiche(d.Id);
                break;
            case MouvementDto m:
                Page = PageApp.Mouvements;
                Suivre(Mouvements.Aller(m));
                break;
            case CompteDto c:
                Page = PageApp.Comptes;
                Suivre(Comptes.Choisir(c.Id));
                break;
        }
    }

    [RelayCommand]
    private void ChoisirLangue(string index) => LangueIndex = int.Parse(index);

    [RelayCommand]
    private Task OuvrirSupprimer() => Suivre(Supprimer.Ouvrir());

    [RelayCommand]
    private void OuvrirInviter()
    {
        Inviter.Erreur = Inviter.Info = null;
        Inviter.Ouvert = true;
    }

    public static bool EstDev { get; internal set; }

    public event Action<SessionDto>? Ouverte;

    public string TxtTitre => Inscription ? T.Inscription_Titre : T.Connexion_Titre;
    public string TxtEmail => T.Connexion_Email;
    public string TxtMotDePasse => T.Connexion_MotDePasse;
    public string TxtNomFoyer => T.Inscription_NomFoyer;
    public string TxtLangue => T.Inscription_Langue;
    public string TxtAction => Inscription ? T.Inscription_Valider : T.Connexion_SeConnecter;
    public string TxtBascule => Inscription ? T.Connexion_DejaCompte : T.Connexion_CreerCompte;
    public string TxtOublie => T.Connexion_Oublie;
    public string TxtSeConnecter => T.Connexion_SeConnecter;
    public string TxtCreerCompte => T.Connexion_CreerCompte;
    public string TxtDev => T.Dev_Bandeau;
    public string TxtBienvenue => T.Principal_Bienvenue;
    public string TxtDeconnecter => T.Principal_Deconnecter;
    public string TxtDemo => T.Demo_Essayer;
    public string TxtInfobulleRecherche => T.Menu_Rechercher + "  " + RaccourciRecherche;
    public string TxtBasculeMenu => (MenuReplie ? T.Menu_AfficherMenu : T.Menu_ReduireMenu)
                                  + "  " + RaccourciMenu;

    /// <summary>Raccourci de la recherche pour la plateforme, dans la notation que l'OS
    /// affiche dans ses menus : ⌘ sur Mac, Ctrl ailleurs.</summary>
    public static string RaccourciRecherche => System.OperatingSystem.IsMacOS() ? "⌘K" : "Ctrl K";

    public static string RaccourciMenu => System.OperatingSystem.IsMacOS() ? "⌘⌥S" : "Ctrl Maj S";

    private async Task Executer(Func<Task> action)
    {
        Erreur = Info = null;
        EnCours = true;
        try
        {
            await action();
        }
        catch (ApiException e)
        {
            // Only ApiException becomes a message on the form. Any other exception leaves
            // Executer.
            Erreur = e.Message;
        }
        finally
        {
            // Runs on every outcome, including exceptions other than ApiException. Those still
            // propagate, but the form is never left stuck in progress.
            EnCours = false;
        }
    }

    [RelayCommand]
    private Task Valider() => Executer(async () =>
    {
        // Only at sign-up. Nine characters are refused here, ten are accepted. Login sends
        // whatever was typed.
        if (Inscription && MotDePasse.Length < MotDePasseViewModel.Minimum)
        {
            // Au même minimum qu'un lien de récupération ; le serveur tranchait là où
            // l'autre formulaire préviendrait.
            Erreur = T.Lien_MotDePasseCourt;
            return;
        }

        SessionDto session = Inscription
            ? await api.Inscrire(new Inscription(Email.Trim(), MotDePasse, NomFoyer.Trim(), Langues.Codes[LangueIndex]))
            : await api.Connecter(new Connexion(Email.Trim(), MotDePasse));

        // Reached only on success. After an ApiException the password stays in the field for
        // another try.
        MotDePasse = "";
        Annonce = null;
        Connecte = true;
        Ouverte?.Invoke(session);
    });

    [RelayCommand]
    private void Basculer() => Inscription = !Inscription;

    [RelayCommand]
    private Task Oublie() => Executer(async () =>
    {
        if (string.IsNullOrWhiteSpace(Email))
        {
            Erreur = T.Connexion_OublieEmail;
            return;
        }
        await api.MotDePasseOublie(Email.Trim());
        Info = T.Connexion_OublieEnvoye;
    });

    /// <summary>Ouvre un lien distribué par mail : <c>caselia://verification?jeton=…</c>
    /// valide le mail, <c>caselia://reinitialisation?jeton=…</c> ouvre un formulaire de
    /// nouveau mot de passe, <c>caselia://invitation?jeton=…</c> celui d'un invité.</summary>
    public async Task OuvrirLien(string url)
    {
        Annonce = null;
        AnnonceErreur = false;

        // Links act on the real server, which is swapped out during the demo.
        if (EnDemo)
        {
            Annonce = T.Demo_Indisponible;
            AnnonceErreur = true;
            return;
        }

        // Un lien qui n'est pas de l'application est ignoré.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var lien) || lien.Scheme != "caselia") return;
        // The query is URL-decoded here. A missing key and an empty value both end up in the check
        // below.
        var jeton = System.Web.HttpUtility.ParseQueryString(lien.Query)["jeton"];
        if (string.IsNullOrEmpty(jeton))
        {
            Annonce = T.Lien_Invalide;
            AnnonceErreur = true;
            return;
        }

        switch (lien.Host.ToLowerInvariant())
        {
            case "verification":
                try
                {
                    await api.Verifier(jeton);
                    Annonce = T.Lien_Verifie;
                }
                catch (ApiException e) when (e is not ApiSessionException)
                {
                    Annonce = e.Message;
                    AnnonceErreur = true;
                }
                break;

            case "reinitialisation":
                NouveauMotDePasse = new MotDePasseViewModel(T.Lien_ReinitTitre, async mdp =>
                {
                    await api.Reinitialiser(new JetonMotDePasse(jeton, mdp));
                    NouveauMotDePasse = null;
                    // A password reset during a session ends that session on the server and then
                    // on the client.
                    if (Connecte) await Deconnecter();
                    Annonce = T.Lien_Reinitialise;
                }, null);
                break;

            case "invitation":
                InvitationDto invit;
                try { invit = await api.LireInvitation(jeton); }
                catch (ApiException e) when (e is not ApiSessionException)
                {
                    Annonce = e.Message;
                    AnnonceErreur = true;
                    break;
                }
                NouveauMotDePasse = new MotDePasseViewModel(T.Lien_InviteTitre, async mdp =>
                {
                    // L'acceptation ouvre la session de l'invité : c'est le parcours
                    // d'une connexion, à cela près que son mot de passe naît ici.
                    var session = await api.AccepterInvitation(new JetonMotDePasse(jeton, mdp));
                    NouveauMotDePasse = null;
                    // The invitee's session replaces any session already open, and whatever that
                    // session had loaded is forgotten.
                    Rouvrir(session);
                }, Langues.F(T.Lien_InviteDetail, invit.Foyer, invit.Invitant));
                break;

            default:
                Annonce = T.Lien_Invalide;
                AnnonceErreur = true;
                break;
        }
    }

    [RelayCommand]
    private async Task Deconnecter()
    {
        try
        {
            await api.Deconnecter();
        }
        catch (ApiException) { /* on se déconnecte de toute façon côté client */ }
        // Always reached. A failed server call still closes the session locally.
        Connecte = false;
    }

    /// <summary>Le serveur a oublié la session : on revient au formulaire, qui dit
    /// pourquoi. Appelé aussi par le ViewModel de l'import.</summary>
    public void SessionPerdue(string message)
    {
        // La démo n'a pas de session à reprendre.
        if (EnDemo) return;

        Connecte = false;
        Erreur = message;
    }

    /// <summary>
    /// PeutEntrerDemo depends on EnCours, so the button has to re-evaluate whenever a request
    /// starts or ends.
    /// </summary>
    partial void OnEnCoursChanged(bool value) => EntrerDemoCommand.NotifyCanExecuteChanged();

    partial void OnInscriptionChanged(bool value)
    {
        Erreur = Info = null;
        // Toutes les propriétés visibles sont susceptibles d'avoir changé.
        OnPropertyChanged(string.Empty);
    }

    partial void OnConnecteChanged(bool value)
    {
        OnPropertyChanged(nameof(MontrerConnexion));
        // Null means no session is shown. this means the shell displays the app.
        Contenu = value ? this : null;
        if (!value)
        {
            // The real server comes back before Oublier, so pages built later never reach the demo
            // instance.
            if (EnDemo) { api = serveur; EnDemo = false; }

            // L'état du compte ne peut pas rester affiché après la session : sans ça les
            // onglets Documents et Import gardaient une connexion périmée.
            Oublier();

            // Connecte changed, which is the other input of PeutEntrerDemo.
            EntrerDemoCommand.NotifyCanExecuteChanged();
            return;
        }

        EntrerDemoCommand.NotifyCanExecuteChanged();
        // L'onglet réaffiche le mois courant : la session précédente pouvait n'être
        // sur aucune autre page.
        Page = PageApp.Mois;
        _ = Demarrer();
    }

    partial void OnLangueIndexChanged(int value)
    {
        OnPropertyChanged(nameof(CodeLangue));

        // Une session ouverte suit la langue choisie ici : sans ça les messages et les
        // enregistrements qu'elle porte restaient dans la langue de sa naissance.
        PreferencesLangue.Choisir(Langues.Codes[value]);

        // An empty name tells bindings that every property may have changed, so all the Txt labels
        // are read again.
        OnPropertyChanged(string.Empty);
        if (!Connecte) return;

        if (EnDemo)
        {
            // Les libellés de la démo sont produits à l'amorçage : seul un nouvel
            // amorçage les exprime dans la langue demandée.
            Oublier();
            // Oublier runs first, so no page keeps the old demo instance.
            api = new Services.Demo(Langues.Codes[value]);
        }
        // Cleared even outside the demo, so the forecast is created again on its next use.
        previsionnel = null;
        // Same null-then-this rebinding as in Rouvrir, so every page is rebuilt in the new
        // language.
        Contenu = null;
        Contenu = this;
        _ = Demarrer();
    }

    partial void OnPageChanged(PageApp oldValue, PageApp newValue)
    {
        // Leaving Import stops its work. The instance is kept, so the chosen file and mapping
        // survive until the next visit.
        if (oldValue == PageApp.Import) import?.Arreter();
        // Importer is built only while connected, so no page is created after Oublier.
        if (newValue == PageApp.Import && Connecte) Importer.Reprendre();

        // Without a session, the only page work allowed is stopping the import.
        if (!Connecte) return;
        if (newValue == PageApp.Documents)
        {
            Documents.Filtre = FiltreDocuments;
            Suivre(Documents.Charger());
        }
        if (newValue == PageApp.Mouvements) Suivre(Mouvements.Charger());
        if (newValue == PageApp.Recherche) Suivre(Recherche.Montrer());
        if (newValue == PageApp.Previsionnel) Suivre(Previsionnel.Charger());
    }
}
