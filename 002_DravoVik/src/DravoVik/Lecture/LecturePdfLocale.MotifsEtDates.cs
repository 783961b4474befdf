using System.Globalization;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.ReadingOrderDetector;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace DravoVik.Lecture;

public static partial class LecturePdfLocale
{
    // En-tête de colonne de numéro de ligne ("n°", "Nº", "#", "Línea").
    [GeneratedRegex(@"^(?:n\s?[°ºo]\.?|#|l[íi]n(?:ea)?\.?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReColonneNumero();

    /// <summary>
    /// Words that mark a billing document, including credit notes, quotes and delivery notes.
    /// </summary>
    [GeneratedRegex("factura|facture|invoice|rechnung|ticket|recibo|abono|avoir|devis|presupuesto|albar[aá]n", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReMotFacture();

    // Ordre de virement / ajustement de carte ("Orden de transferencia",
    // "Justificante de la transferencia", "AJUSTE TARJETA") : ce ne sont PAS
    // des factures.
    [GeneratedRegex(@"orden\s+de\s+transferencia|has\s+hecho\s+la\s+transferencia|justificante\s+de\s+(?:la\s+)?transferencia|ajuste\s+tarjeta", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReVirement();

    /// <summary>
    /// Words common on invoices in any of the supported languages.
    /// </summary>
    [GeneratedRegex("total|iva|tva|factura|facture|invoice|fecha|importe|cliente|ticket|recibo|precio|cantidad", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReMotCourant();

    /// <summary>
    /// Case-sensitive: only "EUR" in capitals counts, "eur" inside words does not.
    /// </summary>
    [GeneratedRegex(@"€|\bEUR\b")]
    private static partial Regex ReEuro();

    [GeneratedRegex(@"US\$|\$|£|\b(?:USD|GBP)\b")]
    private static partial Regex ReSymboleDevise();

    /// <summary>
    /// The cents must not be followed by another digit, so only amounts with exactly two decimals
    /// count as dollar amounts.
    /// </summary>
    [GeneratedRegex(@"\$\s?\d+[.,]\d{2}(?!\d)|\d[.,]\d{2}\s?\$|\bUSD\b")]
    private static partial Regex ReDollar();

    // Reports de fin de page d'un tableau multi-pages : la valeur rapportée
    // ("Suma y sigue", "A reporter", "Report à nouveau", "Carried forward")
    // n'appartient à aucune colonne de données et dupliquerait le montant de
    // la page suivante s'il atteignait le corps extrait.
    [GeneratedRegex(@"\b(?:suma\s+y\s+sigue|suma\s+anterior|a\s+reporter|report\s+[àa]\s+nouveau|carried\s+forward)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReReport();

    /// <summary>
    /// Same shape as the dollar pattern, applied to pounds.
    /// </summary>
    [GeneratedRegex(@"£\s?\d+[.,]\d{2}(?!\d)|\d[.,]\d{2}\s?£|\bGBP\b")]
    private static partial Regex ReLivre();

    // Libellés de remise/rabais dans les totaux d'une facture (ex.
    // "PROMO 5%", "Descuento :", "Réduction").
    [GeneratedRegex(@"\b(?:promo\w*|discount|descuento|dto\.|remise|rabais|r[ée]duction|bonificaci[oó]n)\b|\boff\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReRemiseTotaux();

    // Mentions d'autoliquidation : "Reverse charge", "Inversión del sujeto
    // pasivo", "Autoliquidation".
    [GeneratedRegex(@"reverse\s+charge|inversi[oó]n\s+del\s+sujeto\s+pasivo|autoliquidation", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReAutoliquidation();

    // En-têtes de formulaires fiscaux (Modelo 130/303/390, Agencia
    // Tributaria, autoliquidación, déclaration informative/trimestrielle/
    // annuelle) et de relevés de compte (extracto de cuenta, relevé de
    // compte) : ce ne sont pas des factures.
    [GeneratedRegex(@"modelo\s*\d{3}|agencia\s+tributaria|autoliquidaci[oó]n|declaraci[oó]n\s+(?:informativa|trimestral|anual)|extracto\s+de\s+cuenta|relev[ée]\s+de\s+compte", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReNonFacture();

    // Quantité suivie de son unité seule ("1 unidad", "40 uds", "3 pcs").
    [GeneratedRegex(@"^(\d+(?:[.,]\d+)?)\s*(?:unidad(?:es)?|unid\.?|uds?\.?|u\.|pcs?|pzas?\.?|unit[ée]s?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReQuantiteUnite();

    // Ligne dont la première cellule commence par un libellé de l'en-tête ou
    // d'un champ structuré ("Factura 11 30/6/2026", "Precio 9,56", "de la
    // compra", "Protección antifraude"), jamais un nom de vendeur.
    [GeneratedRegex(@"^\s*(?:factura|facture|invoice|ref\.?\s|r[ée]f[ée]rence|proveedor|fournisseur|precio|prix|veri\*?factu|d[ée]tails?|protecci|de\s|del\s|du\s|des\s|pour\s|para\s|total|importe|montant|fecha|date)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDebutNonNom();

    // Ligne ne portant qu'une ville (éventuellement suivie de la province
    // entre parenthèses, ex. "Alicante(Alacant)") ou un nom de pays.
    [GeneratedRegex(@"^(?:alicante|alacant|valencia|val[eè]ncia|madrid|barcelona|murcia|castell[oó]n|castell[oó]|espa[ñn]a|spain|espagne|france|ondara|j[aá]vea|x[aà]bia|d[eé]nia|benissa|teulada|calpe|calp|gata|pedreguer|gandia|alcoy|elche|benidorm)(?:\(.*\))?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReLieu();

    // Montant dont le séparateur décimal est une virgule suivie d'un
    // chiffre ("34,37", "0,00").
    [GeneratedRegex(@",\s*\d")]
    private static partial Regex ReDigitApresVirgule();

    /// <summary>
    /// Matches a legal-form suffix read with "5" in place of "S" (e.g. ", 5.L.U."), anchored at the
    /// end so only a trailing suffix is removed.
    /// </summary>
    [GeneratedRegex(@"\s*,?\s*5\s*\.?\s*s\s*\.?\s*l\s*\.?\s*(u\s*\.?)?[\s.]*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReFormeOcr();

    [GeneratedRegex(@"(?:www\.|@)([a-z0-9][a-z0-9\-]{2,40}\.(?:com|es|fr|de|eu|net|org|it|pt|shop|store))\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDomaine();

    /// <summary>
    /// Shared mail and platform domains say nothing about the seller, so a domain starting with one
    /// of these is not used as the seller's name.
    /// </summary>
    [GeneratedRegex(@"^(?:gmail|hotmail|outlook|yahoo|icloud|live|msn|orange|wanadoo|free|telefonica|movistar|amazon|paypal|google|apple|microsoft|tcpdf)\.", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReMessagerie();

    /// <summary>
    /// Whole-line match only: a line that is just a section heading or field label is not a seller
    /// name.
    /// </summary>
    [GeneratedRegex(@"^(?:de|del|da|from|to|vendedor|vendeur|seller|factura(?:\s+de)?|facture|invoice|proteccion|protecci[óo]n|cliente?|entrega|env[ií]o|destinatario|datos|informaci[óo]n|summary|resumen|order\s+summary)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReMotNonNom();

    // Libellé de conditions de paiement ("Método de pago", "Mode de
    // paiement", "Payment terms").
    [GeneratedRegex(@"m[ée]todo\s+de\s+pago|forma\s+de\s+pago|condiciones\s+de\s+pago|conditions?\s+de\s+(?:paiement|r[èe]glement)|mode\s+de\s+(?:paiement|r[èe]glement)|payment\s+(?:terms|method)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReLibelleConditions();

    /// <summary>
    /// The lookahead first requires 15 to 34 letters or digits, each optionally followed by one
    /// space, so short number runs after a country prefix are not taken as account numbers.
    /// </summary>
    [GeneratedRegex(@"\b(?=(?:[A-Z0-9]\s?){15,34}\b)(?:ES|FR|DE|IT|PT|BE|NL|LU|GB|IE|CH|AD|AT|MC)\d{2}(?:\s?[A-Z]{4})?(?:\s?\d{1,4}){3,8}\b")]
    private static partial Regex ReIban();

    /// <summary>
    /// Covers "4 de enero de 2024" and "4 janv. 2024"; group 2 is the month word, left to the
    /// caller to resolve.
    /// </summary>
    [GeneratedRegex(@"\b(\d{1,2})\s+(?:de\s+)?([a-zéû]{3,10})\.?,?\s+(?:de\s+)?(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDateLettres();

    /// <summary>
    /// Covers "January 4, 2024"; the comma after the day is required.
    /// </summary>
    [GeneratedRegex(@"\b([a-z]{3,9})\.?\s+(\d{1,2}),\s*(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReDateAnglaise();

    // "4 enero 2024", "viernes 08 de mayo" : libellé de jour facultatif puis
    // date français/espagnol.
    [GeneratedRegex(@"^\W*(?:[a-zé]+,?\s+)?(\d{1,2})\s+(?:de\s+)?([a-zéû]{3,10})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReJourMois();

    /// <summary>
    /// The lazy 3 to 5 characters let digits misread as "l", "I", "|" or "¡" stand in for slashes,
    /// e.g. "01l022024" gives day-month "01l02" and year "2024".
    /// </summary>
    [GeneratedRegex(@"^\W*([0-3][\d/lI|¡]{3,5}?)(20\d{2})(?!\d)")]
    private static partial Regex ReChiffresDate();

    /// <summary>
    /// Slashes may be read as "1", "l", "I", "|" or "¡"; the digit lookarounds keep a date from
    /// being cut out of a longer number.
    /// </summary>
    [GeneratedRegex(@"(?<!\d)([0-3]\d)[/1lI|¡](\d{2})[/1lI|¡](20\d{2})(?!\d)")]
    private static partial Regex ReDateOcr();

    // "Fecha: 2024" (année seule d'une ligne "Fecha:"), jamais l'année d'une
    // date complète comme "??/02/2024".
    [GeneratedRegex(@"\b(?:fecha|date)\s*:?\s*(20\d{2})\b(?![/.\-]\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReAnneeSeule();

    // "15/03/2024", "15-03-24", "15.03.2024" : jour, mois, année.
    [GeneratedRegex(@"(?<!\d)(\d{1,2})[/.\-](\d{1,2})[/.\-](\d{4}|\d{2})(?!\d)")]
    private static partial Regex ReDateChiffres();

    // "2024-03-15" : date ISO.
    [GeneratedRegex(@"(?<!\d)(20\d{2}|19\d{2})-(\d{2})-(\d{2})(?!\d)")]
    private static partial Regex ReDateIso();

    // Date suivie d'une heure, telle que l'en-tête d'impression d'un navigateur ("15/03/2024, 10:42").
    [GeneratedRegex(@"\b\d{1,2}/\d{1,2}/\d{2,4},?\s+\d{1,2}:\d{2}\b")]
    private static partial Regex ReDateHeure();

    // En-tête ou pied d'impression d'un navigateur : une adresse web, ou un compteur de pages "1/2" en fin de ligne.
    [GeneratedRegex(@"https?://|about:blank|(?:^|\s)\d{1,3}/\d{1,3}\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReImpressionWeb();

    /// <summary>Débuts des noms de mois en espagnol, français et anglais ("juin" et "juil" avant "jun" et "jul").</summary>
    private static readonly (string Debut, int Mois)[] DebutsMois =
    [
        ("ene", 1), ("jan", 1), ("feb", 2), ("fév", 2), ("fev", 2), ("mar", 3), ("abr", 4), ("avr", 4), ("apr", 4),
        ("may", 5), ("mai", 5), ("juin", 6), ("juil", 7), ("jun", 6), ("jul", 7), ("ago", 8), ("aoû", 8), ("aou", 8),
        ("aug", 8), ("sep", 9), ("set", 9), ("oct", 10), ("nov", 11), ("dic", 12), ("déc", 12), ("dec", 12),
    ];

    private static int MoisNomme(string mot) =>
        DebutsMois.FirstOrDefault(d => mot.ToLowerInvariant().StartsWith(d.Debut)).Mois;

    /// <summary>La date ISO "aaaa-mm-jj", ou null si elle n'existe pas ; une année sur deux chiffres est de ce siècle.</summary>
    private static string? Iso(int annee, int mois, int jour)
    {
        if (annee < 100) annee += 2000;
        return mois is >= 1 and <= 12 && annee is >= 1900 and <= 2100 && jour >= 1 && jour <= DateTime.DaysInMonth(annee, mois)
            ? $"{annee:D4}-{mois:D2}-{jour:D2}" : null;
    }

    /// <summary>La première date valide du texte, en chiffres ou en lettres, en ISO "aaaa-mm-jj" ; null sans date.</summary>
    private static string? PremiereDate(string texte)
    {
        static int N(Match m, int g) => int.Parse(m.Groups[g].Value);
        return ReDateChiffres().Matches(texte).Select(m => (m.Index, Date: Iso(N(m, 3), N(m, 2), N(m, 1))))
            .Concat(ReDateIso().Matches(texte).Select(m => (m.Index, Date: Iso(N(m, 1), N(m, 2), N(m, 3)))))
            .Concat(ReDateLettres().Matches(texte).Select(m => (m.Index, Date: Iso(N(m, 3), MoisNomme(m.Groups[2].Value), N(m, 1)))))
            .Concat(ReDateAnglaise().Matches(texte).Select(m => (m.Index, Date: Iso(N(m, 3), MoisNomme(m.Groups[1].Value), N(m, 2)))))
            .Where(d => d.Date != null).OrderBy(d => d.Index).Select(d => d.Date).FirstOrDefault();
    }

    /// <summary>La première date qui suit le libellé sur sa ligne, sinon sur l'une des deux lignes suivantes.</summary>
    private static string? DateApres(List<string> textes, Regex libelle)
    {
        for (int i = 0; i < textes.Count; i++)
            if (libelle.Match(textes[i]) is { Success: true } m
                && (PremiereDate(textes[i][(m.Index + m.Length)..]) ?? textes.Skip(i + 1).Take(2).Select(PremiereDate).FirstOrDefault(d => d != null)) is { } date)
                return date;
        return null;
    }

    /// <summary>Une date écrite sans année ("viernes 08 de mayo"), l'année venant d'une ligne "Fecha: 2024".</summary>
    private static string? DateSansAnnee(List<string> textes)
    {
        var annee = textes.Select(t => ReAnneeSeule().Match(t)).FirstOrDefault(m => m.Success);
        if (annee is null) return null;
        return textes.Select(t => ReJourMois().Match(t)).Where(m => m.Success)
            .Select(m => Iso(int.Parse(annee.Groups[1].Value), MoisNomme(m.Groups[2].Value), int.Parse(m.Groups[1].Value)))
            .FirstOrDefault(d => d != null);
    }

    /// <summary>Sur une ligne de libellé de date, une date dont l'OCR a mal lu les barres ("01l022024").</summary>
    private static string? DateOcrLibelle(string texte)
    {
        if (ReLibelleDate().Match(texte) is not { Success: true } l
            || ReChiffresDate().Match(texte[(l.Index + l.Length)..]) is not { Success: true } m) return null;
        string[] p = m.Groups[1].Value.Split(['/', 'l', 'I', '|', '¡'], StringSplitOptions.RemoveEmptyEntries);
        // Without any separator left, the four digits are the day then the month.
        if (p.Length == 1 && p[0].Length == 4) p = [p[0][..2], p[0][2..]];
        return p.Length == 2 && int.TryParse(p[0], out int jour) && int.TryParse(p[1], out int mois)
            ? Iso(int.Parse(m.Groups[2].Value), mois, jour) : null;
    }

    /// <summary>Une date jour-mois-année dont l'OCR a mal lu les barres ("15l03l2024").</summary>
    private static string? DateOcr(string texte) =>
        ReDateOcr().Matches(texte).Select(m => Iso(int.Parse(m.Groups[3].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value)))
            .FirstOrDefault(d => d != null);

    /// <summary>
    /// The label is consumed with its optional colon so the rest of the line can be read as the
    /// issuer's name.
    /// </summary>
    [GeneratedRegex(@"^\s*(?:vendido\s+por|vendedor|vendeur|seller|vendu\s+par|sold\s+by|informaci[óo]n\s+del\s+emisor|datos\s+del\s+emisor|emisor|(?:documento\s+)?emitido\s+por|[ée]mis\s+par|issued\s+by|proveedor|fournisseur|vendeur|from)\b\s*:?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReLibelleEmetteur();

    // Libellés d'en-tête de tableau de lignes ("Cantidad", "Price",
    // "Amount", "Concepto").
    [GeneratedRegex(@"concepto|d[ée]signation|designaci[óo]n|description|descripci[óo]n|art[íi]culo|libell[ée]|cantidad|cant\.|unidades|\buds\b|quantit[ée]|\bqt[ée]\b|precio|prix|price|importe|montant|amount|\btotal\b|c[óo]digo|referencia|\bref\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReEnteteTableau();

    [GeneratedRegex(@"([\w.+-]+@[\w-]+\.[\w.-]+)")]
    private static partial Regex ReEmail();

    [GeneratedRegex(@"\bwww\s*\.|https?://", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReSiteWeb();

    [GeneratedRegex(@"(?:t[ée]l[ée]?(?:phone|fono)?|tel|phone|m[óo]vil|mobile|contacto|contact)[\s:.]*(\+?[\d][\d\s.]{7,})", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReTelephone();

    /// <summary>
    /// Four digits are allowed as well as five, and the rest must start with a non-digit, so "28001
    /// Madrid" matches but "2024 1234" does not.
    /// </summary>
    [GeneratedRegex(@"^\s*(\d{5}|\d{4})\s+(\D.*)$")]
    private static partial Regex ReCodePostal();

    [GeneratedRegex(@"^(?:france|espagne|espa[ñn]a|spain|portugal|belgique|suisse|italie|italia|allemagne|deutschland|andorra|andorre)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RePays();

    [GeneratedRegex(@"\b(?:s\.?\s?[àa]\.?\s?r\.?\s?l\.?|s\.?l\.?u?|s\.?a\.?|sarl|sas|sasu|eurl|sci|ltd|gmbh|inc|llc|soci[ée]t[ée]|sociedad)\b\.?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ReSociete();

    // Mois/année d'une date ISO "aaaa-mm-jj" remise en 1er du mois.
    internal static DateTime? ParseFirstOfMonth(string? iso)
    {
        // Accepts any format the invariant culture parses, not only ISO; a null or unparseable
        // string gives null.
        if (!DateTime.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return null;
        // Day and time are dropped, e.g. "2024-03-17" gives 1 March 2024.
        return new DateTime(d.Year, d.Month, 1);
    }

    private struct PdfTable { public List<Rangee> rangees; }
    private struct TextBlock { public List<string> Texts; }

    // Valeur de la première ligne la cellule de laquelle commence par le
    // libellé donné (TVA, N° autoliquidation, etc.).
    private static string? FindRowValue(string libelle, ref PdfTable a) =>
        a.rangees.Where(r => r.Cellules.Count >= 2 && r.Cellules[0].Texte.StartsWith(libelle, StringComparison.OrdinalIgnoreCase))
                 .Select(r => r.Cellules[1].Texte).FirstOrDefault();

    /// <summary>
    /// La valeur d'un libellé, cellule par cellule : la suite de la cellule du libellé, puis les cellules
    /// qui la suivent dans la rangée, puis celles placées sous elle dans les deux rangées suivantes ; la
    /// première que <paramref name="choix"/> accepte (il rend null pour refuser). Avec
    /// <paramref name="entete"/>, seul l'en-tête du document est lu, avant le tableau des articles.
    /// </summary>
    private static string? Valeur(List<Rangee> rangees, Regex libelle, Func<string, string?> choix, bool entete = false)
    {
        int fin = entete && ZoneTableau(rangees).Debut is var debut && debut >= 0 ? debut : rangees.Count;
        for (int i = 0; i < fin; i++)
            for (int k = 0; k < rangees[i].Cellules.Count; k++)
            {
                Cellule c = rangees[i].Cellules[k];
                if (libelle.Match(c.Texte) is not { Success: true } m) continue;
                // A cell lies under the label when their spans overlap, with 10 units of slack.
                bool sous(Cellule x) => x.X < Math.Max(c.Fin, c.X) + 10 && Math.Max(x.Fin, x.X) > c.X - 10;
                IEnumerable<string> candidats = rangees[i].Cellules.Skip(k + 1).Select(x => x.Texte)
                    .Concat(rangees.Skip(i + 1).Take(2).SelectMany(r => r.Cellules).Where(sous).Select(x => x.Texte))
                    .Prepend(c.Texte[(m.Index + m.Length)..]);
                if (candidats.Select(t => t.Trim(' ', ':')).Where(t => t != "").Select(choix).FirstOrDefault(v => v != null) is { } valeur)
                    return valeur;
            }
        return null;
    }

    // Valeur immédiatement à la droite d'une étiquette, en accolée ("TOTAL
    // 667,46 USD") ou sur l'une des deux lignes suivantes ; null si absente.
    private static string? FindLabeledValue(string libelle, string valeur, ref TextBlock a)
    {
        for (int i = 0; i < a.Texts.Count; i++)
        {
            // The bare label test runs first so lines without it never reach the costlier combined
            // pattern.
            if (!Regex.IsMatch(a.Texts[i], libelle, RegexOptions.IgnoreCase)) continue;
            // The value pattern must end at whitespace or end of text, so "667,46USD" is not cut
            // to "667,46"; the label is spliced in as a regex, so callers pass patterns, not
            // literal text.
            var m = Regex.Match(a.Texts[i], libelle + @"[\s.]*(" + valeur + ")(?!\\S)", RegexOptions.IgnoreCase);
            if (m.Success) return m.Groups[1].Value;
            // When the label stands alone, only the next two lines are searched, and each
            // candidate must be a whole whitespace-delimited token.
            foreach (var s in a.Texts.Skip(i + 1).Take(2))
            {
                var m2 = Regex.Match(s, @"(?<!\S)(" + valeur + @")(?!\S)");
                if (m2.Success) return m2.Groups[1].Value;
            }
        }
        // A label found with no value nearby does not stop the search; a later occurrence of the
        // label can still supply one.
        return null;
    }

    internal static bool StartsWithIgnoreCase(string x, string debut) =>
        x.StartsWith(debut, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Two amounts within two cents count as equal, which absorbs per-line rounding, e.g. 10.01 and
    /// 10.03 match but 10.00 and 10.03 do not.
    /// </summary>
    internal static bool AmountsMatch(decimal a, decimal b) => Math.Abs(a - b) <= 0.02m;

    // Ligne de champ structuré ("PREÇO: 44,31 ..."), pas un nom de vendeur.
    internal static bool IsFieldLine(string l)
    {
        var m = ReChamp().Match(l);
        // A field whose label is itself a name label does not count as a field line, so it can
        // still supply a seller name.
        return m.Success && !ReChampNom().IsMatch(m.Groups[1].Value);
    }

    // Clé de voisinage tolérante : sans espaces, majuscules, alphanumérique.
    internal static string NormalizeKey(string t) =>
        new string([.. t.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant)]);

    /// <summary>
    /// An empty value, a tax ID, email, website, phone, country or a "tel" field marks a contact
    /// line, never a name.
    /// </summary>
    private static bool IsContactLine(LigneBloc l) =>
        l.Valeur == "" || ReNif().IsMatch(l.Brut) || ReNifSeul().IsMatch(l.Brut) ||
        ReEmail().IsMatch(l.Brut) || ReSiteWeb().IsMatch(l.Brut) || ReTelephone().IsMatch(l.Brut) ||
        RePays().IsMatch(l.Valeur) || l.Champ.StartsWith("tel") || l.Champ.StartsWith("tél");

    /// <summary>Une cellule d'une rangée de tableau : texte, abscisse de
    /// gauche et abscisse de fin.</summary>
    public record Cellule(string Texte, double X) { public double Fin { get; init; } }

    /// <summary>Une rangée de tableau reconstituée sur une même ligne
    /// géométrique.</summary>
    public partial record Rangee(List<Cellule> Cellules)
    {
        /// <summary>
        /// Cells are joined with single spaces in list order, so the text follows the cell order,
        /// not the page geometry.
        /// </summary>
        public string Texte => string.Join(" ", Cellules.Select(c => c.Texte));
        /// <summary>
        /// Page and height are set separately, so rows from different pages are kept apart when
        /// tables span pages.
        /// </summary>
        public int Page { get; init; }
        public double Haut { get; init; }
    }
}
