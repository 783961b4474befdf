using System.Diagnostics;
using System.Threading;

/// <summary>Applique la reconnaissance de caractères sur un PDF ou une image, avec les outils présents sur le Mac : OCRmyPDF (« ocrmypdf ») pour un PDF, et Tesseract (« tesseract ») pour une image. Si rien n'est installé, <see cref="Convertir"/> et <see cref="ConvertirImage"/> renvoient « null ».</summary>
public static partial class OcrLocal
{
    /// <summary>Dossiers où Homebrew ou la configuration de l'utilisateur placent l'OCR.</summary>
    /// <remarks>Les interfaces graphiques macOS ne reprennent pas toujours le <c>PATH</c> du Terminal.</remarks>
    private static readonly string[] Dossiers =
    {
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "bin"),
        "/opt/homebrew/bin", "/usr/local/bin", "/usr/bin",
    };

    /// <summary>Dossier des fichiers de langues de l'utilisateur.</summary>
    private static readonly string DossierLangues = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "tessdata");

    /// <summary>
    /// The user's language folder is used only if it has configs and all four models; otherwise
    /// Tesseract keeps its own data.
    /// </summary>
    private static bool LanguesCompletes() => Directory.Exists(Path.Combine(DossierLangues, "configs")) &&
        new[] { "osd", "eng", "fra", "spa" }.All(l => File.Exists(Path.Combine(DossierLangues, l + ".traineddata")));

    /// <summary>Les langues de Tesseract pour « -l » : celles installées parmi l'espagnol, le français et l'anglais, jointes par « + » ; l'anglais à défaut.</summary>
    private static async Task<string> Langues()
    {
        try
        {
            // Asked of the tool itself, so the list matches the data folder Lancer points it at.
            var (code, sortie) = await Lancer("tesseract", "--list-langs");
            var presentes = sortie.Split('\n', StringSplitOptions.TrimEntries);
            var retenues = new[] { "spa", "fra", "eng" }.Where(presentes.Contains).ToList();
            if (code == 0 && retenues.Count > 0) return string.Join('+', retenues);
        }
        catch
        {
        }
        return "eng";
    }

    /// <summary>
    /// Folders are tried in the order of Dossiers, so a copy in the user's ~/.local/bin wins over
    /// Homebrew and /usr/bin.
    /// </summary>
    private static string? Trouver(string programme) => Dossiers.Select(d => Path.Combine(d, programme)).FirstOrDefault(File.Exists);

    /// <summary>Produit un PDF consultable à partir d'un PDF (options d'ocrmypdf) ; « null » en cas d'échec ou d'absence d'outil.</summary>
    /// <param name="cheminPdf">Le PDF d'entrée.</param>
    /// <param name="agrandi">Si <c>true</c>, représente la page agrandie (plus de chances contre les chiffres fins petits).</param>
    /// <param name="epars">Si <c>true</c>, recherche du texte épars, sans ordre de lignes imposé.</param>
    public static async Task<string?> Convertir(string cheminPdf, bool agrandi = false, bool epars = false)
    {
        // Both are needed because ocrmypdf calls tesseract itself.
        if (Trouver("ocrmypdf") is null || Trouver("tesseract") is null)
        {
            return null;
        }

        // A new GUID per call keeps parallel conversions apart; the caller owns and deletes the
        // returned file.
        var sortie = Path.Combine(Path.GetTempPath(), $"DravoVik-ocr-{Guid.NewGuid():N}.pdf");
        try
        {
            var options = agrandi ? new[] { "--oversample", "300" } : Array.Empty<string>();
            // Mode 11 is Tesseract's sparse-text page segmentation.
            var optionsEpars = epars ? new[] { "--tesseract-pagesegmode", "11" } : Array.Empty<string>();
            var args = new List<string> { "-q", "--force-ocr", "--rotate-pages", "--deskew" };
            args.AddRange(new[] { "--pdf-renderer", "sandwich", "--output-type", "pdf" });
            args.AddRange(options);
            args.AddRange(optionsEpars);
            args.Add("-l");
            args.Add(await Langues());
            // The input and output paths must come last, after every option.
            args.Add(cheminPdf);
            args.Add(sortie);
            var resultat = await Lancer("ocrmypdf", args.ToArray());
            if (resultat.code == 0 && File.Exists(sortie))
            {
                return sortie;
            }
        }
        catch
        {
        }
        // Reached on a nonzero code, a missing file, a timeout or an exception, so a partial
        // output is not left behind.
        File.Delete(sortie);
        return null;
    }

    /// <summary>Indique s'il est possible de convertir un PDF (et au besoin une image) avec Tesseract.</summary>
    /// <param name="image">Si <c>true</c>, l'image peut aussi être prise : il n'est alors pas indispensable qu'OCRmyPDF soit présent.</param>
    public static bool Present(bool image) => Trouver("tesseract") is not null && (image || Trouver("ocrmypdf") is not null);

    /// <summary>Puise une image par OCR avec Tesseract et produit un PDF de texte ; « null » en cas d'échec ou d'absence de l'outil.</summary>
    /// <param name="cheminImage">L'image à analyser.</param>
    public static async Task<string?> ConvertirImage(string cheminImage)
    {
        if (Trouver("tesseract") is null)
        {
            return null;
        }

        // Tesseract ajoute lui-même « .pdf » au chemin de sortie.
        var racine = Path.Combine(Path.GetTempPath(), $"DravoVik-ocr-{Guid.NewGuid():N}");
        var sortie = racine + ".pdf";
        try
        {
            // The trailing "pdf" selects PDF output, which is why the result lands at racine +
            // ".pdf".
            var resultat = await Lancer("tesseract", cheminImage, racine, "-l", await Langues(), "pdf");
            if (resultat.code == 0 && File.Exists(sortie))
            {
                return sortie;
            }
        }
        catch
        {
        }
        File.Delete(sortie);
        return null;
    }

    /// <summary>Lance un outil et renvoie son code de sortie et ce qu'il a imprimé.</summary>
    /// <remarks>Lit la sortie d'un outil, pour ne pas se bloquer si elle est très longue.</remarks>
    private static async Task<(int code, string sortie)> Lancer(string programme, params string[] args)
    {
        var p = new ProcessStartInfo(Trouver(programme) ?? throw new FileNotFoundException(programme)) { RedirectStandardOutput = true, RedirectStandardError = true };
        // Prepended so that ocrmypdf finds tesseract in these folders before the inherited PATH.
        p.Environment["PATH"] = string.Join(':', Dossiers) + ":" + p.Environment["PATH"];
        if (LanguesCompletes())
        {
            p.Environment["TESSDATA_PREFIX"] = DossierLangues;
        }
        foreach (var a in args)
        {
            p.ArgumentList.Add(a);
        }
        using var processus = Process.Start(p)!;
        // Both streams are read before waiting, or a tool filling a pipe would block until the
        // timeout.
        var sortie = processus.StandardOutput.ReadToEndAsync();
        var erreurs = processus.StandardError.ReadToEndAsync();
        using var delai = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        try
        {
            await processus.WaitForExitAsync(delai.Token);
        }
        catch (OperationCanceledException)
        {
            // The whole tree is killed, because ocrmypdf leaves tesseract children running
            // otherwise.
            processus.Kill(true);
            return (-1, "");
        }
        // Standard error is drained but not returned.
        await erreurs;
        return (processus.ExitCode, await sortie);
    }
}
