using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia.Platform;

namespace DravoVik.Services;

// Les notes d'une version, telles qu'elles sont affichées.
public record NotesVersion(
    Version Numero,
    string Date,
    IReadOnlyList<string> Lignes)
{
    public string Titre => $"{Numero} · {Date}";
}

// Les notes de version en JSON : par version, une date et des lignes en français,
// en espagnol et en anglais.
public static class Nouveautes
{
    // Les notes des versions après « apres » et jusqu'à « jusqua », dans la langue demandée
    // sinon en français, de la plus récente à la plus ancienne.
    public static List<NotesVersion> Lire(string? json, Version apres, Version jusqua, string langue)
    {
        Dictionary<string, Entree>? entrees;
        // Empty or blank JSON gives an empty list, and malformed JSON does too rather than
        // throwing.
        try { entrees = string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<Dictionary<string, Entree>>(json, Options); }
        catch (JsonException) { return new(); }

        return (entrees ?? new())
            .Select(e => (Valide: Version.TryParse(e.Key, out var v), Version: v!, e.Value))
            .Where(x => x.Valide && x.Version > apres && x.Version <= jusqua)
            .Select(x => {
                var choisies = langue switch { "es" => x.Value.Es, "en" => x.Value.En, _ => null };
                // An empty Spanish or English list falls back to French; a version with no lines
                // at all is dropped below.
                var lignes = choisies is { Length: > 0 } ? choisies : x.Value.Fr;
                // A missing date is shown as an empty string in the title.
                return new NotesVersion(x.Version, x.Value.Date ?? "", lignes ?? Array.Empty<string>());
            })
            .Where(n => n.Lignes.Count > 0)
            .OrderByDescending(n => n.Numero)
            .ToList();
    }

    // Les notes embarquées dans l'application ; null si elles ne peuvent pas être lues.
    public static string? Embarquees()
    {
        try
        {
            using var flux = AssetLoader.Open(new Uri("avares://Caselia/Assets/nouveautes.json"));
            return new StreamReader(flux).ReadToEnd();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException) { return null; }
    }

    private sealed record Entree(
        string Date,
        string[]? Fr = null,
        string[]? Es = null,
        string[]? En = null);

    /// <summary>
    /// Case-insensitive, so keys such as "fr" and "date" match the record's properties.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };
}
