using System.Globalization;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;

namespace DravoVik.Lecture;

/// <summary>
/// Lecture LOCALE des justificatifs (PdfPig + reconnaissance de texte locale ocrmypdf). Aucune donnée ne quitte la machine.
/// </summary>
public static partial class LecturePdfLocale
{
    private const RegexOptions DefaultRegexOptions = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

    /// <summary>Taux patronal appliqué à la base de cotisation pour estimer le coût employeur.</summary>
    private const decimal TauxPatronal = 0.323m;

    private static readonly NearestNeighbourWordExtractor Extracteur = NearestNeighbourWordExtractor.Instance;

    [ThreadStatic]
    private static bool pointDecimal;

    private static readonly HashSet<string> MotsCommuns = [];

    public const string LibelleSynthese = "Montant de la facture (détail non lu automatiquement)";
    public const string LibelleEcart = "Écart avec le total de la facture (ligne non lue ou remise)";

    private static readonly decimal[] TauxEspagnols = [0.31m];
    private static readonly decimal[] TauxUsuels = [
        0.000m, 0.004m, 0.008m, 0.017m, 0.020m, 0.046m, 0.050m, 0.055m, 0.060m, 0.063m, 0.069m, 0.124m, 0.130m,
        .. TauxEspagnols ];

    public static async Task<DonneesBulletin> LireBulletin(string chemin)
    {
        // Text PDFs are read directly. Images go through the local OCR first, which returns null
        // when the tool is absent.
        if (!EstImage(chemin)) return await Task.Run(() => AnalyserBulletin(Rangees(chemin)));
        string? texte = await OcrLocal.Convertir(chemin, false, false);
        if (texte == null)
            throw new InvalidOperationException("Ce bulletin est une image (scan) et la reconnaissance de texte locale (ocrmypdf) n'est pas installée : saisissez les montants à la main.");
        try
        {
            return await Task.Run(() => AnalyserBulletin(Rangees(texte)));
        }
        finally
        {
            // The OCR output is deleted even if the analysis throws.
            File.Delete(texte);
        }
    }

    public static bool EstBulletin(List<Rangee> rangees)
    {
        List<string> textes = rangees.Select(r => r.Texte).ToList();
        // A document counts as a payslip only if it has a net or column heading, a gross, earnings
        // or deductions label, and a worker or affiliation label.
        return textes.Any(t => ReNet().IsMatch(t) || ReColonnesBulletin().IsMatch(t))
            && textes.Any(t => ReMotDevengos().IsMatch(t) || ReBrut().IsMatch(t) || ReRetenues().IsMatch(t))
            && textes.Any(t => ReAfiliacion().IsMatch(t) || ReTrabajador().IsMatch(t));
    }

    public static DonneesBulletin AnalyserBulletin(List<Rangee> rangees)
    {
        List<string> textes = rangees.Select(r => r.Texte).ToList();
        (decimal brutEncadre, decimal retenuesEncadrees) = TotauxEncadres(rangees);
        decimal brut = brutEncadre != 0 ? brutEncadre : MontantApres(rangees, ReBrut(), false);
        decimal retenues = retenuesEncadrees != 0 ? retenuesEncadrees : MontantApres(rangees, ReRetenues(), false);
        decimal net = MontantApres(rangees, ReNet(), false);
        // As a fallback, the last positive cell made of an amount followed by "€" is taken. A ":"
        // is read as a decimal point.
        if (net == 0)
            net = rangees.SelectMany(r => r.Cellules).Where(c => ReEuros().IsMatch(c.Texte))
                .Select(c => Montant(c.Texte.Replace(":", "."))).LastOrDefault(v => v > 0) ?? 0;
        // The net is derived only when both the gross and the deductions are known.
        if (net == 0 && brut != 0 && retenues != 0) net = brut - retenues;
        decimal irpf = MontantApres(rangees, ReIrpf(), true);
        (decimal coutEmpresa, bool coutReconstitue) = CoutEmpresa(textes, brut, BaseCotisation(rangees));
        // When an employer cost is known, the employer contributions are that cost minus the
        // gross. Otherwise they are read under their own label.
        decimal patronales = coutEmpresa > 0 ? coutEmpresa - brut : MontantApres(rangees, RePatronales(), true);
        // Candidates containing digits, a colon, a degree or ordinal sign, or the affiliation
        // label are rejected as not being a name.
        string nom = Valeur(rangees, ReTrabajador(), t => !t.Any(char.IsDigit) && !t.Contains(':') && t.Any(char.IsLetter)
            && !ReAfiliacion().IsMatch(t) && !t.Contains('°') && !t.Contains('º') ? t : null) ?? "";
        // Letters O and o are turned into zeros before the digits are kept. Fewer than 10 digits
        // rejects the candidate.
        string affiliation = Valeur(rangees, ReAfiliacion(), t => t.Count(char.IsDigit) < 10 ? null
            : new string(t.Replace('O', '0').Replace('o', '0').Where(char.IsDigit).ToArray())) ?? "";
        // A candidate with fewer than 7 digits or more than 16 characters is rejected. Spaces and
        // edge dashes are removed.
        string dni = Valeur(rangees, ReDni(), t => t.Count(char.IsDigit) < 7 || t.Length > 16 ? null : t.Replace(" ", "").Trim('-')) ?? "";
        string? anciennete = Valeur(rangees, ReAnciennete(), PremiereDate);
        return new DonneesBulletin(Periode(rangees, textes), brut, retenues, irpf, net, patronales, string.Join("\n", textes),
            NomSalarie(nom), dni, affiliation,
            DateTime.TryParse(anciennete, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime debut) ? debut : null,
            coutEmpresa, textes.Any(t => RePagaExtra().IsMatch(t)), coutReconstitue);
    }

    /// <summary>
    /// The name is title-cased with Spanish rules, and commas are normalised to ", ".
    /// </summary>
    private static string NomSalarie(string t) =>
        ReVirgule().Replace(CultureInfo.GetCultureInfo("es-ES").TextInfo.ToTitleCase(t.Trim().ToLowerInvariant()), ", ");

    /// <summary>Totaux « devengos » et « descuentos » lus dans le cadre du bulletin, sous leurs libellés.</summary>
    private static (decimal Brut, decimal Retenues) TotauxEncadres(List<Rangee> rangees)
    {
        for (int i = 0; i < rangees.Count; i++)
        {
            // L'en-tête doit être seul dans sa cellule :
            // une phrase juridique « ... en total devengos y deducciones aportados ... » n'en est pas un.
            Cellule? entete = rangees[i].Cellules.FirstOrDefault(c => ReDevengos().IsMatch(c.Texte));
            if (entete == null) continue;
            // Le bloc encadré s'étend sur quelques rangées : on examine les voisines de l'en-tête, et les montants
            // sont lus dans les trois rangées qui suivent, sous chaque libellé.
            foreach (int decalage in new[] { i, i - 1, i + 1 })
            {
                // lo and hi bound the rows spanned by the header and the label, in whichever order
                // they appear.
                int lo = Math.Min(i, decalage), hi = Math.Max(i, decalage);
                // Both the row above the block (lo - 1) and the row after it (hi + 1) must exist.
                // Otherwise the label check and the amount reading would go out of the list.
                if (lo < 1 || hi + 1 >= rangees.Count) continue;
                Cellule? libelle = rangees[decalage].Cellules.FirstOrDefault(c => ReDescuentos().IsMatch(c.Texte));
                // The "Total" test on the row just above the block rejects "descuentos" labels
                // found outside the framed totals.
                if (libelle == null || !rangees[lo - 1].Texte.Contains("Total", StringComparison.OrdinalIgnoreCase)) continue;
                return (Sous(entete), Sous(libelle));
                // Amounts are taken from the cells of the next three rows whose X lies within 40
                // units of the label. This keeps the gross and deductions columns apart.
                decimal Sous(Cellule libelle) => rangees.Skip(hi + 1).Take(3).SelectMany(r => r.Cellules)
                    .Where(c => Math.Abs(c.X - libelle.X) <= 40).Select(c => Montant(c.Texte)).FirstOrDefault(v => v.HasValue) ?? 0;
            }
        }
        return (0, 0);
    }

    /// <summary>Coût employeur (« coste empresa ») ; le booléen indique un montant reconstitué depuis une lecture douteuse.</summary>
    private static (decimal Cout, bool Reconstitue) CoutEmpresa(List<string> textes, decimal brut, decimal baseCotisation)
    {
        // Without a positive gross, the plausibility range is empty, so no cost is sought.
        if (brut <= 0) return (0, false);
        Match? m = textes.Select(t => ReCoste().Match(t)).FirstOrDefault(m => m.Success);
        if (m == null) return (0, false);
        string chaine = ReChiffres().Match(m.Groups[1].Value.Replace(" ", "")).Value;
        // A value read as-is that is above the gross and at most double the gross is kept without
        // reconstruction.
        if (Montant(chaine) is { } osee && vraisemblable(osee)) return (osee, false);

        // L'OCR peut perdre la virgule ou insérer un chiffre parasite dans le champ encadré. On reconstitue donc
        // le montant depuis les chiffres lus et, à défaut, on retient la variante privée d'un chiffre la plus proche
        // du coût attendu (brut + base × taux patronal), si elle en est très proche.
        string chiffres = new(chaine.Where(char.IsDigit).ToArray());
        // Keeps only the digits and reads the last two as cents, so a dropped decimal comma is
        // restored. For example, "264660" becomes 2646.60.
        decimal ocr = decimal.TryParse(chiffres, out decimal nombre) ? nombre / 100 : 0;
        if (vraisemblable(ocr)) return (ocr, false);
        if (baseCotisation <= 0) return (0, false);                               // sans la base, pas de solution fiable
        decimal attendu = brut + baseCotisation * TauxPatronal;
        // Each candidate drops one digit before applying the same cents reading. This targets a
        // single spurious digit added by the OCR.
        decimal sansChiffre(int n) => decimal.TryParse(chiffres.Remove(n, 1), out decimal v) ? v / 100 : 0;
        decimal trouve = Enumerable.Range(0, chiffres.Length).Select(sansChiffre).Where(vraisemblable)
            .OrderBy(v => Math.Abs(v - attendu)).FirstOrDefault();
        // The accepted deviation is 1 % of the contribution base. With a gross of 2000 and a base
        // of 2000, the expected value is 2000 + 2000 × 0.323 = 2646. If the digits read are
        // "2646600", the direct reading of 26466.00 is above double the gross, but dropping one
        // digit gives "264600" = 2646.00. That is within 20 of the expected value, so it is
        // returned with the flag set.
        return (trouve > 0 && Math.Abs(trouve - attendu) <= baseCotisation * 0.01m) ? (trouve, true) : (0, false);

        // Un coût employeur dépasse le brut sans en atteindre le double.
        bool vraisemblable(decimal montant) => montant > brut && montant <= brut * 2;
    }
    [GeneratedRegex(@"coste\s+(?:de\s+)?(?:la\s+)?empresa\s*:?\s*(.*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReCoste();

    /// <summary>Base de cotisation : montant de la rangée « Total » en marge gauche.</summary>
    private static decimal BaseCotisation(List<Rangee> rangees) =>
        rangees.Where(r => r.Cellules.Count >= 2 && r.Cellules[0].X < 60 && r.Cellules[0].Texte.Trim() == "Total")
               .Select(r => Montant(r.Cellules[1].Texte)).FirstOrDefault(v => v > 0) ?? 0;

    private static DateTime? Periode(List<Rangee> rangees, List<string> textes)
    {
        // For a range written "X al Y", the first date after the last "al" is preferred, which is
        // the end of the period.
        if (Valeur(rangees, RePeriode(), t => { string[] p = ReAu().Split(t); return PremiereDate(p[^1]) ?? PremiereDate(t); }) is { } ligne) return ParseFirstOfMonth(ligne);
        foreach (string t in textes)
        {
            Match m = ReMoisAnnee().Match(t.ToLowerInvariant());
            // The month is matched on its first three letters, "set" (setiembre) read as "sep".
            // The index 0 to 11 gives months 1 to 12, and the day is always 1.
            if (m.Success && Mois.FindIndex(x => x.StartsWith(m.Groups[1].Value[..3].Replace("set", "sep"))) is var i && i >= 0) return new DateTime(int.Parse(m.Groups[2].Value), i % 12 + 1, 1);
        }
        // The last resort is the first date found anywhere in the text.
        return ParseFirstOfMonth(textes.Select(PremiereDate).FirstOrDefault(d => d != null));
    }
    /// <summary>Mois du bulletin espagnol, pour ramener le libellé de période à une date de paie.</summary>
    private static readonly List<string> Mois = ["enero","febrero","marzo","abril","mayo","junio","julio","agosto","septiembre","octubre","noviembre","diciembre"];
    private static decimal MontantApres(List<Rangee> rangees, Regex libelle, bool dernier)
    {
        foreach (Rangee r in rangees) for (int k = 0; k < r.Cellules.Count; k++)
        {
            Match m;
            if (!(m = libelle.Match(r.Cellules[k].Texte)).Success) continue;
            // The remainder of the label's own cell is searched first, because some layouts put
            // the amount in the same cell as the label.
            string[] suivants = [r.Cellules[k].Texte[(m.Index + m.Length)..], .. r.Cellules.Skip(k + 1).Select(c => c.Texte)];
            // Percentages are blanked out beforehand, so a rate such as "15,00 %" is not taken for
            // an amount. Zeros are also dropped.
            List<decimal> montants = suivants.SelectMany(t => ReMontant().Matches(RePourcentage().Replace(t, " "))
                .Select(x => Montant(x.Value))).OfType<decimal>().Where(v => v != 0).ToList();
            // When dernier is set, the last amount of the row is returned, which suits lines where
            // a base or rate comes before the amount. Otherwise the first amount is returned.
            if (montants.Count > 0) return dernier ? montants[^1] : montants[0];
            // When the row holds no amount, the value is looked up elsewhere through Valeur. It is
            // re-parsed with the invariant culture because it was formatted that way.
            if (Valeur(rangees, libelle, t => Montant(t)?.ToString(CultureInfo.InvariantCulture)) is { } v) return decimal.Parse(v, CultureInfo.InvariantCulture);
        }
        return 0;
    }
    /// <summary>Le premier montant non nul qui suit le libellé sur une ligne de texte ; 0 s'il n'y en a pas.</summary>
    private static decimal MontantApres(string texte, Regex libelle) => MontantApres([new Rangee([new Cellule(texte, 0)])], libelle, false);

    /// <summary>Le montant d'une rangée « TOTAL … » dont le libellé et le montant sont dans deux cellules ; 0 sans montant.</summary>
    private static decimal MontantDuTotal(Rangee r) => MontantApres([r], ReTotal(), true);

    /// <summary>
    /// Un montant, en virgule ou en point décimal, avec ou sans séparateur de milliers (point, virgule ou
    /// espace par groupes de trois) ; null si le texte n'est pas un nombre.
    /// </summary>
    private static decimal? Montant(string texte)
    {
        Match m = ReNombre().Match(texte);
        if (!m.Success) return null;
        string chiffres = m.Groups[2].Value, entier = chiffres, decimales = "";
        // The last separator is the decimal mark when it appears once and is not followed by exactly
        // three digits: "12,50", "1234.56", "1.234,56". Three digits are ambiguous: "1.234" is a
        // thousand unless the document writes its decimals with a point (pointDecimal), and the
        // other mark standing before it ("1.234,567") makes it decimal anyway.
        int k = chiffres.LastIndexOfAny(['.', ',']);
        if (k >= 0 && chiffres.Count(c => c == chiffres[k]) == 1
            && (chiffres.Length - k - 1 != 3 || chiffres[k] == (pointDecimal ? '.' : ',') || chiffres.IndexOf(chiffres[k] == '.' ? ',' : '.') >= 0))
            (entier, decimales) = (chiffres[..k], chiffres[(k + 1)..]);
        // What is left is digits, in groups of three behind a single kind of thousands separator:
        // "2 3 4" is not a number.
        string[] groupes = entier.Split('.', ',', ' ');
        if (!decimales.All(char.IsDigit) || entier.Where(c => !char.IsDigit(c)).Distinct().Count() > 1
            || groupes.Length > 1 && (groupes[0].Length is 0 or > 3 || groupes.Skip(1).Any(g => g.Length != 3)))
            return null;
        decimal v = decimal.Parse(string.Concat(groupes) + (decimales == "" ? "" : "." + decimales), CultureInfo.InvariantCulture);
        return m.Groups[1].Value == "-" ? -v : v;
    }
    [GeneratedRegex(@"^\s*(-?)\s*(\d[\d., ]*\d|\d)\s*(?:€|EUR)?\s*$")]
    private static partial Regex ReNombre();
    /// <summary>
    /// Montants dans un texte libre : signe facultatif, milliers par groupes de trois, décimales
    /// facultatives ; jamais pris au milieu d'une suite de chiffres.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.,])-?(?:\d{1,3}(?:[., ]\d{3})+|\d+)(?:[.,]\d{1,2})?(?!\d)")]
    private static partial Regex ReMontant();
    /// <summary>Un pourcentage ; le groupe 1 est le nombre qui précède « % ».</summary>
    [GeneratedRegex(@"(\d{1,3}(?:[.,]\d{1,2})?)\s*%")]
    private static partial Regex RePourcent();
    [GeneratedRegex(@"\d\.\d{2}(?!\d)")]
    private static partial Regex ReDecimalePoint();
    [GeneratedRegex(@"\d,\d{2}(?!\d)")]
    private static partial Regex ReDecimaleVirgule();
    [GeneratedRegex(@"total\s+devengado|total\s+devengos|salario\s+bruto|total\s+bruto|\bbrut\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReBrut();
    [GeneratedRegex(@"^\s*devengos\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDevengos();
    [GeneratedRegex(@"\bdeveng(?:os|ado)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReMotDevengos();
    [GeneratedRegex(@"\bdevengos\b.*\bdescuentos\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReColonnesBulletin();
    [GeneratedRegex(@"^\s*descuentos\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDescuentos();

    [GeneratedRegex(@"trabajador", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReTrabajador();
    [GeneratedRegex(@"afiliaci[oó]n", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReAfiliacion();
    [GeneratedRegex(@"^\s*(?:dni|nie|d\.n\.i\.)\s*:?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDni();
    [GeneratedRegex(@"antig[uü]edad", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReAnciennete();
    [GeneratedRegex(@"\s*,\s*")]
    private static partial Regex ReVirgule();
    [GeneratedRegex(@"\d[\d.,]*")]
    private static partial Regex ReChiffres();
    [GeneratedRegex(@"total\s+(?:a\s+)?deduc(?:ir|ciones)|total\s+retenciones", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReRetenues();
    [GeneratedRegex(@"l[ií]quid[oe]\s+(?:total\s+)?a\s+percibir|neto\s+a\s+percibir|total\s+a\s+percibir|l[ií]quid[oe]\s+total|net\s+[àa]\s+payer", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReNet();
    [GeneratedRegex(@"^\s*\d[\d.,:]*\s*€\s*$")]
    private static partial Regex ReEuros();
    [GeneratedRegex(@"\bal\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReAu();
    [GeneratedRegex(@"paga\s+(?:extra|verano|navidad|de\s+(?:verano|navidad|junio|diciembre|beneficios))", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RePagaExtra();
    [GeneratedRegex(@"\bi\.?\s?r\.?\s?p\.?\s?f\b|impuesto\s+sobre\s+la\s+renta", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReIrpf();
    [GeneratedRegex(@"total\s+aportaci[oó]n|aportaci[oó]n\s+(?:de\s+la\s+)?empresa|coste?\s+(?:de\s+)?(?:la\s+)?seguridad\s+social\s+empresa", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RePatronales();
    [GeneratedRegex(@"peri[oó]do|liquidaci[oó]n", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RePeriode();
    [GeneratedRegex(@"\b(enero|febrero|marzo|abril|mayo|junio|julio|agosto|septiembre|setiembre|octubre|noviembre|diciembre)\b\D{0,6}(20\d\d)")]
    private static partial Regex ReMoisAnnee();
    [GeneratedRegex(@"-?\d+(?:[.,]\d+)?\s*%")]
    private static partial Regex RePourcentage();
}
