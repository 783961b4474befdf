using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.ViewModels;
using DravoVik.Views;
using Xunit;

namespace DravoVik.Tests.Appli;

/// <summary>Le site des mises à jour : le serveur de remplacement (stubs/Serveur) sur la boucle locale, qui
/// sert un dossier que chaque test remplit ; le profil (réglages, Téléchargements, trousseau) est un dossier
/// temporaire. Le serveur s'arrête et les dossiers s'effacent à la fin du passage.</summary>
static class SiteDeTest
{
    internal static readonly string Dossier = Directory.CreateTempSubdirectory("caselia-site").FullName;

    // MiseAJour.Site et les dossiers de Plateforme sont lus une fois : ils sont posés avant tout test.
    [ModuleInitializer]
    internal static void Demarrer()
    {
        var profil = Directory.CreateTempSubdirectory("caselia-profil").FullName;
        Directory.CreateDirectory(Path.Combine(profil, ".local", "share"));
        Environment.SetEnvironmentVariable("HOME", profil);
        var serveur = Serveur.Creer(["--urls", "http://127.0.0.1:0", "--site", Dossier]);
        serveur.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("DRAVOVIK_SITE", serveur.Urls.First() + "/Caselia/");
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            serveur.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Dossier, true);
            Directory.Delete(profil, true);
        };
    }
}

/// <summary>La recherche de mise à jour et les nouveautés, comme le programme les appelle, sur une fenêtre
/// ouverte : les feuilles s'ouvrent et se répondent au clic.</summary>
public sealed class MiseAJourTests : IDisposable
{
    readonly ClassicDesktopStyleApplicationLifetime bureau = new();

    // Avalonia ne laisse pas changer la durée de vie après son démarrage : elle est posée par son champ, le
    // temps d'un test, et suit les fenêtres ouvertes, pour que les feuilles s'ouvrent sur la fenêtre active
    // (Fenetres.Active).
    static void Duree(IApplicationLifetime? duree) =>
        typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(Application.Current, duree);

    public MiseAJourTests()
    {
        typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("SubscribeGlobalEvents", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(bureau, null);
        Duree(bureau);
        new Window().Show();
        Langues.Appliquer("fr");
        Fenetres.MessagesInformes = [];
    }

    public void Dispose()
    {
        foreach (var w in bureau.Windows.ToList()) w.Close();
        Duree(null);
        bureau.Dispose();
        Fenetres.MessagesInformes = null;
        Langues.Appliquer("fr");
    }

    // La liste des versions (absente : le site répond 404) et les nouveautés du site.
    static void Poser(string? versions, string notes = "{}")
    {
        var liste = Path.Combine(SiteDeTest.Dossier, "versions.txt");
        if (versions is null) File.Delete(liste); else File.WriteAllText(liste, versions);
        File.WriteAllText(Path.Combine(SiteDeTest.Dossier, "nouveautes.json"), notes);
    }

    // Fait tourner le programme jusqu'à ce qu'une feuille de nouveautés s'ouvre, ou que la tâche finisse (null).
    async Task<NouveautesVue?> Offre(Task tache)
    {
        for (int i = 0; i < 1000 && !tache.IsCompleted; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (bureau.Windows.OfType<FenetreDialogue>().Select(f => ((Border)f.Content!).Child).OfType<NouveautesVue>().FirstOrDefault() is { } vue)
                return vue;
            await Task.Delay(10);
        }
        Assert.True(tache.IsCompleted);
        await tache;
        return null;
    }

    // Un clic de souris sur le bouton par défaut de la feuille, ou sur celui qui l'annule.
    static void Cliquer(FeuilleVue feuille, bool annuler)
    {
        var bouton = feuille.GetVisualDescendants().OfType<Button>().Single(b => b.IsVisible && (annuler ? b.IsCancel : b.IsDefault));
        var fenetre = TopLevel.GetTopLevel(bouton)!;
        var centre = bouton.TranslatePoint(new Point(bouton.Bounds.Width / 2, bouton.Bounds.Height / 2), fenetre)!.Value;
        fenetre.MouseDown(centre, MouseButton.Left);
        fenetre.MouseUp(centre, MouseButton.Left);
    }

    // Au premier démarrage d'une version, ses nouveautés embarquées, dans la langue choisie ; pas au suivant.
    [AvaloniaFact]
    public async Task LesNouveautesDeLaVersionSeMontrentAuPremierDemarrageSeulement()
    {
        Poser("1.0.1\n");
        File.Delete(Path.Combine(Plateforme.DossierReglages, "version-vue.txt"));
        Langues.Appliquer("es");
        var lancement = MiseAJour.AuLancement();
        var vue = Assert.IsType<NouveautesVue>(await Offre(lancement));
        var vm = (NouveautesViewModel)vue.DataContext!;
        Assert.Equal("1.0.1", vm.Versions.Single().Numero.ToString());
        Assert.StartsWith("Envíe sus extractos", vm.Versions.Single().Lignes[0]);
        Cliquer(vue, annuler: false);
        Assert.Null(await Offre(lancement));

        Assert.Null(await Offre(MiseAJour.AuLancement()));
    }

    // Le bouton de la fenêtre principale : la version plus récente du site, ses notes, puis le téléchargement
    // dans Téléchargements avec sa progression (qu'Annuler arrête). Hors Mac, l'étape d'installation ne trouve
    // pas d'application .app : elle le dit.
    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task LeBoutonProposeLaNouvelleVersionEtLaTelecharge(bool annuler)
    {
        var (_, chemin, fichier) = MiseAJour.Fichiers(new(1, 0, 2), OperatingSystem.IsWindows(),
            RuntimeInformation.OSArchitecture == Architecture.Arm64);
        Poser("1.0.1\n1.0.2\n", """{ "1.0.2": { "date": "15/12/2026", "fr": ["Nouveau."] } }""");
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(SiteDeTest.Dossier, chemin))!);
        File.WriteAllBytes(Path.Combine(SiteDeTest.Dossier, chemin), [1, 2, 3]);
        var telecharge = Path.Combine(Plateforme.DossierTelechargements, fichier);
        if (File.Exists(telecharge)) File.Delete(telecharge);

        // La progression, à son ouverture ; Annuler (la commande de son bouton) avant la réponse du site.
        ProgressionViewModel? progression = null;
        using var ouverture = Window.WindowOpenedEvent.AddClassHandler<FenetreDialogue>((f, _) =>
        {
            if (f.Content is not Border { Child: ProgressionVue p }) return;
            progression = (ProgressionViewModel)p.DataContext!;
            if (annuler) progression.AnnulerCommand.Execute(null);
        });
        var tache = MiseAJour.Verifier(false);
        var offre = Assert.IsType<NouveautesVue>(await Offre(tache));
        var vm = (NouveautesViewModel)offre.DataContext!;
        Assert.Equal((Langues.F(T.MAJ_NouvelleTitre, "1.0.2"), "Nouveau."), (vm.Titre, vm.Versions.Single().Lignes.Single()));
        Cliquer(offre, annuler: false);
        Assert.Null(await Offre(tache));

        Assert.Equal(Langues.F(T.MAJ_Telechargement, "1.0.2"), progression?.Titre);
        Assert.False(File.Exists(telecharge + ".part"));
        if (annuler)
        {
            Assert.False(File.Exists(telecharge));
            Assert.Empty(Fenetres.MessagesInformes!);
            return;
        }
        Assert.Equal([1, 2, 3], File.ReadAllBytes(telecharge));
        Assert.Equal(Langues.F(T.MAJ_Manuelle, Environment.ProcessPath), Fenetres.MessagesInformes![0]);
    }

    // Demandée à la main sans version plus récente : à jour, ou le site ne répond pas (ici 404 ; un site arrêté
    // prend la même branche).
    [AvaloniaTheory]
    [InlineData("1.0.0\n1.0.1|notes\n", "MAJ_ADejour")]
    [InlineData(null, "MAJ_SiteInjoignable")]
    public async Task DemandeeALaMainLaRechercheDitCeQuElleTrouve(string? versions, string message)
    {
        Poser(versions);
        Assert.Null(await Offre(MiseAJour.Verifier(false)));
        Assert.Equal([T.ResourceManager.GetString(message)!], Fenetres.MessagesInformes);
    }

    // La recherche de fond (celle du lancement et de chaque demi-heure, Verifier() en silence) se tait quand le
    // site ne répond pas, et ne propose pas deux fois la même version.
    [AvaloniaFact]
    public async Task LaRechercheDeFondEstMuetteEtNeProposeQuUneFoisChaqueVersion()
    {
        Poser(null);
        Assert.Null(await Offre(MiseAJour.Verifier()));
        Poser("1.0.4\n");
        var tache = MiseAJour.Verifier();
        var offre = Assert.IsType<NouveautesVue>(await Offre(tache));
        Cliquer(offre, annuler: true);
        Assert.Null(await Offre(tache));

        Assert.Null(await Offre(MiseAJour.Verifier()));
        Assert.Empty(Fenetres.MessagesInformes!);
    }
}
