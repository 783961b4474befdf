using System.Globalization;
using System.IO;
using System.Text.Json;

namespace DravoVik.Services;

/// <summary>
/// La langue est LE REGLAGE DU POSTE, au meme titre que le dossier des donnees ou le
/// theme : il dit comment cet ordinateur s'exprime, il ne suit pas les donnees.
///
/// Changer de langue en cours de route exige un redemarrage (ce que l'ecran dit).
/// </summary>
public static class PreferencesLangue
{
    /// <summary>
    /// Le fichier est un reglage de CE poste : le dossier reglages de la plateforme sous
    /// macOS et Windows, sinon le dossier AppData de l'application.
    /// </summary>
    public static string FichierDuPoste { get; } = Path.Combine(
        OperatingSystem.IsMacOS() || OperatingSystem.IsWindows()
            ? Plateforme.DossierReglages
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Caselia"),
        "langue.json");

    /// <summary>
    /// Le chemin est une PROPRIETE : ecrire dans le dossier reglages du vrai profil
    /// pendant les tests etait la bonne fonction executee au mauvais endroit.
    /// </summary>
    public static string Fichier { get; set; } = FichierDuPoste;

    /// <summary>
    /// Returns a code from Langues.Codes: the saved one if valid, else the system language if
    /// known, else "fr". Never throws on file errors.
    /// </summary>
    public static string Lire()
    {
        try
        {
            if (File.Exists(Fichier))
            {
                var c = JsonSerializer.Deserialize<string>(File.ReadAllText(Fichier));
                // A null or unknown code, for example one whose language was removed, falls
                // through to the system default instead of being applied.
                if (c is not null && Langues.Codes.Contains(c)) return c;
            }
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { }

        // Pas de choix enregistre : langue du poste si on la connait, sinon le francais.
        string s = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        return Langues.Codes.Contains(s) ? s : "fr";
    }

    /// <summary>
    /// Appliquee ET memorisee : le choix survit au redemarrage, qui est le seul moyen
    /// de resubstituer les strings.
    /// </summary>
    public static void Choisir(string code)
    {
        // Applied before saving, so a failed write still changes the language for this session;
        // only persistence is lost.
        Langues.Appliquer(code);
        try { Ecrire(code); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Throws on IO errors, unlike Choisir, so callers that need to know the write failed can use
    /// it directly.
    /// </summary>
    public static void Ecrire(string code)
    {
        // Unknown codes are silently dropped so the file never holds a value Lire would reject
        // anyway.
        if (!Langues.Codes.Contains(code)) return;
        // The settings folder may not exist on first run; CreateDirectory does nothing when it
        // already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(Fichier)!);
        File.WriteAllText(Fichier, JsonSerializer.Serialize(code));
    }
}
