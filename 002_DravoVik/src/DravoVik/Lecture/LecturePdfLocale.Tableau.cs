using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace DravoVik.Lecture;

public static partial class LecturePdfLocale
{
    /// <summary>Taux de TVA des lignes, fixé d'après les bases du récapitulatif quand elles recollent
    /// aux montants des lignes, sinon d'après les totaux HT et TTC.</summary>
    private static List<LignePdf> TauxDesLignes(List<LignePdf> lignes, List<Rangee> rangees,
        decimal totalHT, decimal totalTTC, bool parleTva)
    {
        // Each line's HT amount is rounded to cents before any comparison, so the sums below match
        // what the invoice prints: 3 × 0.333 gives 1.00, not 0.999.
        decimal Ht(LignePdf l) => Math.Round(l.Quantite * l.PrixUnitaireHT, 2);
        if (lignes.Count == 0) return lignes;
        var somme = lignes.Sum(l => Ht(l));
        var bases = BasesTva(rangees);
        // A (bases inscrites) : les bases HT connues font foi quand elles recollent aux montants
        //   retenus (écart <= 0,05 €).
        // B (totaux) : repli quand le tableau n'a pas pu être lu.
        if (bases.Count > 0 && Math.Abs(bases.Sum(b => b.BaseHT) - somme) <= 0.05m)
        {
            if (bases.Count == 1)
                return lignes.Select(l => l with { TauxTva = bases[0].Taux }).ToList();
            // Beyond 16 lines the 2^n masks grow too many. Two bases over more lines, or three
            // bases or more, fall through to the totals check below.
            if (bases.Count == 2 && lignes.Count <= 16)
            {
                // Deux taux à la fois : la part taxée à chacun ne se lit pas ligne par ligne — seuls
                // des sous-ensembles suffisent, jusqu'à 2^16 combinaisons (au-delà on abandonne).
                for (var masque = 1; masque < 1 << lignes.Count; masque++)
                {
                    // The first subset whose sum lands within 0.02 € of the first base takes that
                    // base's rate and every other line takes the second one. The mask counts up
                    // from 1, so when several subsets fit, the one with the lowest mask value
                    // wins.
                    if (Math.Abs(lignes.Where((_, k) => (masque >> k & 1) == 1).Sum(l => Ht(l)) - bases[0].BaseHT) <= 0.02m)
                        return lignes.Select((l, k) => l with { TauxTva = (masque >> k & 1) == 1 ? bases[0].Taux : bases[1].Taux }).ToList();
                }
            }
        }
        // The rates from the lines are kept as they are when the TTC is unknown, when a stated HT
        // total disagrees with the lines, when the lines carry mixed rates, or when one rate
        // already turns the sum into the TTC. Example: 100.00 at 20 % gives 120.00 against a TTC
        // of 120.01, which is within 0.02, so the lines are kept.
        if (totalTTC == 0 || (totalHT != 0 && Math.Abs(totalHT - somme) > 0.05m) ||
            lignes.Select(l => l.TauxTva).Distinct().Count() != 1 ||
            Math.Abs(somme * (1 + lignes[0].TauxTva / 100m) - totalTTC) <= 0.02m)
        {
            return lignes;
        }
        // Sans mention de TVA, ou avec une autoliquidation : taux 0 % quand les lignes font déjà le TTC.
        if ((!parleTva || rangees.Any(r => ReAutoliquidation().IsMatch(r.Texte))) &&
            Math.Abs(somme - totalTTC) <= 0.02m)
        {
            return lignes.Select(l => l with { TauxTva = 0 }).ToList();
        }
        // With no usual rate matching, FirstOrDefault gives 0, and the lines then keep their own
        // rate because a zero rate is never forced here.
        var autre = TauxUsuels.FirstOrDefault(t => Math.Abs(somme * (1 + t / 100m) - totalTTC) <= 0.02m);
        return autre > 0 ? lignes.Select(l => l with { TauxTva = autre }).ToList() : lignes;
    }

    /// <summary>Bases de TVA du récapitulatif qui suit le tableau : dans une rangée, un taux usuel,
    /// une base plus grande et un montant de TVA égal à base × taux.
    /// Prix affichés arrondis à deux chiffres d'où la tolérance 0,01 €.</summary>
    private static List<(decimal BaseHT, decimal Taux)> BasesTva(List<Rangee> rangees)
    {
        var (debut, fin) = ZoneTableau(rangees);
        var bases = new List<(decimal BaseHT, decimal Taux)>();
        if (debut < 0) return bases;
        // Montants APRÈS le tableau : c'est là que se trouve le récapitulatif.
        foreach (var rangee in rangees.Skip(fin))
        {
            var montants = rangee.Cellules.Select(c =>
            {
                // A cell like "20 %" or "150,00 €" is read as a bare number. If it is not one, the
                // percentage is taken from inside longer text.
                var m = Montant(c.Texte.Replace("€", "").Trim().TrimEnd('%').Trim());
                if (m != null) return m;
                var pourcent = RePourcent().Match(c.Texte);
                return pourcent.Success ? Montant(pourcent.Groups[1].Value) : null;
            }).ToList();
            // Each candidate is a usual rate t, a base b larger than t, and a third cell v smaller
            // than b with v ≈ b × t / 100. Example: 20, 150.00 and 30.00 gives a base of 150.00 at
            // 20 %. The first match in cell order wins.
            var trouve = Enumerable.Range(0, montants.Count)
                .Where(t => montants[t] is { } taux && TauxUsuels.Contains(taux))
                .SelectMany(t => Enumerable.Range(0, montants.Count), (t, b) => (t, b))
                .Where(a => a.b != a.t && montants[a.b] > montants[a.t])
                .SelectMany(a => Enumerable.Range(0, montants.Count), (a, v) => (a, v))
                .Where(a => a.v != a.a.t && a.v != a.a.b &&
                            montants[a.v] is { } h && h < montants[a.a.b] &&
                            Math.Abs(montants[a.a.b]!.Value * montants[a.a.t]!.Value / 100m - h) <= 0.01m)
                .Select(a => (BaseHT: montants[a.a.b]!.Value, Taux: montants[a.a.t]!.Value))
                .FirstOrDefault();
            // Only the first base found for a given rate is kept. A rate that appears again
            // further down, such as in a total row, is ignored.
            if (trouve.BaseHT > 0 && !bases.Any(x => x.Taux == trouve.Taux))
                bases.Add(trouve);
            else if (trouve.BaseHT == 0 && ReBaseExoneree().IsMatch(rangee.Texte))
            {
                // Base exonérée sans taux lisible : le premier montant positif de la rangée.
                var seul = montants.FirstOrDefault(v => v > 0);
                // A 0 % base is added only once, and only when no zero-rate base has been read
                // yet.
                if (seul is { } v && v > 0 && !bases.Any(x => x.Taux == 0))
                    bases.Add((v, 0));
            }
        }
        return bases;
    }

    /// <summary>Lignes d'une commande AliExpress : le nom d'un article est fait des rangées qui
    /// précèdent sa rangée de montant et de quantité « x… » ; l'écart avec le total TTC — remise
    /// ou frais de port — est joint en une ligne.</summary>
    private static List<LignePdf> LignesAliexpress(List<Rangee> rangees, decimal totalTTC, decimal tva)
    {
        // Zone des articles : du "Détail des articles", à défaut du dernier "Paiement...".
        var debut = rangees.FindIndex(r => ReDetailArticles().IsMatch(r.Texte));
        if (debut < 0) debut = rangees.FindLastIndex(r => RePaiementCarte().IsMatch(r.Texte));
        if (debut < 0) return [];
        var articles = new List<(string Nom, decimal Total, int? Quantite)>();
        var enCours = new List<string>(); // Texte des rangées du nom de l'article en cours
        foreach (var rangee in rangees.Skip(debut + 1))
        {
            // The article zone ends at the marketplace notice. Rows after it never produce
            // articles.
            if (ReAvisAliexpress().IsMatch(rangee.Texte)) break;
            // Rangée d'article : montant dans l'avant-dernière cellule, quantité « x… » dans la dernière.
            if (rangee.Cellules is { Count: >= 2 } colonnes)
            {
                var total = colonnes[^2];
                var quantite = colonnes[^1];
                if (ReFoisQuantite().Match(quantite.Texte.Trim()) is { Success: true } quantiteNumero &&
                    Montant(total.Texte.Replace("€", "").Trim()) is { } montant && montant > 0)
                {
                    // The name is the text of the rows gathered since the previous article, so the
                    // rows above an amount row belong to that article. Text after the last amount
                    // row is dropped.
                    articles.Add((string.Join("\n", enCours),
                        montant, int.TryParse(quantiteNumero.Groups[1].Value, out var q) && q > 0 ? q : null));
                    enCours.Clear();
                    continue;
                }
            }
            // Seller rows ending in "Store" sit between articles and would otherwise be added to
            // the next article's name.
            if (rangee.Texte.TrimEnd().EndsWith("Store", StringComparison.OrdinalIgnoreCase)) continue;
            var nom = string.Join(" ", rangee.Cellules.Select(c => c.Texte.Trim()).Where(c => c.Length > 2));
            if (nom.Length > 0) enCours.Add(nom);
        }
        if (articles.Count == 0) return [];
        var lignes = articles.Select(a => ArticleAliexpress(a.Nom, a.Total, a.Quantite, tva)).ToList();
        // Example: with articles totalling 25.00 and a TTC of 22.50, the gap is −2.50 and becomes
        // a discount line. A positive gap becomes shipping instead.
        var ecart = totalTTC - articles.Sum(a => a.Total);
        if (Math.Abs(ecart) > 0.01m)
            lignes.Add(new LignePdf(ecart < 0 ? "Remise AliExpress" : "Frais de port", 1, ArticleTTC(ecart, tva), tva));
        return lignes;
    }

    private static List<LignePdf> LignesArticles(List<Rangee> rangees, decimal tva)
    {
        var (debut, fin) = ZoneTableau(rangees);
        // Colonnes Total et Montant = tout à la fin, il n'y en a que deux (Montant + TVA ignoré) ou trois.
        var colonnesMontant = debut >= 0
            ? rangees[debut].Cellules.TakeLast(rangees[debut].Cellules.Count >= 3 ? 2 : 1).Select(c => c.X).Reverse().ToArray()
            : null;
        var articles = rangees.Select((r, i) => (Rang: i, Ligne: LigneArticle(r, tva, colonnesMontant)))
            .Where(x => x.Ligne != null).ToList();
        if (articles.Count == 0 || debut < 0) return articles.Select(a => a.Ligne!).ToList();
        // Le taux de TVA est souvent à gauche de la colonne Quantité : on le rapporte à l'article au-dessus.
        var xTaux = articles.SelectMany(a => a.Rang > debut ? rangees[a.Rang].Cellules : [])
            .Where(c => Taux(c.Texte) != null).Select(c => c.X).ToList();
        var avant = articles.ToDictionary(a => a.Rang, a => new List<string>());
        var apres = articles.ToDictionary(a => a.Rang, a => new List<string>());
        for (var i = debut + 1; i < fin; i++)
        {
            var c = rangees[i].Cellules;
            // A lone cell sitting under a VAT-rate column (within 12 units of its X) that is not
            // an amount is taken as a loose rate or label. It is attached to the nearest article,
            // and on a tie the article above wins.
            if (!avant.ContainsKey(i) && c.Count == 1 && xTaux.Any(x => Math.Abs(c[0].X - x) <= 12) && Montant(c[0].Texte) == null)
            {
                var proche = articles.OrderBy(a => Math.Abs(a.Rang - i)).ThenBy(a => a.Rang > i ? 1 : 0).First().Rang;
                (proche > i ? avant : apres)[proche].Add(c[0].Texte.Trim());
            }
        }
        var min = articles.Min(a => a.Rang);
        var donnees = DebutDonnees(rangees, debut, fin);
        var dessus = Enumerable.Range(donnees, Math.Max(0, min - donnees)).Any(i =>
        {
            var c = rangees[i].Cellules;
            return c.Count >= 3 && c.Count(x => !LibelleCentrable(x.Texte)) <= 2 && c.Any(x => !LibelleCentrable(x.Texte));
        });
        var numeros = ReColonneNumero().IsMatch(rangees[debut].Cellules[0].Texte.Trim());
        return articles.Select(a => AvecAdresse(a.Ligne!, a.Rang - debut, avant[a.Rang], apres[a.Rang], min - debut, donnees - debut, dessus, numeros)).ToList();

        // La désignation finale d'un article, rangs comptés depuis l'en-tête du tableau : celle d'ArticleTableState.
        LignePdf AvecAdresse(LignePdf ligne, int rang, List<string> libellesAvant, List<string> libellesApres, int premier, int depuis, bool auDessus, bool avecNumeros) =>
            new ArticleTableState { rangees = rangees, debut = debut, fin = fin, avant = avant, apres = apres,
                donnees = debut + depuis, dessus = auDessus, numeros = avecNumeros }.BuildDesignation((debut + rang, ligne));
    }

    /// <summary>Une cellule faite d'un montant (ou d'un pourcentage), symbole monétaire ôté.</summary>
    private static bool EstMontant(Cellule c) =>
        Montant(c.Texte.Replace("€", "").Replace("EUR", "").Trim().TrimEnd('%').Trim()) != null;

    /// <summary>Le taux de TVA qu'une cellule porte seul ("21%", "21,00 %"), de 0 à 30 ; null sinon.</summary>
    private static decimal? Taux(string texte) =>
        RePourcent().Match(texte.Trim()) is { Success: true } m && m.Value == texte.Trim()
        && Montant(m.Groups[1].Value) is { } v && v <= 30 ? v : null;

    /// <summary>Une cellule de valeur de colonne plutôt que du texte libre : nombre, montant, pourcentage,
    /// unité, code court sans espace, ou tiret.</summary>
    private static bool LibelleCentrable(string texte)
    {
        var t = texte.Replace("€", "").Trim().TrimEnd('%').Trim();
        return t is "" or "-" || Montant(t) != null || ReUnite().IsMatch(t) || (t.Length <= 6 && t.Any(char.IsDigit) && !t.Contains(' '));
    }

    /// <summary>Nom canonique d'une cellule d'en-tête de tableau ("designation", "quantite", "prix",
    /// "montant", "reference") ; null pour un autre texte.</summary>
    private static string? LibelleColonne(string enMinuscules)
    {
        // The header word must make up most of the cell, so a sentence that merely holds it is no header.
        if (ReEnteteTableau().Match(enMinuscules) is not { Success: true } m || enMinuscules.Trim().Length > m.Length + 12
            || enMinuscules.Contains(':')) return null;
        return m.Value[..Math.Min(3, m.Value.Length)] switch
        {
            "con" or "dés" or "des" or "art" or "lib" => "designation",
            "can" or "uni" or "uds" or "qua" or "qté" or "qte" => "quantite",
            "pre" or "pri" => "prix",
            "imp" or "mon" or "amo" or "tot" => "montant",
            _ => "reference",
        };
    }

    /// <summary>Sans les en-têtes de tableau répétés en haut de chaque page : seule la première rangée
    /// d'en-tête reste.</summary>
    private static List<Rangee> SansEntetesRepetes(List<Rangee> rangees)
    {
        var debut = ZoneTableau(rangees).Debut;
        if (debut < 0) return rangees;
        var cle = NormalizeKey(rangees[debut].Texte);
        return rangees.Where((r, i) => i <= debut || NormalizeKey(r.Texte) != cle).ToList();
    }

    /// <summary>Une ligne d'article AliExpress : sa quantité imprimée (1 sinon), au prix unitaire HT tiré du total TTC.</summary>
    private static LignePdf ArticleAliexpress(string nom, decimal total, int? quantite, decimal tva) =>
        new AliexpressState { articles = [], tva = tva }.BuildLine((nom, total / (quantite ?? 1), quantite));

    /// <summary>Le montant HT d'un montant TTC au taux donné, à six décimales.</summary>
    private static decimal ArticleTTC(decimal ttc, decimal tva) => new AliexpressState { tva = tva }.ToExcludingVat(ttc);

    /// <summary>Recolle à la rangée précédente, qui porte du texte, une rangée faite seulement de
    /// cellules de montant.</summary>
    private static List<Rangee> MontantsRecolles(List<Rangee> rangees)
    {
        var (debut, fin) = ZoneTableau(rangees);
        if (debut < 0) return rangees;
        var premiere = DebutDonnees(rangees, debut, fin);
        var premierMontant = Enumerable.Range(premiere, Math.Max(0, fin - premiere))
            .FirstOrDefault(i => rangees[i].Cellules.Any(EstMontant), -1);
        // If the first amount row has no letters and nothing with letters comes before it, the
        // amounts are on separate rows by layout, and nothing is joined.
        if (premierMontant >= 0 && !rangees[premierMontant].Texte.Any(char.IsLetter) &&
            !Enumerable.Range(premiere, premierMontant - premiere).Any(i => rangees[i].Texte.Any(char.IsLetter)))
            return rangees;
        var resultat = rangees.ToList();
        for (var i = premiere + 1; i < fin; i++)
        {
            // The previous row is read from the result, so several amount-only rows in a row can
            // keep joining the same text row. Each joined row is then left empty rather than
            // removed, which keeps every row index unchanged.
            var (avant, apres) = (resultat[i - 1], rangees[i]);
            if (apres.Cellules.Count <= 0 || !apres.Cellules.All(EstMontant) || avant.Cellules.Count <= 0) continue;
            if (!avant.Cellules.Any(c => c.Texte.Any(char.IsLetter))) continue;
            // La rangée précédente finit déjà par un montant : on ne recolle que si elle n'est pas
            // un article à elle seule et que la rangée recollée en est un.
            if (EstMontant(avant.Cellules[^1]))
            {
                // The rate 21 only serves to test whether a row parses as an article. The rate the
                // row actually gets is not decided here.
                if (LigneArticle(avant, 21, null) != null) continue;
                var joint = new Rangee([..avant.Cellules, ..apres.Cellules]);
                var ligne = LigneArticle(joint, 21, null);
                if (ligne is not { Quantite: not 0, PrixUnitaireHT: not 0 }) continue;
            }
            resultat[i - 1] = new Rangee([..avant.Cellules, ..apres.Cellules]);
            resultat[i] = new Rangee([]);
        }
        return resultat;
    }

    private static int DebutDonnees(List<Rangee> rangees, int debut, int fin)
    {
        // Jusqu'à trois rangées sans chiffre, aux cellules courtes, suivent encore l'en-tête.
        var premiere = debut + 1;
        // A row is treated as a sub-header only if it has no digit and every cell is at most 25
        // characters. Longer text counts as data.
        while (premiere < fin && premiere <= debut + 3 && !rangees[premiere].Texte.Any(char.IsDigit) &&
            rangees[premiere].Cellules.All(c => c.Texte.Length <= 25)) premiere++;
        return premiere;
    }

    private static (int Debut, int Fin) ZoneTableau(List<Rangee> rangees)
    {
        var debut = rangees.FindIndex(r => r.Cellules.Any(c => LibelleColonne(c.Texte.ToLowerInvariant()) == "designation"));
        if (debut < 0) return (-1, -1);
        var premiere = debut + 1;
        while (premiere < rangees.Count && premiere <= debut + 3 && !rangees[premiere].Texte.Any(char.IsDigit)) premiere++;
        // The table ends at "Conditions de paiement" when that text comes after the header.
        // Otherwise it runs to the last row.
        var fin = rangees.FindIndex(Math.Min(premiere, rangees.Count), r => r.Texte.TrimStart().StartsWith("Conditions de paiement", StringComparison.OrdinalIgnoreCase));
        return (debut, fin < 0 ? rangees.Count : fin);
    }
}
