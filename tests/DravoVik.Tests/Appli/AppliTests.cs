/*
 * Headless UI tests that start the real App on Avalonia's headless platform and drive
 * ConnexionViewModel through its commands. ErreursDeLiaison is installed as Avalonia's log sink,
 * and SansErreur is called after each step to check the window for binding errors and for resource
 * names shown in place of their text. Each test gets its own temporary folder for the language and
 * menu preference files, so a saved choice never leaks into another test.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DravoVik.Services;
using DravoVik.ViewModels;
using DravoVik.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(DravoVik.Tests.Appli.AppliSansEcran))]

namespace DravoVik.Tests.Appli;

/// <summary>L'application du programme (App.axaml, ses thèmes et ses ressources), sans écran.</summary>
public static class AppliSansEcran
{
    /// <summary>
    /// Found by the AvaloniaTestApplication attribute above; the headless platform has no real
    /// screen, yet windows still lay out and bind.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>Les erreurs de liaison qu'Avalonia journalise au lieu de les lever ; un chemin qui
/// passe par une sélection encore vide n'en est pas une.</summary>
sealed class ErreursDeLiaison : ILogSink
{
    public List<string> Erreurs { get; } = [];
    /// <summary>
    /// Only warnings and errors from the binding area reach the Log methods; everything else is
    /// dropped before formatting.
    /// </summary>
    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area == LogArea.Binding;
    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Erreurs.Add(messageTemplate);
    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        // A message whose values include "Value is null." is skipped, so a path through a
        // still-empty selection is not counted; any other binding message is joined with " | " and
        // kept.
        if (!propertyValues.Contains("Value is null.")) Erreurs.Add(string.Join(" | ", propertyValues));
    }
}

/// <summary>Le programme comme il se joint : <see cref="ConnexionViewModel"/> sur le serveur, puis la démo.</summary>
public sealed class AppliTests : IDisposable
{
    /// <summary>
    /// Created per test instance, since xUnit builds a new instance for each test.
    /// </summary>
    internal readonly string dossier = Directory.CreateTempSubdirectory("caselia-tests").FullName;

    public AppliTests()
    {
        // Redirecting both preference files here keeps language and menu choices in the temporary
        // folder and lets the language test read back what it saved.
        PreferencesLangue.Fichier = Path.Combine(dossier, "langue.json");
        PreferencesMenu.Fichier = Path.Combine(dossier, "menu.json");
        Langues.Appliquer("fr");
    }

    public void Dispose()
    {
        Langues.Appliquer("fr");
        // French is restored before the folder goes, so the next test does not start in the
        // language this one chose.
        Directory.Delete(dossier, true);
    }

    internal static ConnexionViewModel Connexion() =>
        new(new ApiHttp(new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9") }));

    internal static ConnexionViewModel EnDemo()
    {
        var vm = Connexion();
        vm.EntrerDemoCommand.Execute(null);
        return vm;
    }

    /// <summary>
    /// Polls at most 250 times with 20 ms pauses (about 5 seconds), running UI jobs each time, then
    /// asserts the condition once more so a timeout fails the test.
    /// </summary>
    internal static async Task Attendre(Func<bool> fait)
    {
        for (int i = 0; i < 250 && !fait(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(fait());
    }

    // Un texte de la forme Menu_Mois : le nom d'une ressource montré à la place de son texte.
    static readonly Regex NomDeTexte = new(@"^[A-Z][A-Za-z]*_[A-Za-z0-9_]+$");

    /// <summary>
    /// The journal accumulates, so one binding error also fails every later check in the same test.
    /// </summary>
    static void SansErreur(Window w, ErreursDeLiaison journal)
    {
        Dispatcher.UIThread.RunJobs();
        // Forcing layout makes pending bindings evaluate before the journal is read.
        w.UpdateLayout();
        Assert.True(journal.Erreurs.Count == 0, string.Join("\n", journal.Erreurs));
        // A TextBlock showing "Menu_Mois" matches the pattern; ordinary words such as "Mois" do
        // not, because an underscore is required.
        Assert.DoesNotContain(w.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? ""), NomDeTexte.IsMatch);
    }

    [AvaloniaFact]
    public async Task ChaqueVueSeConstruitAvecSonViewModelSurLaDemo()
    {
        var journal = new ErreursDeLiaison();
        // Logger.Sink is global; the finally block clears it so other tests do not write into this
        // journal.
        Logger.Sink = journal;
        try
        {
            var vm = Connexion();
            var fenetre = new FenetrePrincipale { DataContext = vm };
            fenetre.Show();
            SansErreur(fenetre, journal);

            vm.EntrerDemoCommand.Execute(null);
            foreach (var aller in new[] { vm.AllerMouvementsCommand, vm.AllerDocumentsCommand, vm.AllerComptesCommand,
                         vm.AllerRechercheCommand, vm.AllerPrevisionnelCommand, vm.Accueil.ImporterDepenseCommand, vm.AllerMoisCommand })
            {
                aller.Execute(null);
                SansErreur(fenetre, journal);
            }
            vm.Previsionnel.ChoisirOngletCommand.Execute("1");
            SansErreur(fenetre, journal);
            vm.Previsionnel.ChoisirOngletCommand.Execute("2");
            SansErreur(fenetre, journal);
            // Les volets de détail, ouverts sur une ligne.
            vm.AllerMouvementsCommand.Execute(null);
            // First() throws if the demo has no movements, so the demo data must hold at least one
            // line.
            vm.Mouvements.Selection = vm.Mouvements.Lignes.First();
            SansErreur(fenetre, journal);
            vm.AllerDocumentsCommand.Execute(null);
            vm.Documents.Selection = vm.Documents.Lignes.First();
            SansErreur(fenetre, journal);

            // The sheet is loaded before its view is built, so bindings see filled data.
            var fiche = new DocumentFicheViewModel(vm.Api, vm.Documents.Lignes.First().Id, () => { });
            await fiche.Charger();
            foreach (var contenu in new Control[]
                     {
                         new DocumentFiche { DataContext = fiche },
                         new MotDePasseVue { DataContext = new MotDePasseViewModel("titre", _ => Task.CompletedTask, "détail") },
                     })
            {
                // Views that are not pages of the main window get a bare Window so they are laid
                // out and bound.
                var w = new Window { Content = contenu };
                w.Show();
                SansErreur(w, journal);
            }
            foreach (var feuille in new FeuilleVue[]
                     {
                         new NouveautesVue { DataContext = new NouveautesViewModel("titre", "sous-titre", [new(new Version(1, 0, 1), "14/12/2026", ["ligne"])], "OK", true) },
                         new ProgressionVue { DataContext = new ProgressionViewModel { Titre = "titre", Texte = "texte" } },
                     })
            {
                // Sheet views are hosted in FenetreDialogue, the way the program opens them.
                var w = new FenetreDialogue(feuille, "Caselia");
                w.Show();
                SansErreur(w, journal);
            }
        }
        finally { Logger.Sink = null; }
    }

    [AvaloniaFact]
    public void LaCarteBasculeEntreConnexionEtInscription()
    {
        var vm = Connexion();
        Assert.Equal(T.Connexion_Titre, vm.TxtTitre);
        vm.BasculerCommand.Execute(null);
        Assert.True(vm.Inscription);
        Assert.Equal((T.Inscription_Titre, T.Inscription_Valider, T.Connexion_DejaCompte), (vm.TxtTitre, vm.TxtAction, vm.TxtBascule));
    }

    [AvaloniaFact]
    public void QuitterLaDemoRameneALaCarteDeConnexion()
    {
        var vm = EnDemo();
        vm.QuitterDemoCommand.Execute(null);
        Assert.True(vm.MontrerConnexion);
        Assert.Null(vm.Contenu);
        Assert.False(vm.EnDemo);
        Assert.IsType<ApiHttp>(vm.Api);
        Assert.True(vm.EntrerDemoCommand.CanExecute(null));
    }

    // La langue choisie change les textes tout de suite et reste celle du démarrage suivant.
    [AvaloniaFact]
    public void LaLangueChoisieChangeLesTextesEtResteAuDemarrageSuivant()
    {
        var vm = EnDemo();
        // Choice "1" selects Spanish, as the "es" culture and the "ES" code checked below show,
        // and the demo stays open.
        vm.ChoisirLangueCommand.Execute("1");
        var culture = CultureInfo.GetCultureInfo("es");
        Assert.Equal(T.ResourceManager.GetString("Principal_Deconnecter", culture), vm.TxtDeconnecter);
        Assert.Equal("ES", vm.CodeLangue);
        Assert.True(vm.EnDemo);

        Langues.Appliquer("fr");
        // Switching to French and then reapplying the saved preference simulates the next start;
        // "es" back here proves the choice was written to langue.json.
        Langues.Appliquer(PreferencesLangue.Lire());
        Assert.Equal("es", Langues.Courante);
        // A fresh view model takes its texts from the current language, with no restart of the
        // view.
        Assert.Equal(T.ResourceManager.GetString("Connexion_Titre", culture), Connexion().TxtTitre);
    }
}
