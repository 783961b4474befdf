using System.Text.Json;
using System.Web;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.Tests.Lecture;
using DravoVik.ViewModels;
using DravoVik.Views;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace DravoVik.Tests.Appli;

/// <summary>Les travaux du compte et des données comme le programme les joint : <see cref="ApiHttp"/> (et le
/// ViewModel du travail) contre le serveur de remplacement lancé ici sur la boucle locale, la session gardée
/// par l'outil <c>security</c> installé (stubs/security), dans le profil temporaire (<see cref="SiteDeTest"/>).</summary>
public sealed class ServeurTests : IDisposable
{
    const string Anne = "anne@exemple.test", Bruno = "bruno@exemple.test", Passe = "motdepasse-1";

    readonly string courriels = Path.GetTempFileName();

    /// <summary>Le serveur, un aujourd'hui fixe ; le programme le trouve par DRAVOVIK_SERVEUR.</summary>
    async Task<WebApplication> Demarrer()
    {
        var serveur = Serveur.Creer(["--urls", "http://127.0.0.1:0", "--aujourdhui", "2024-03-20", "--courriels", courriels]);
        await serveur.StartAsync();
        Environment.SetEnvironmentVariable("DRAVOVIK_SERVEUR", serveur.Urls.First());
        return serveur;
    }

    public void Dispose() => File.Delete(courriels);

    /// <summary>Le lien du dernier courriel de ce genre, tel qu'il serait passé au programme.</summary>
    string Lien(string genre) => File.ReadLines(courriels).Select(l => JsonDocument.Parse(l).RootElement)
        .Last(c => c.GetProperty("kind").GetString() == genre).GetProperty("link").GetString()!;

    string Jeton(string genre) => HttpUtility.ParseQueryString(new Uri(Lien(genre)).Query)["jeton"]!;

    static (string, string)? Trousseau() => ApiHttp.Secrets.Lire("Caselia");

    async Task<ApiHttp> Inscrit(string email = Anne)
    {
        var api = new ApiHttp();
        await api.Inscrire(new Inscription(email, Passe, "Foyer Martin", "fr"));
        return api;
    }

    /// <summary>Anne, adresse vérifiée, et Bruno, qu'elle a invité dans son foyer.</summary>
    async Task<(ApiHttp, ApiHttp)> Foyer()
    {
        var anne = await Inscrit();
        await anne.Verifier(Jeton("verification"));
        await anne.Inviter(Bruno);
        var bruno = new ApiHttp();
        await bruno.AccepterInvitation(new JetonMotDePasse(Jeton("invitation"), Passe));
        return (anne, bruno);
    }

    static async Task Attendre(Func<Task<bool>> fait)
    {
        for (int i = 0; i < 300 && !await fait(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(100);
        }
        Assert.True(await fait());
    }

    // 1. Inscription : un mot de passe court puis une adresse déjà prise sont refusés.
    [AvaloniaFact]
    public async Task SInscrireOuvreLeMoisEtGardeLaSession()
    {
        await using var serveur = await Demarrer();
        ApiHttp.Secrets.Effacer("Caselia");
        var vm = new ConnexionViewModel(new ApiHttp()) { Inscription = true, Email = Anne, NomFoyer = "Foyer Martin", MotDePasse = "court123" };
        await vm.ValiderCommand.ExecuteAsync(null);
        Assert.Equal(T.Lien_MotDePasseCourt, vm.Erreur);
        Assert.False(vm.Connecte);

        vm.MotDePasse = Passe;
        await vm.ValiderCommand.ExecuteAsync(null);
        Assert.True(vm.Connecte);
        Assert.Equal(PageApp.Mois, vm.Page);
        Assert.NotNull(Trousseau());

        var autre = new ConnexionViewModel(new ApiHttp()) { Inscription = true, Email = Anne, NomFoyer = "Autre", MotDePasse = Passe };
        await autre.ValiderCommand.ExecuteAsync(null);
        Assert.Equal(T.Err_email_deja_utilise, autre.Erreur);
        Assert.False(autre.Connecte);
    }

    // 2. Déconnexion, puis connexion (mot de passe faux refusé).
    [AvaloniaFact]
    public async Task LaSessionSeFermeEtSeRouvre()
    {
        await using var serveur = await Demarrer();
        var api = await Inscrit();
        var vm = new ConnexionViewModel(api);
        await vm.DeconnecterCommand.ExecuteAsync(null);
        Assert.Null(Trousseau());

        (vm.Email, vm.MotDePasse) = (Anne, "mauvais-mot-de-passe");
        await vm.ValiderCommand.ExecuteAsync(null);
        Assert.Equal(T.Err_identifiants_invalides, vm.Erreur);
        vm.MotDePasse = Passe;
        await vm.ValiderCommand.ExecuteAsync(null);
        Assert.True(vm.Connecte);
    }

    // 3. Mot de passe oublié : le lien du courriel ouvre le formulaire, le nouveau mot de passe connecte.
    [AvaloniaFact]
    public async Task UnLienDeReinitialisationChangeLeMotDePasse()
    {
        await using var serveur = await Demarrer();
        await (await Inscrit()).Deconnecter();
        var vm = new ConnexionViewModel(new ApiHttp()) { Email = Anne };
        await vm.OublieCommand.ExecuteAsync(null);
        Assert.Equal(T.Connexion_OublieEnvoye, vm.Info);

        await vm.OuvrirLien(Lien("reinitialisation"));
        vm.NouveauMotDePasse!.MotDePasse = "nouveau-passe-2";
        await vm.NouveauMotDePasse.ValiderCommand.ExecuteAsync(null);
        Assert.Null(vm.NouveauMotDePasse);
        Assert.Equal(T.Lien_Reinitialise, vm.Annonce);

        vm.MotDePasse = "nouveau-passe-2";
        await vm.ValiderCommand.ExecuteAsync(null);
        Assert.True(vm.Connecte);
    }

    // 4. Le lancement (App) reprend la session du trousseau sur la page du mois, et le lien de vérification
    // passé en argument confirme l'adresse ; repassé, il est refusé.
    [AvaloniaFact]
    public async Task LeLancementReprendLaSessionEtOuvreLeLienPasse()
    {
        await using var serveur = await Demarrer();
        await Inscrit();
        FenetrePrincipale? fenetre = null;
        using var ouverture = Window.WindowOpenedEvent.AddClassHandler<FenetrePrincipale>((f, _) => fenetre = f);
        using var bureau = new ClassicDesktopStyleApplicationLifetime { Args = [Lien("verification")] };
        // La recherche de mise à jour du lancement a ses propres tests (MiseAJourTests) ; la fenêtre reste
        // ouverte, car la fermer arrête l'application (Shutdown) et avec elle le répartiteur des tests.
        MiseAJour.Essai = _ => Task.CompletedTask;
        try { new App { ApplicationLifetime = bureau }.OnFrameworkInitializationCompleted(); }
        finally { MiseAJour.Essai = null; }
        var vm = (ConnexionViewModel)fenetre!.DataContext!;
        await Attendre(() => Task.FromResult(vm.Connecte && vm.Annonce is not null));
        fenetre.UpdateLayout();
        Assert.True(fenetre.GetVisualDescendants().OfType<AccueilVue>().Single().IsEffectivelyVisible);
        Assert.Equal((T.Lien_Verifie, false), (vm.Annonce, vm.AnnonceErreur));

        await vm.OuvrirLien(Lien("verification"));
        Assert.Equal((T.Err_lien_invalide, true), (vm.Annonce, vm.AnnonceErreur));

        // Une autre erreur de l'API qui remonte jusqu'à l'application est dite, la session reste.
        Dispatcher.UIThread.Post(() => throw new ApiConflitException(T.Err_version_perimee));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((true, T.Err_version_perimee, true), (vm.Connecte, vm.Annonce, vm.AnnonceErreur));
    }

    // 5. Une adresse vérifiée invite ; l'invité choisit son mot de passe et rejoint le foyer.
    [AvaloniaFact]
    public async Task LInviteRejointLeFoyer()
    {
        await using var serveur = await Demarrer();
        var anne = await Inscrit();
        var vm = new ConnexionViewModel(anne);
        vm.OuvrirInviterCommand.Execute(null);
        vm.Inviter.Email = Bruno;
        await vm.Inviter.EnvoyerCommand.ExecuteAsync(null);
        Assert.Equal(T.Err_email_non_verifie, vm.Inviter.Erreur);

        await anne.Verifier(Jeton("verification"));
        await vm.Inviter.EnvoyerCommand.ExecuteAsync(null);
        Assert.Equal(T.Inviter_Envoye, vm.Inviter.Info);

        var invite = new ConnexionViewModel(new ApiHttp());
        await invite.OuvrirLien(Lien("invitation"));
        Assert.Contains("Foyer Martin", invite.NouveauMotDePasse!.Detail);
        invite.NouveauMotDePasse.MotDePasse = Passe;
        await invite.NouveauMotDePasse.ValiderCommand.ExecuteAsync(null);
        Assert.True(invite.Connecte);
    }

    // 6. Supprimer mon compte : le mot de passe faux est refusé ; la feuille dit que le foyer reste aux
    // autres membres, et la session se ferme.
    [AvaloniaFact]
    public async Task SupprimerSonCompteLaisseLeFoyerAuxAutres()
    {
        await using var serveur = await Demarrer();
        var (_, bruno) = await Foyer();
        var vm = new ConnexionViewModel(bruno) { Connecte = true };
        await vm.OuvrirSupprimerCommand.ExecuteAsync(null);
        Assert.True(vm.Supprimer.Ouvert);
        Assert.Equal(T.Supprimer_Autre, vm.Supprimer.Texte);

        vm.Supprimer.MotDePasse = "mauvais-mot-de-passe";
        await vm.Supprimer.SupprimerCommand.ExecuteAsync(null);
        Assert.Equal(T.Err_mot_de_passe_incorrect, vm.Supprimer.Erreur);
        Assert.True(vm.Connecte);

        vm.Supprimer.MotDePasse = Passe;
        await vm.Supprimer.SupprimerCommand.ExecuteAsync(null);
        Assert.Equal((false, T.Supprimer_Fait), (vm.Connecte, vm.Annonce));
        Assert.Null(Trousseau());
    }

    // 7. Un relevé et une facture déposés sont lus ; la facture est liée à son mouvement ; le prévisionnel
    // (avec un solde saisi) en tient compte.
    [AvaloniaFact]
    public async Task LesDocumentsDeposesSontLusRapprochesEtComptes()
    {
        await using var serveur = await Demarrer();
        IApi api = await Inscrit();
        var dossier = Directory.CreateTempSubdirectory("caselia-depot").FullName;
        string releve = Path.Combine(dossier, "extracto.pdf"), facture = Path.Combine(dossier, "factura.pdf");
        File.WriteAllBytes(releve, Pdf.Ecrire(
            "Extracto - Fecha Importe Saldo",
            "ES12 3456 7890 1234 5678 9012 01.03.2024 - 31.03.2024 1.979,00",
            "SALDO ANTERIOR 1.000,00",
            "05.03.2024 TRANSFERENCIA NOMINA 1.100,00 2.100,00",
            "05.03.2024 Oficina 1 Ref.: ABC123",
            "16.03.2024 RECIBO 121,00 1.979,00",
            "Más datos: FERRETERIA LOPEZ"));
        File.WriteAllBytes(facture, Pdf.Ecrire(Pdf.Facture));

        var import = new ImportViewModel(api);
        await import.Deposer([releve, facture]);
        await Attendre(async () => { await import.Rafraichir(); return !import.Envois.Any(e => e.EstEnCours); });
        Assert.All(import.Envois, e => Assert.Equal("lu", e.Etat));
        Directory.Delete(dossier, true);

        var lue = (await api.Documents()).Single(d => d.Type == TypeDocument.Facture);
        Assert.Equal((121m, "Ferretería López S.L."), (lue.Total, lue.Tiers));
        var mouvements = await api.Mouvements(2024, 3);
        Assert.Equal([1100m, -121m], mouvements.Select(m => m.Montant));
        Assert.Equal(lue.Id, mouvements.Single(m => m.Id == lue.MouvementId).DocumentId);

        var joint = await api.CreerCompte(new NouveauCompte("Compte joint", null!));
        await api.SaisirSolde(joint.Id, new SoldeSaisi(5000m, new DateOnly(2024, 3, 20), joint.Version));
        Assert.Equal(1979m + 5000m, (await api.Previsionnel([])).SoldeDepart);

        // De retour sur l'import, une session perdue arrête le suivi des lectures.
        import.Envois[0].Etat = "a_lire";
        await api.Deconnecter();
        await import.Reprendre();
        Assert.False(import.Actif);
    }

    // 8. Deux fenêtres sur le même compte et la même échéance : le second enregistrement reçoit le
    // conflit, la liste est relue et la saisie reste.
    [AvaloniaFact]
    public async Task LeSecondEnregistrementRecoitLeConflitEtRelit()
    {
        await using var serveur = await Demarrer();
        var une = await Inscrit();
        var autre = new ApiHttp();
        await autre.Connecter(new Connexion(Anne, Passe));
        await une.CreerCompte(new NouveauCompte("Compte joint", null!));
        await une.CreerEcheance(new EcheanceDto(Guid.Empty, "Loyer", -850m, 1, 5, new DateOnly(2024, 4, 5), null, null, null, 0));

        var (c1, c2) = (new ComptesViewModel(une), new ComptesViewModel(autre));
        await c1.Charger();
        await c2.Charger();
        (c1.Selection, c2.Selection) = (c1.Comptes[0], c2.Comptes[0]);
        c1.NomEdition = "Compte commun";
        await c1.RenommerCommand.ExecuteAsync(null);
        c2.NomEdition = "Compte d'Anne";
        await c2.RenommerCommand.ExecuteAsync(null);
        Assert.Equal((T.Err_version_perimee, "Compte commun", "Compte d'Anne"), (c2.Erreur, c2.Selection?.Nom, c2.NomEdition));

        var (e1, e2) = (new EcheancesViewModel(une), new EcheancesViewModel(autre));
        await e1.Charger();
        await e2.Charger();
        (e1.Selection, e2.Selection) = (e1.Lignes[0], e2.Lignes[0]);
        e1.MontantTxt = "900";
        await e1.EnregistrerCommand.ExecuteAsync(null);
        e2.MontantTxt = "875";
        await e2.EnregistrerCommand.ExecuteAsync(null);
        Assert.Equal((T.Err_version_perimee, -900m, "875"), (e2.Erreur, e2.Lignes[0].E.Montant, e2.MontantTxt));
    }
}
