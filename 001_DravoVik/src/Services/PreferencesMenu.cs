using System.IO;
using System.Text.Json;

namespace DravoVik.Services;

/// <summary>
/// L'ETAT DU MENU : ouvert ou plie, et ce qu'on lui demandait, enregistre dans
/// menu.json a chaque modification.
/// </summary>
public static class PreferencesMenu
{
    // Le dossier reglages de la PLATEFORME.
    public static string Fichier { get; set; } = Path.Combine(Plateforme.DossierReglages, "menu.json");

    /// <summary>
    /// Les reglages du menu EN UN : le plie, la recherche, l'onglet du previsionnel
    /// et le filtre des echeances.
    /// </summary>
    public sealed record Valeurs(
        bool Replie = false,
        string Recherche = "",
        int OngletPrevisionnel = 0,
        string? FiltreEcheances = null);

    public static Valeurs Lire()
    {
        try
        {
            // A missing file throws FileNotFoundException, an IOException, so a first run lands in
            // the default. A JSON null literal also gives defaults.
            return System.Text.Json.JsonSerializer.Deserialize<Valeurs>(File.ReadAllText(Fichier)) ?? new Valeurs();
        }
        catch (Exception e) when (e is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            return new Valeurs();
        }
    }

    /// <summary>
    /// Read, change, write: each change starts from the file's current state, so fields not touched
    /// by change keep their saved values.
    /// </summary>
    public static void Modifier(Func<Valeurs, Valeurs> change)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Fichier)!);
            // A failed write is ignored; the menu keeps working and the change is simply not
            // remembered.
            File.WriteAllText(Fichier, System.Text.Json.JsonSerializer.Serialize(change(Lire())));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
