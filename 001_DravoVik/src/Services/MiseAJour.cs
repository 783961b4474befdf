using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using DravoVik.ViewModels;

namespace DravoVik.Services;

// Cherche une nouvelle version sur le site et, si elle est trouvée, la prépare pour
// qu'elle s'installe quand Caselia s'arrête.
public static partial class MiseAJour
{
    /// <summary>
    /// The value is used as a prefix before file names, so an override must end with '/'.
    /// </summary>
    private static readonly string Site = Environment.GetEnvironmentVariable("DRAVOVIK_SITE") ?? "https://telvavel.example/Caselia/";

    // intervalle entre deux recherches en tâche de fond.
    public const int MinutesEntreRecherches = 30;

    private static Version? dejaProposee;
    private static DispatcherTimer? surveillance;

    // l'installateur Windows à lancer quand Caselia s'arrête.
    private static string? installateurALaSortie;

    // quand il est défini, remplace la vérification ; null en production.
    internal static Func<bool, Task>? Essai { get; set; }

    // relance la recherche toutes les demi-heures, sans rien dire quand il n'y a rien.
    public static void Surveiller()
    {
        // Only one timer is ever created, so repeated calls do not stack checks.
        if (surveillance != null) { return; }
        surveillance = new DispatcherTimer { Interval = TimeSpan.FromMinutes(MinutesEntreRecherches) };
        // The task is discarded, so failures are caught in Verifier; ticks always run in silent
        // mode.
        surveillance.Tick += (_, _) => _ = Verifier();
        surveillance.Start();
    }

    // une version est à proposer si elle est plus récente ; en silence, jamais deux fois la même.
    public static bool AProposer(
        Version? derniere, Version actuelle, Version? dejaProposee, bool silencieux) =>
        derniere != null && derniere > actuelle && (!silencieux || derniere != dejaProposee);

    // la dernière version annoncée, pour qu'une fenêtre ouverte plus tard sache qu'il y en a une.
    public static Version? Publiee { get; private set; }

    public static event Action<Version>? Disponible;

    public static void Annoncer(Version version)
    {
        // Publiee is set before the event, so handlers and windows opened later see the same
        // version.
        Publiee = version;
        Disponible?.Invoke(version);
    }

    private static bool AppleSilicon =>
        System.Runtime.InteropServices.RuntimeInformation.OSArchitecture
            == System.Runtime.InteropServices.Architecture.Arm64;

    // La liste des versions, le chemin sur le site et le nom local de l'installateur
    // pour la plateforme.
    public static (string Liste, string Chemin, string Fichier) Fichiers(
        Version version, bool windows, bool appleSilicon)
    {
        // On Windows the remote and local names both carry the version; on Mac only the local name
        // does, and the remote path is per architecture.
        if (windows) { return ("versions-windows.txt", $"{version}/Caselia-Setup-{version}.exe", $"Caselia-Setup-{version}.exe"); }
        string arch = appleSilicon ? "AppleSilicon" : "Intel";
        return ("versions.txt", $"{version}/Caselia-{arch}.dmg", $"Caselia-{version}-{arch}.dmg");
    }

    private static (string Liste, string Chemin, string Fichier) Ici(Version version) =>
        Fichiers(version, OperatingSystem.IsWindows(), AppleSilicon);

    // Les erreurs sont notées ; elles ne sont montrées que si la recherche n'est pas silencieuse.
    public static async Task Verifier(bool silencieux = true)
    {
        // Essai replaces the whole check, including its error handling and logging.
        if (Essai is { } essai) { await essai(silencieux); return; }
        try { await VerifierEtProposer(silencieux); }
        catch (Exception ex)
        {
            Noter($"erreur : {ex}");
            if (!silencieux) { await Fenetres.Informer(Langues.F(T.MAJ_Echec, ex.Message)); }
        }
    }

    // Lit la liste des versions du site ; une version à proposer montre ses nouveautés, et
    // elle est téléchargée si on l'accepte.
    private static async Task VerifierEtProposer(bool silencieux)
    {
        var (liste, _, _) = Ici(Actuelle);
        string texte;
        try
        {
            // Http has no global timeout, so each list request carries its own 10 s limit.
            using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            texte = await Http.GetStringAsync($"{Site}{liste}", delai.Token);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            Noter("site injoignable : " + ex.Message);
            if (!silencieux) { await Fenetres.Informer(T.MAJ_SiteInjoignable); }
            return;
        }

        Version? derniere = Derniere(texte);
        // en silence, une version déjà proposée ne l'est pas une seconde fois.
        if (!AProposer(derniere, Actuelle, dejaProposee, silencieux) || derniere == null)
        {
            Noter($"rien à proposer : {derniere?.ToString() ?? "aucune version"} en ligne, {Actuelle} installée");
            if (!silencieux) { await Fenetres.Informer(T.MAJ_ADejour); }
            return;
        }

        // This is recorded before the user answers, so a declined version is not offered again by
        // the timer; a manual check still offers it.
        dejaProposee = derniere;
        Annoncer(derniere);
        Noter($"version {derniere} proposée");
        var notes = Nouveautes.Lire(await NouveautesEnLigne(), Actuelle, derniere, Langue);
        if (await Fenetres.MontrerNouveautes(new(
            Langues.F(T.MAJ_NouvelleTitre, derniere),
            OperatingSystem.IsWindows() ? T.MAJ_NouvelleSousTitreWindows : T.MAJ_NouvelleSousTitre,
            notes,
            T.MAJ_Mettre, true)))
        {
            await Telecharger(derniere);
        }
        else { Noter($"version {derniere} remise à plus tard"); }
    }

    // journal de la mise à jour ; les erreurs d'écriture sont ignorées.
    private static void Noter(string texte)
    {
        try
        {
            string dossier = Plateforme.DossierJournaux;
            Directory.CreateDirectory(dossier);
            File.AppendAllText(Path.Combine(dossier, "mise-a-jour.log"),
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {texte}{Environment.NewLine}");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    // la langue de l'interface, pour les notes de version.
    private static string Langue => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    // Les nouveautés publiées sur le site ; null si le site est injoignable ou ne répond
    // pas en dix secondes.
    private static async Task<string?> NouveautesEnLigne()
    {
        try
        {
            using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            return await Http.GetStringAsync($"{Site}nouveautes.json", delai.Token);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
        {
            Noter("nouveautés injoignables : " + ex.Message);
            return null;
        }
    }

    // Montre les nouveautés de la version installée, puis cherche une mise à jour.
    public static async Task AuLancement()
    {
        // A failure while showing what's new must not prevent the update check.
        try { await MontrerNouveautesInstallees(); }
        catch (Exception ex) { Noter($"quoi de neuf : {ex}"); }
        await Verifier();
    }

    /// <summary>
    /// No client timeout, so a long download is only stopped by the user's cancellation; every
    /// other call sets its own delay.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };
    private static readonly string FichierVersionVue = Path.Combine(Plateforme.DossierReglages, "version-vue.txt");

    // Montrées une seule fois par version installée, plutôt qu'à chaque démarrage.
    private static async Task MontrerNouveautesInstallees()
    {
        // A missing or unreadable file gives null and is treated like a first launch.
        Version? dernierVue = File.Exists(FichierVersionVue) && Version.TryParse(File.ReadAllText(FichierVersionVue).Trim(), out var relue) ? relue : null;
        if (dernierVue != null && dernierVue >= Actuelle) { return; }

        Directory.CreateDirectory(Path.GetDirectoryName(FichierVersionVue)!);
        // Written before the window opens, so a crash or an empty list does not show the notes
        // again on the next start.
        File.WriteAllText(FichierVersionVue, Actuelle.ToString());

        // sans version vue, la version précédente sert de point de départ.
        Version embarquee = dernierVue ?? new(Actuelle.Major, Actuelle.Minor, Math.Max(0, Actuelle.Build - 1));
        var versions = Nouveautes.Lire(Nouveautes.Embarquees(), embarquee, Actuelle, Langue);
        // vide : rien à ouvrir, la version est déjà écrite.
        if (versions.Count == 0) { return; }

        await Fenetres.MontrerNouveautes(new(
            Langues.F(T.MAJ_QuoiDeNeufTitre, Actuelle),
            T.MAJ_QuoiDeNeufSousTitre,
            versions,
            T.Commun_OK, false));
    }

    private static async Task Telecharger(Version version)
    {
        // téléchargé dans un fichier partiel, renommé une fois complet.
        var (_, chemin, fichier) = Ici(version);
        var dmg = Path.Combine(Plateforme.DossierTelechargements, fichier);
        var partiel = dmg + ".part";
        // Téléchargements peut manquer hors Mac (un compte Linux neuf).
        Directory.CreateDirectory(Plateforme.DossierTelechargements);

        using var annulation = new CancellationTokenSource();
        var avancement = new ProgressionViewModel
        {
            Titre = Langues.F(T.MAJ_Telechargement, version),
            Annulation = annulation,
            Texte = T.MAJ_Connexion,
            AvecCompteur = false,
        };
        var fenetre = Fenetres.Progresser(avancement);
        try
        {
            using var reponse = await Http.GetAsync($"{Site}{chemin}",
                HttpCompletionOption.ResponseHeadersRead, annulation.Token);
            reponse.EnsureSuccessStatusCode();
            // Without Content-Length the total is 0 and the text gives only the MB received.
            long taille = reponse.Content.Headers.ContentLength ?? 0;
            avancement.Total = (int)(taille / 1024);

            await using var source = await reponse.Content.ReadAsStreamAsync(annulation.Token);
            await using var cible = File.Create(partiel);
            byte[] tampon = new byte[65536];
            long recu = 0;
            for (int lu; (lu = await source.ReadAsync(tampon, annulation.Token)) > 0;)
            {
                await cible.WriteAsync(tampon.AsMemory(0, lu), annulation.Token);
                recu += lu;
                avancement.Fait = (int)(recu / 1024);
                // Example: 52,428,800 bytes in all and 10,485,760 received gives 10 of 50 MB, 20
                // %.
                avancement.Texte = taille > 0 ? Langues.F(T.MAJ_Taille, recu / 1048576, taille / 1048576, recu * 100 / taille)
                    : Langues.F(T.MAJ_TailleSeule, recu / 1048576);
            }
            // Only a complete download gets the final name; an earlier file of the same name is
            // replaced.
            File.Move(partiel, dmg, overwrite: true);
        }
        catch (Exception ex)
        {
            // A user cancellation also lands here; the partial file is removed, but no error
            // message is shown.
            File.Delete(partiel);
            fenetre.Terminer();
            if (!annulation.IsCancellationRequested)
            {
                await Fenetres.Informer(Langues.F(T.MAJ_TelechargementEchec, ex.Message));
            }
            return;
        }

        // Sur Windows, l'installateur est lancé dès que Caselia s'arrête.
        if (OperatingSystem.IsWindows())
        {
            fenetre.Terminer();
            await InstallerWindows(dmg, version);
            return;
        }

        avancement.Texte = T.MAJ_Installation;
        string? appli = Appli();
        try
        {
            // The process path becomes the message shown to the user.
            if (appli == null) { throw new InvalidOperationException(Environment.ProcessPath); }
            await Preparer(dmg, appli);
        }
        catch (Exception ex)
        {
            Noter("installation impossible : " + ex.Message);
            fenetre.Terminer();
            await Fenetres.Informer(Langues.F(T.MAJ_Manuelle, ex.Message));
            // The .dmg is kept so the user can install by hand.
            Plateforme.MontrerDansDossier(dmg);
            return;
        }

        // la nouvelle application est copiée à côté de l'actuelle : le .dmg ne sert plus.
        File.Delete(dmg);

        // le script attend la fin de ce processus, échange les deux dossiers, puis relance
        // Caselia depuis le même emplacement.
        fenetre.Terminer();
        Noter($"version {version} prête, remplacement à la fermeture");
        // "sh" becomes $0, so the process id is $1 and the application path is $2, as
        // Remremplacement expects.
        var script = new ProcessStartInfo("/bin/sh")
        {
            ArgumentList = { "-c", Remplacement, "sh", Environment.ProcessId.ToString(), appli },
        };
        Process.Start(script);
        // If shutdown is refused, the script keeps waiting for this process, and the user is asked
        // to quit.
        if (Avalonia.Application.Current?.ApplicationLifetime
                is IClassicDesktopStyleApplicationLifetime classique
            && classique.TryShutdown()) { return; }
        await Fenetres.Informer(Plateforme.AvecCmd(T.MAJ_QuitterPourInstaller));
    }

    // Après confirmation, l'installateur est lancé en silencieux à la fermeture de Caselia.
    private static async Task InstallerWindows(string installateur, Version version)
    {
        if (!await Fenetres.Confirmer(Langues.F(T.MAJ_InstallerQuestion, version),
                T.MAJ_InstallerMaintenant, T.MAJ_PlusTard))
        {
            return;
        }
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime lifetime) { return; }

        // lancé à la sortie et non tout de suite : l'installateur trouverait encore les
        // fichiers de Caselia en cours d'utilisation.
        if (installateurALaSortie == null)
        {
            lifetime.Exit += (_, _) =>
            {
                try
                {
                    Process.Start(new ProcessStartInfo(installateurALaSortie!)
                    { ArgumentList = { "/SILENT", "/CLOSEAPPLICATIONS", "/NORESTARTAPPLICATIONS" } });
                }
                catch (Exception ex) { Noter("installateur non lancé : " + ex.Message); }
            };
        }
        installateurALaSortie = installateur;
        Noter($"version {version} prête, installateur lancé à la fermeture");
        if (lifetime.TryShutdown()) { return; }
        await Fenetres.Informer(Plateforme.AvecCmd(T.MAJ_QuitterPourInstaller));
    }

    // le bundle .app dont ce processus vient.
    private static string? Appli()
    {
        string? exe = Environment.ProcessPath;
        if (exe == null) { return null; }
        // Example: /Applications/Caselia.app/Contents/MacOS/Caselia goes up three levels to
        // /Applications/Caselia.app.
        string app = Path.GetFullPath(Path.Combine(exe, "..", "..", ".."));
        return app.EndsWith(".app") ? app : null;
    }

    // Monte le .dmg, en copie l'application à côté de celle-ci et la fait vérifier par spctl.
    private static async Task Preparer(string dmg, string appli)
    {
        // The ".nouveau" suffix must match "$2.nouveau" in Remplacement.
        var nouvelle = appli + ".nouveau";
        var montage = Directory.CreateTempSubdirectory("Caselia-maj").FullName;
        // Attached before the try: if attaching fails, there is nothing to detach.
        await Executer("hdiutil",
            "attach", "-nobrowse", "-readonly", "-noautoopen", "-mountpoint", montage, dmg);
        try
        {
            var source = Directory.GetDirectories(montage, "*.app").FirstOrDefault()
                ?? throw new InvalidOperationException("pas d'application dans le .dmg");
            // A copy left by an earlier attempt is removed so ditto does not merge into it.
            if (Directory.Exists(nouvelle)) { Directory.Delete(nouvelle, recursive: true); }
            await Executer("ditto", source, nouvelle);
            await Executer("spctl", "--assess", "--type", "execute", nouvelle);
        }
        catch
        {
            // A copy that failed the copy or the spctl check is not left beside the application.
            if (Directory.Exists(nouvelle)) { Directory.Delete(nouvelle, recursive: true); }
            throw;
        }
        finally { await Executer("hdiutil", "detach", montage, "-quiet"); }
    }

    /// <summary>
    /// Runs a program and throws with its trimmed error output when the exit code is not 0.
    /// </summary>
    private static async Task Executer(string programme, params string[] arguments)
    {
        using var p = Process.Start(new ProcessStartInfo(programme, arguments)
        {
            RedirectStandardOutput = true, RedirectStandardError = true,
        })!;
        // en parallèle : un processus dont la sortie n'est pas lue attend qu'on la vide.
        var sortie = p.StandardOutput.ReadToEndAsync();
        var erreur = p.StandardError.ReadToEndAsync();
        await p.WaitForExitAsync();
        await sortie;
        // Error output is awaited only on failure, but was read from the start so the process
        // cannot block on it.
        if (p.ExitCode != 0) { throw new InvalidOperationException($"{programme} : {(await erreur).Trim()}"); }
    }

    // Attend la fin du processus ($1), échange l'application ($2) avec la nouvelle en gardant
    // l'ancienne si l'échange échoue, puis relance l'application.
    private const string Remplacement = "while kill -0 \"$1\" 2>/dev/null; do sleep 0.5; done\nrm -rf \"$2.ancienne\"\nif mv \"$2\" \"$2.ancienne\"; then\n    if mv \"$2.nouveau\" \"$2\"; then rm -rf \"$2.ancienne\"; else mv \"$2.ancienne\" \"$2\"; fi\nfi\nopen \"$2\"";

    // La version en cours, lue dans l'assemblage, sur trois chiffres.
    public static Version Actuelle
    {
        get
        {
            Version? v = typeof(MiseAJour).Assembly.GetName().Version;
            if (v == null) { return new Version(0, 0, 0); }
            // A two-part version has Build -1, so 2.4 becomes 2.4.0.
            return new Version(v.Major, v.Minor, Math.Max(0, v.Build));
        }
    }

    // la plus grande version de la liste, une par ligne, avant un éventuel '|'.
    public static Version? Derniere(string liste) =>
        liste.Split('\n')
            .Select(l => l.Split('|')[0].Trim())
            .Select(v => Version.TryParse(v, out var n) ? n : null)
            .OfType<Version>()
            .Max();

    // La dernière version de la liste, si elle est plus récente que celle en cours.
    public static Version? Nouvelle(string liste, Version actuelle)
    {
        Version? derniere = Derniere(liste);
        return derniere != null && derniere > actuelle ? derniere : null;
    }
}
