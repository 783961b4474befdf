using System.Globalization;
using System.Text.RegularExpressions;
using static System.Double;
using static System.StringComparison;
using static System.Text.RegularExpressions.RegexOptions;
using static UglyToad.PdfPig.Content.TextOrientation;
using static UglyToad.PdfPig.Core.TextRenderingMode;

namespace DravoVik.Lecture;

/// <summary>
/// Lecture locale des PDF : rangées, déclarations fiscales, ordres de virement et mouvements bancaires
/// </summary>
public static partial class LecturePdfLocale
{
    /// <summary>Les annotations du PDF, avec leur page et leur hauteur</summary>
    public static List<Note> Notes(string chemin)
    {
        // An unreadable or corrupt file gives no notes, not an error.
        try
        {
            using var doc = UglyToad.PdfPig.PdfDocument.Open(chemin);
            return doc.GetPages().SelectMany(p => p.ExperimentalAccess.GetAnnotations()
                .Where(a => !string.IsNullOrWhiteSpace(a.Content))
                .Select(a => new Note(p.Number, (a.Rectangle.Bottom + a.Rectangle.Top) / 2, a.Content!.Trim())))
                .ToList();
        }
        catch { return []; }
    }

    /// <summary>Une (photo)copie non OCRisée : presque aucune lettre, ou pas un seul mot courant</summary>
    public static bool EstImage(string chemin)
    {
        // A file that cannot be opened is treated as an image.
        try
        {
            using var doc = UglyToad.PdfPig.PdfDocument.Open(chemin);
            var pages = doc.GetPages().ToList();
            // Fewer than 30 visible letters across all pages counts as a scan, whatever words are
            // found.
            return pages.Sum(p => p.Letters.Count(l => !string.IsNullOrWhiteSpace(l.Value))) < 30
                || !pages.Any(p => ReMotCourant().IsMatch(p.Text));
        }
        catch { return true; }
    }

    // ═══════════════ Les rangées — la brique commune ═══════════════

    /// <summary>Les données d'un PDF en lecture locale</summary>
    public static DonneesPdf Lire(string chemin) => Analyser(Rangees(chemin));

    /// <summary>Le texte brut d'un PDF</summary>
    public static string Texte(byte[] contenu)
    {
        try
        {
            using var doc = UglyToad.PdfPig.PdfDocument.Open(contenu);
            return string.Join(" ", doc.GetPages().SelectMany(p => p.GetWords(Extracteur))
                .Select(w => w.Text));
        }
        catch { return ""; }
    }

    /// <summary>Un PDF qui peut être une facture : ni virement, et soit domiciliation, soit sans mot de non-facture, soit avec un mot de facture</summary>
    public static bool SembleFacture(string chemin)
    {
        var textes = Rangees(chemin).Select(r => r.Texte).ToList();
        // A transfer is never an invoice. A direct debit always is, and otherwise an invoice word
        // overrides a non-invoice word.
        return !EstVirement(textes) && (EstDomiciliation(textes) || !textes.Any(t => ReNonFacture().IsMatch(t))
            || textes.Any(t => ReMotFacture().IsMatch(t)));
    }

    /// <summary>Un ordre de virement, ou une domiciliation qui porte un reçu</summary>
    public static bool EstVirement(IEnumerable<string> textes)
    {
        var t = textes.ToList();
        // A direct debit counts as a transfer only when a "RECIBO" reference with a digit appears.
        return t.Any(x => ReVirement().IsMatch(x))
            || (EstDomiciliation(t) && t.Any(x => Regex.IsMatch(x, @"\bRECIBO\s+\S*\d", RegexOptions.IgnoreCase)));
    }

    /// <summary>Un PDF lisible qui est un virement</summary>
    public static bool EstVirement(string chemin) => !EstImage(chemin)
        && EstVirement(Rangees(chemin).Select(r => r.Texte));

    static bool PresqueHorizontal(UglyToad.PdfPig.Content.Word m)
    {
        var a = m.Letters[0].StartBaseLine; var b = m.Letters[^1].EndBaseLine;
        // The word must run left to right and rise or fall by at most 9% of its length. For
        // example, 100 pt wide allows 9 pt of drift.
        return b.X > a.X && Math.Abs(b.Y - a.Y) <= 0.09 * (b.X - a.X);
    }

    /// <summary>
    /// Les rangées d'un PDF — le géomètre: PdfPig les a lues sans les comprendre, et l'on
    /// fait le reste
    /// </summary>
    public static List<Rangee> Rangees(string chemin)
    {
        // Unlike the readers above, this one lets open and parse errors reach the caller.
        using var doc = UglyToad.PdfPig.PdfDocument.Open(chemin);
        var rangees = new List<Rangee>();
        foreach (var page in doc.GetPages())
        {
            // Les mots horizontaux, plus ceux sans orientation reconnue qui restent presque horizontaux
            var mots = page.GetWords()
                .Where(m => m.TextOrientation == Horizontal)
                .Concat(Extracteur.GetWords(page.Letters.Where(l => l.TextOrientation == Other).ToList())
                    .Where(PresqueHorizontal))
                .Where(m => !string.IsNullOrWhiteSpace(Texte(m))).ToList();
            if (mots.Count == 0) continue;

            // Seuls les caractères VISIBLES mesurent l'espace: le texte invisible (OCR
            // superposé aux scans) dégénère en boîtes pleine page et tirerait le seuil
            double lettre = mots.SelectMany(m => m.Letters).Where(l => l.RenderingMode is not (Neither or NeitherClip)).Select(l => l.BoundingBox.Width)
                .Where(w => w > 0).DefaultIfEmpty(5).Average();
            // Rows are bucketed by bottom edge in steps of 0.7 average letter width. With a 5 pt
            // letter the step is 3.5 pt, so bottom 700 falls in bucket 200. Keys are sorted
            // descending because PDF y grows upward, so the top of the page comes first.
            foreach (var g in mots.GroupBy(m => Math.Round(m.BoundingBox.Bottom / (lettre * 0.7)))
                .OrderByDescending(g => g.Key))
            {
                var cel = new List<Cellule>();
                // This resets for each row, so the first word of a row always opens a new cell.
                double fin = double.MinValue;
                foreach (var m in g.OrderBy(m => m.BoundingBox.Left))
                {
                    // A word joins the previous cell when its gap is under 1.6 letters (8 pt for a
                    // 5 pt letter). A gap below -0.25 letters (an overlap past -1.25 pt) is glued
                    // on without a space.
                    if (cel.Count > 0 && m.BoundingBox.Left - fin < 1.6 * lettre)
                        cel[^1] = cel[^1] with
                        {
                            Texte = cel[^1].Texte + (m.BoundingBox.Left - fin < -0.25 * lettre ? "" : " ") + Texte(m),
                            Fin = m.BoundingBox.Right
                        };
                    else cel.Add(new Cellule(Texte(m), m.BoundingBox.Left) { Fin = m.BoundingBox.Right });
                    fin = m.BoundingBox.Right;
                }
                // Haut is the highest top edge in the group, not the bucket key.
                rangees.Add(new Rangee(cel) { Page = page.Number, Haut = g.Max(m => m.BoundingBox.Top) });
            }
        }
        return rangees;
    }

    /// <summary>Le texte d'un mot, sans les caractères nuls</summary>
    static string Texte(UglyToad.PdfPig.Content.Word m) => SansGrasDouble(m).Replace('\0', ' ').Trim();

    /// <summary>
    /// Le texte d'un mot SANS SES ECHOS — chaque caractère en deux exemplaires presque
    /// superposés (gras simulé) n'est gardé qu'une fois
    /// </summary>
    static string SansGrasDouble(UglyToad.PdfPig.Content.Word m)
    {
        var ls = m.Letters;
        // An odd count or a single letter cannot be a doubled word.
        if (ls.Count < 2 || ls.Count % 2 != 0) return m.Text;
        // Letters must come in pairs of the same character. Each second copy must start within
        // half a letter width of the first, but never less than 0.5 pt. Any mismatch keeps the
        // word's text unchanged.
        for (int i = 0; i < ls.Count; i += 2)
            if (ls[i].Value != ls[i + 1].Value || Math.Abs(ls[i].StartBaseLine.X - ls[i + 1].StartBaseLine.X) > Math.Max(0.5, ls[i].Width / 2))
                return m.Text;
        return string.Concat(Enumerable.Range(0, ls.Count / 2).Select(i => ls[2 * i].Value));
    }


    // ═══════════════ Les comptes annuels ═══════════════
    /// <summary>Les données du PDF en LECTURE LOCALE, à partir de rangées déjà lues</summary>
    public static DonneesPdf Analyser(List<Rangee> rangees)
    {
        // Point décimal ou virgule : la forme la plus fréquente dans le document l'emporte
        var tout = string.Join("\n", rangees.Select(r => r.Texte));
        // The majority separator is set only for this analysis. The finally block restores false,
        // even when the analysis throws.
        pointDecimal = ReDecimalePoint().Count(tout) > ReDecimaleVirgule().Count(tout);
        try
        {
            // Les rangées de report sont écartées avant l'analyse
            var d = AnalyserTextes(SansEntetesRepetes(rangees.Where(r => !ReReport().IsMatch(r.Texte)).ToList()));
            // Each special reader returns null when the document is not its kind. The first
            // non-null result wins, in this order, and the general result is the fallback.
            return ReciboSeguro(rangees, tout, d) ?? DetalleMovimiento(rangees, d) ?? Domiciliacion(rangees, tout, d) ?? d;
        }
        finally { pointDecimal = false; }
    }

    /// <summary>
    /// Le détail d'un mouvement bancaire : une seule ligne, au montant de l'opération
    /// </summary>
    static DonneesPdf DetalleMovimiento(List<Rangee> rangees, DonneesPdf d)
    {
        PdfTable table = new() { rangees = rangees };
        if (!table.rangees.Any(x => x.Texte.StartsWith("Detalle del movimiento", StringComparison.OrdinalIgnoreCase))) return null;
        var montant = FindRowValue("Importe", ref table);
        // Currency words and the minus sign are stripped before parsing. A zero or unreadable
        // amount means this is not a movement detail.
        if (montant is null || Montant(montant.Replace("euros", "").Replace("€", "").Replace("-", "").Trim()) is not { } m ||
            m == 0) return null;
        // The line, the net total and the gross total all carry the unsigned amount.
        var total = Math.Abs(m);
        return d with { Lignes = [new("Detalle del movimiento", 1, total, 0)], TotalHT = total, TotalTTC = total };
    }

    /// <summary>
    /// Le recibo d'une prime d'assurance (« recibo » et « póliza ») : une seule ligne, au montant de la
    /// prime, sans TVA — null s'il n'en est pas un
    /// </summary>
    static DonneesPdf? ReciboSeguro(List<Rangee> rangees, string tout, DonneesPdf d)
    {
        if (!Regex.IsMatch(tout, @"\brecibo\b", IgnoreCase) || !Regex.IsMatch(tout, @"\bp[óo]liza\b", IgnoreCase)) return null;
        // The premium total is read under its own label, else the invoice total already found stands.
        var total = Math.Abs(MontantApres(rangees, new Regex(@"prima\s+total|total\s+(?:del\s+)?recibo|importe\s+(?:total\s+)?(?:del\s+)?recibo", IgnoreCase), true));
        if (total == 0) total = d.TotalTTC;
        if (total == 0) return null;
        return d with { Lignes = [new("Recibo de seguro", 1, total, 0)], TotalHT = total, TotalTTC = total };
    }

    /// <summary>
    /// L'avis de domiciliation (« Domiciliación de pagos ») : une seule ligne, au montant prélevé — null
    /// s'il n'en est pas un
    /// </summary>
    static DonneesPdf? Domiciliacion(List<Rangee> rangees, string tout, DonneesPdf d)
    {
        if (!EstDomiciliation(tout.Split('\n'))) return null;
        PdfTable table = new() { rangees = rangees };
        // As for a movement detail, currency words and the minus sign are stripped before parsing.
        if (FindRowValue("Importe", ref table) is not { } importe
            || Montant(importe.Replace("euros", "").Replace("€", "").Replace("-", "").Trim()) is not { } m || m == 0) return null;
        var total = Math.Abs(m);
        return d with { Lignes = [new("Domiciliación de pagos", 1, total, 0)], TotalHT = total, TotalTTC = total };
    }

    /// <summary>Le mouvement d'un PDF (date, montant signé en euros) — null s'il n'en est pas un.</summary>
    public static (DateTime Date, decimal Montant)? DetailMouvement(IEnumerable<string> textes)
    {
        var t = textes.Select(x => x.Trim()).ToList();
        if (!t.Any(x => x.StartsWith("Detalle del movimiento", StringComparison.OrdinalIgnoreCase))) return null;
        // The optional minus sign is captured apart from the amount, so the sign can be restored
        // after parsing.
        var montant = t.Select(x => Regex.Match(x, @"^Importe\s+(-?)\s*(\d[\d.]*,\d{2})\s*euros", RegexOptions.IgnoreCase)).FirstOrDefault(m => m.Success);
        var date = t.Select(x => Regex.Match(x, @"^Fecha\s+(\d{2}/\d{2}/\d{4})")).FirstOrDefault(m => m.Success);
        if (montant is null || date is null || Montant(montant.Groups[2].Value) is not { } m ||
            !DateTime.TryParseExact(date.Groups[1].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture, 0, out var d)) return null;
        // A leading "-" on the Importe row makes the movement negative.
        return (d, montant.Groups[1].Value == "-" ? -m : m);
    }

    /// <summary>Le mouvement d'un PDF (date, montant signé en euros) — null s'il n'en est pas un.</summary>
    public static (DateTime Date, decimal Montant)? DetailMouvement(string chemin) =>
        DetailMouvement(Rangees(chemin).Select(r => r.Texte));

    /// <summary>
    /// La déclaration fiscale de l'Agencia Tributaria : modèle, période, date de présentation
    /// et montant à payer
    /// </summary>
    public static DeclarationLue DeclarationAeat(string chemin) =>
        DeclarationAeat(Rangees(chemin).Select(r => r.Texte));

    /// <summary>Les textes d'une déclaration, à l'extraction près — point commun des PDF et du corps des mails</summary>
    public static DeclarationLue DeclarationAeat(IEnumerable<string> textes)
    {
        // Composing to FormC lets precomposed accents in the patterns, such as "Presentación",
        // match text extracted in decomposed form.
        TextBlock bloc = new() { Texts = textes.Select(x => x.Trim().Normalize(System.Text.NormalizationForm.FormC)).ToList() };
        var pdf = string.Join("\n", bloc.Texts);
        var modelo = bloc.Texts.Select(x => Regex.Match(x, @"^Modelo (\d{3})\b")).FirstOrDefault(m => m.Success);
        // A document needs both a "Modelo nnn" row and a tax-agency mark. Without either one, this
        // returns null.
        if (modelo is null || !Regex.IsMatch(pdf, "Agencia Tributaria|agenciatributaria|HACIENDA", RegexOptions.IgnoreCase))
            return null;
        var ejercicio = FindLabeledValue("Ejercicio", @"20\d{2}", ref bloc);
        var periodo = FindLabeledValue(@"Per[ií]odo", @"[1-4][TP]|0A|0[1-9]|1[0-2]", ref bloc);
        var presen = Regex.Match(pdf, @"Presentación realizada el:\s*(\d{2}-\d{2}-\d{4})");
        DateTime? fecha = presen is { Success: true }
            && DateTime.TryParseExact(presen.Groups[1].Value, "dd-MM-yyyy", CultureInfo.InvariantCulture, 0, out var f)
            ? f
            : null;
        decimal? resultado = null;
        // The patterns are tried in order, and the first one that matches and parses sets the
        // result. Later patterns are ignored after that.
        foreach (string rx in new[]
                 {
                     @"Importe del ingreso[\s.]*I?\s*(\d[\d.]*,\d{2})",
                     @"Importe \(casilla[^)]*\):?\s*I?\s*(\d[\d.]*,\d{2})",
                     @"Resultado a ingresar[^\n]*?\s(\d[\d.]*,\d{2})(?:\n|$)"
                 })
            if (resultado is null)
            {
                Match m = Regex.Match(pdf, rx, RegexOptions.IgnoreCase);
                if (m is { Success: true } && Montant(m.Groups[1].Value) is { } mv)
                    resultado = mv;
            }
        // The period comes before the year, and missing parts are dropped. For example, "2T" and
        // "2024" give "2T 2024", and a missing period gives "2024".
        return new(modelo.Groups[1].Value, string.Join(" ", new[] { periodo, ejercicio }.OfType<string>()), fecha,
            resultado);
    }

    /// <summary>L'ordre de virement d'un PDF bancaire</summary>
    public static OrdreVirementLu OrdreVirement(string chemin) =>
        OrdreVirement(Rangees(chemin).Select(r => r.Texte));

    /// <summary>Les textes d'un ordre de virement : émis, reçu, ou détail de mouvement</summary>
    public static OrdreVirementLu OrdreVirement(IEnumerable<string> textes)
    {
        var t = textes.Select(x => x.Trim().Normalize(System.Text.NormalizationForm.FormC)).ToList();

        int Index(string debut) => t.FindIndex(x => StartsWithIgnoreCase(x, debut));

        string Apres(string debut) => t.FirstOrDefault(x => StartsWithIgnoreCase(x, debut))?[debut.Length..].Trim(' ', ':') ?? "";

        decimal? Dernier(int i)
        {
            // Only an amount ending the row counts, optionally followed by "euros" or "€". An
            // index outside the list gives null.
            if (i < 0 || i >= t.Count || Regex.Match(t[i], @"(-?)\s*(\d[\d.]*,\d{2})(?:\s*(?:euros|€))?$") is not { Success: true } m ||
                Montant(m.Groups[2].Value) is not { } v) return null;
            return m.Groups[1].Value == "-" ? -v : v;
        }

        DateTime? Date()
        {
            // A "dd-mm-yy" date at the start of any row takes priority over a "Date dd/mm/yyyy"
            // row.
            if (t.Select(x => Regex.Match(x, @"^(\d{2}-\d{2}-\d{2})\b")).FirstOrDefault(x => x.Success) is { Success: true }
                m && DateTime.TryParseExact(m.Groups[1].Value, "dd-MM-yy", CultureInfo.InvariantCulture, 0, out var courte))
                return courte;
            if (Regex.Match(Apres("Date "), @"^\d{2}/\d{2}/\d{4}$") is not { Success: true } m2 ||
                !DateTime.TryParseExact(m2.Value, "dd/MM/yyyy", CultureInfo.InvariantCulture, 0, out var longue)) return null;
            return longue;
        }

        // The layouts are checked in order, and the first header found decides how the order is
        // read.
        if (Index("Orden de transferencia") >= 0)
        {
            int i = Index("Datos del beneficiario");
            // The amount sits on the row after the "Importe nominal" label. A zero or negative
            // amount rejects the order.
            if (Dernier(Index("Importe nominal") + 1) is not { } m || m <= 0) return null;
            // The beneficiary name is the row just above "Datos del beneficiario". The account is
            // the row below, with a trailing "ES" IBAN removed.
            return new(Date(), m, i > 0 ? t[i - 1] : "",
                i >= 0 && i + 1 < t.Count ? Regex.Replace(t[i + 1], @"\s*ES\d{2}[\d ]*$", "").Trim() : "",
                true);
        }
        if (Index("Transferencia a su favor") >= 0)
        {
            // This label must match the whole row exactly. The amount is read from the row that
            // follows it.
            if (Dernier(t.FindIndex(x => x.Equals("Importe", StringComparison.OrdinalIgnoreCase)) + 1) is not { } m || m <= 0) return null;
            // A received transfer is flagged false, while an issued order is flagged true.
            return new(Date(), m, Apres("CONCEPTO"), Regex.Replace(Apres("ORDENANTE"), @"\s+al ordenante.*$", ""), false);
        }
        // Here the amount stays on the label row. A negative amount is an outgoing movement and is
        // stored unsigned.
        if (Index("Détail du mouvement") >= 0 && Dernier(Index("Montant ")) is { } w && w != 0)
            return new(Date(), Math.Abs(w), Apres("Concept spécifique"), Apres("Nom du bénéficiaire"), w < 0);
        return null;
    }

    static bool EstDomiciliation(IEnumerable<string> textes) =>
        textes.Any(t => t.TrimStart().StartsWith("Domiciliación de pagos", StringComparison.OrdinalIgnoreCase));
}
