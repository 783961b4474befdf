using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace DravoVik.Services;

/// <summary>
/// Ce qui diffère selon le système — les touches affichées, les dossiers, les secrets — pour ne plus les
/// écrire en dur ici et là.
/// </summary>
public static partial class Plateforme
{
    /// <summary>
    /// La touche modificatrice telle qu'on la lit devant une lettre : ⌘ sur Mac, accolé à la lettre — "⌘S" —
    /// et "Ctrl+" ailleurs — "Ctrl+S".
    /// </summary>
    public static string LibelleCmd { get; } = OperatingSystem.IsMacOS() ? "⌘" : "Ctrl+";

    /// <summary>La touche modificatrice seule : "⌘" sur Mac, "Ctrl" ailleurs.</summary>
    public static string NomCmd { get; } = OperatingSystem.IsMacOS() ? "⌘" : "Ctrl";

    /// <summary>La police du système : "Segoe UI" sous Windows, la police d'interface d'Apple ailleurs.</summary>
    public static string PoliceSysteme { get; } =
        OperatingSystem.IsWindows() ? "Segoe UI" : ".AppleSystemUIFont";

    /// <summary>Remplace les symboles de raccourci d'un texte par ceux du système qui le lit.</summary>
    public static string AvecCmd(string texte) =>
        texte.Replace("{cmd}", LibelleCmd).Replace("{touche}", NomCmd);

    /// <summary>
    /// Un geste tel que le système le lit : sur Mac il reste tel quel ; ailleurs "Meta+" devient "Ctrl+" et
    /// "Meta+Ctrl+" devient "Ctrl+Shift+". <c>null</c> hors Mac pour un geste avec Alt+.
    /// </summary>
    public static string? Geste(string geste)
    {
        if (!OperatingSystem.IsMacOS())
        {
            // Gestures with Alt are dropped outside Mac; the caller gets null and has to skip the
            // binding.
            if (geste.Contains("Alt+")) return null;
            // "Meta+Ctrl+" is tested first, because replacing "Meta+" alone would turn it into
            // "Ctrl+Ctrl+". Example: "Meta+Ctrl+F" becomes "Ctrl+Shift+F".
            return geste.Contains("Meta+Ctrl+") ? geste.Replace("Meta+Ctrl+", "Ctrl+Shift+") : geste.Replace("Meta+", "Ctrl+");
        }
        return geste;
    }

    /// <summary>
    /// Crée le dossier s'il n'existe pas et le rend ; une erreur d'accès ou d'entrée-sortie est ignorée.
    /// </summary>
    private static string Creer(string dossier)
    {
        // A folder that cannot be created is still returned, so writing into it later can fail.
        try { Directory.CreateDirectory(dossier); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return dossier;
    }

    private static readonly string Profil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    /// <summary>
    /// Every system but Windows gets the Mac Library path, including Linux.
    /// </summary>
    public static string DossierReglages { get; } = Creer(OperatingSystem.IsWindows()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Caselia")
        : Path.Combine(Profil, "Library", "Application Support", "Caselia"));

    public static string DossierJournaux { get; } = Creer(OperatingSystem.IsMacOS()
        ? Path.Combine(Profil, "Library", "Logs", "Caselia")
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Caselia", "Logs"));

    /// <summary>Vrai hors de Windows.</summary>
    public static bool AvecPartageMac { get; } = !OperatingSystem.IsWindows();

    /// <summary>Le dossier Téléchargements du compte.</summary>
    public static string DossierTelechargements { get; } = Path.Combine(Profil, "Downloads");

    /// <summary>Ouvre un fichier avec l'application qui le gère.</summary>
    public static void OuvrirFichier(string chemin) => Ouvrir(chemin);

    /// <summary>Ouvre une page Internet dans le navigateur du compte.</summary>
    public static void OuvrirUrl(string url) => Ouvrir(url);

    public static string SiteApp => "https://site.example/";

    private static void Ouvrir(string cible)
    {
        // sous Windows, la cible va en un seul bloc — ailleurs, en argument séparé (un chemin à espaces s'y casserait autrement)
        if (OperatingSystem.IsWindows())
            Process.Start(new ProcessStartInfo(cible) { UseShellExecute = true });
        else
            Process.Start(new ProcessStartInfo(OperatingSystem.IsMacOS() ? "open" : "xdg-open") { ArgumentList = { cible } });
    }

    /// <summary>Ouvre l'explorateur de fichiers à l'endroit du fichier qu'on lui donne.</summary>
    public static void MontrerDansDossier(string chemin)
    {
        // The path is quoted so that spaces don't split the /select argument; "open -R" is Mac's,
        // elsewhere the folder itself is opened.
        if (OperatingSystem.IsWindows()) Process.Start(new ProcessStartInfo("explorer.exe") { Arguments = $"/select,\"{chemin}\"" });
        else if (OperatingSystem.IsMacOS()) Process.Start("open", ["-R", chemin]);
        else Ouvrir(Path.GetDirectoryName(chemin)!);
    }

    /// <summary>
    /// Le mot de passe mémorisé pour un service, s'il appartient au compte donné ; null sinon. Sur Mac c'est
    /// le trousseau ; sous Windows, le gestionnaire d'informations d'identification.
    /// </summary>
    public static string? LireSecret(string service, string compte) =>
        LireCompte(service) is var (candidat, secret) && candidat == compte ? secret : null;

    /// <summary>
    /// Le compte et le mot de passe mémorisés pour un service, s'il y en a ; null sinon.
    /// </summary>
    public static (string? compte, string secret)? LireCompte(string service)
    {
        // Only Windows and Mac stores exist here; every other system goes through the security
        // tool.
        return OperatingSystem.IsWindows() ? Plateforme.Windows.Lire(service) : Plateforme.Mac.Lire(service);
    }

    public static void EcrireSecret(string service, string compte, string valeur)
    {
        if (OperatingSystem.IsWindows()) Plateforme.Windows.Ecrire(service, compte, valeur);
        else Plateforme.Mac.Ecrire(service, compte, valeur);
    }

    public static void EffacerSecret(string service, string? compte = null)
    {
        if (OperatingSystem.IsWindows()) Plateforme.Windows.Effacer(service);
        else Plateforme.Mac.Effacer(service, compte);
    }

    private static partial class Mac
    {
        private static (int code, string sortie) Security(string[] args, string? entree = null)
        {
            var info = new ProcessStartInfo("/usr/bin/security") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = entree is not null };
            foreach (var a in args) info.ArgumentList.Add(a);
            using var p = Process.Start(info)!;
            if (entree is not null) { p.StandardInput.Write(entree); p.StandardInput.Close(); }
            // Reading all of stdout first keeps the child from blocking on a full pipe; stderr is
            // redirected but never read, so a large error output could still stall it.
            var sortie = p.StandardOutput.ReadToEnd(); // avant WaitForExit, sinon blocage si le tampon se remplit
            p.WaitForExit();
            return (p.ExitCode, sortie);
        }

        /// <summary>Le secret et le compte mémorisés, s'il y en a.</summary>
        public static (string compte, string secret)? Lire(string service)
        {
            // With -w, security prints only the password and a trailing newline; the exit code
            // alone tells whether an entry exists for this service.
            var (code, secret) = Security(["find-generic-password", "-s", service, "-w"]);
            if (code != 0) return null;
            // A second call without -w prints the attributes, from which the account is pulled
            // out; if no "acct" line matches, the account comes back as an empty string.
            var attributs = Security(["find-generic-password", "-s", service]).sortie;
            var m = Compte().Match(attributs);
            // Only the trailing newline added by security is stripped; a password that itself ends
            // in a newline loses it too.
            return (m.Success ? m.Groups[1].Value : "", secret.TrimEnd('\n'));
        }

        public static void Ecrire(string service, string compte, string valeur)
        {
            // -U updates an existing entry for the same account and service instead of failing on
            // a duplicate. A bare -w, last, makes security ask for the secret twice on its input,
            // so the secret never shows in the process list.
            if (Security(["add-generic-password", "-U", "-a", compte, "-s", service, "-w"], $"{valeur}\n{valeur}\n").code != 0)
                throw new InvalidOperationException(T.Err_Trousseau);
        }

        public static void Effacer(string service, string? compte)
        {
            // With no account given, every entry for the service is deleted, whatever its account.
            string[] filtre = compte is null ? [] : ["-a", compte];
            // delete-generic-password n'efface qu'une entrée à la fois — on boucle tant qu'il y en a
            while (Security(["delete-generic-password", "-s", service, .. filtre]).code == 0) { }
        }

        [GeneratedRegex("\"acct\"<blob>=\"(.*)\"")] private static partial Regex Compte();
    }

    /// <summary>
    /// Le coffre-fort des informations d'identification de Windows (Credential Manager) : le secret est gardé
    /// chiffré par le compte Windows, jamais écrit en clair dans les réglages.
    /// </summary>
    private static class Windows
    {
        private const uint Generic = 1, PersistLocalMachine = 2;

        /// <summary>
        /// Fields follow the native CREDENTIALW layout in order; LastWritten stands for the
        /// FILETIME as one 64-bit value. Moving a field breaks the marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            public uint Flags, Type;
            public string TargetName, Comment;
            public long LastWritten;
            public uint CredentialBlobSize;
            public nint CredentialBlob;
            public uint Persist, AttributeCount;
            public nint Attributes;
            public string TargetAlias, UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string cible, uint type, uint drapeaux, out nint credential);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref Credential credential, uint drapeaux);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string cible, uint type, uint drapeaux);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(nint tampon);

        public static (string? compte, string secret)? Lire(string service)
        {
            // A false return covers both "not found" and any other failure; both give null.
            if (!CredRead(service, Generic, 0, out var ptr)) return null;
            try
            {
                // The structure points into memory owned by CredRead, so the secret bytes are
                // copied out before CredFree in the finally block releases it.
                var cred = Marshal.PtrToStructure<Credential>(ptr);
                var octets = new byte[cred.CredentialBlobSize];
                Marshal.Copy(cred.CredentialBlob, octets, 0, octets.Length);
                // The blob is read as UTF-8 because Ecrire stores it that way; an entry written by
                // another program in another encoding would decode wrongly.
                return (cred.UserName ?? "", Encoding.UTF8.GetString(octets));
            }
            finally { CredFree(ptr); }
        }

        public static void Ecrire(string service, string compte, string valeur)
        {
            var octets = Encoding.UTF8.GetBytes(valeur);
            // At least one byte is allocated so that an empty secret still gets a valid pointer;
            // the declared size stays zero.
            var ptr = Marshal.AllocHGlobal(Math.Max(octets.Length, 1));
            try
            {
                Marshal.Copy(octets, 0, ptr, octets.Length);
                var cred = new Credential
                {
                    Type = Generic, TargetName = service, UserName = compte,
                    CredentialBlobSize = (uint)octets.Length, CredentialBlob = ptr,
                    Persist = PersistLocalMachine,
                };
                // GetLastWin32Error only gives the real code because the import sets SetLastError
                // and it is read right after the failing call.
                if (!CredWrite(ref cred, 0))
                    throw new InvalidOperationException(T.Err_TrousseauWindows + $" (Win32 {Marshal.GetLastWin32Error()})");
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }

        /// <summary>
        /// The result is ignored, so deleting a missing entry is silent; the account is not used,
        /// since an entry is keyed by service and type only.
        /// </summary>
        public static void Effacer(string service) => CredDelete(service, Generic, 0);
    }
}
