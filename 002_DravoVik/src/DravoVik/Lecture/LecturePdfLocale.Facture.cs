using System.Text.RegularExpressions;

namespace DravoVik.Lecture
{
    public static partial class LecturePdfLocale
    {
        static DonneesPdf AnalyserTextes(List<Rangee> rangees)
        {
            var textes = rangees.Select(r => r.Texte).ToList();
            // The first VAT percentage above 0 and at most 30 is used; 21 is taken when none is
            // read.
            var tva = textes.Where(t => ReTva().IsMatch(t)).Select(t => RePourcent().Match(t)).Where(m => m.Success)
                .Select(m => Montant(m.Groups[1].Value)).Where(v => v is > 0 and <= 30).FirstOrDefault() ?? 21;

            // The last non-zero match is kept, since a subtotal with the same label can come
            // before the final total.
            decimal totalHT = textes.Where(t => ReTotalHT().IsMatch(t)).Select(t => MontantApres(t, ReTotalHT()))
                .Where(v => v != 0).LastOrDefault();
            decimal totalTTC = textes.Where(t => ReTotalTTC().IsMatch(t)).Select(t => MontantApres(t, ReTotalTTC()))
                .Where(v => v != 0).LastOrDefault();
            // Un « TOTAL … » nu seul : des procédés mettent le libellé et le montant dans deux
            // cellules d'un même tableau, le texte rassemblé d'une ligne n'est donc pas toujours
            // reconstitué avec son montant. Le plus grand de ces montants (en valeur absolue)
            // est alors retenu plutôt que risquer un faux zéro ou une pièce sans total.
            if (totalTTC == 0)
                totalTTC = rangees.Where(r =>
                {
                    var a = r.Texte;
                    return ReTotal().IsMatch(a) && !ReTotalHT().IsMatch(a) && !ReTva().IsMatch(a) && !ReNeto().IsMatch(a)
                        && !ReImpuestos().IsMatch(a);
                }).Select(MontantDuTotal).DefaultIfEmpty(0).MaxBy(Math.Abs);
            // Two totals agree when they are equal or when the HT times (1 + a usual rate) lands
            // within five cents of the TTC.
            bool VaAvec(decimal ht, decimal ttc) => ht == ttc
                || TauxUsuels.Any(t => Math.Abs(ht * (1 + t / 100) - ttc) <= 0.05m);

            if (totalHT == 0) totalHT = ReadAmountField(ReTotalHT(), false) ?? 0;
            // Un total HT qui ne s'accorde pas au TTC par un taux usuel : on cherche un autre
            // montant HT qui, lui, s'y accorde.
            if (totalTTC != 0 && totalHT != 0 && !VaAvec(totalHT, totalTTC))
            {
                if (ReadAmountField(ReTotalHT(), true) is { } b && VaAvec(b, totalTTC)) totalHT = b;
            }

            if (totalTTC == 0) totalTTC = ReadAmountField(ReTotalTTC(), true) ?? ReadAmountField(ReTotalSeul(), true) ?? 0;
            // Totaux aussi relevés hors des lignes de texte reconstituées : un tableur comme celui
            // des devis AliExpress sépare souvent un libellé de son montant en deux colonnes, si
            // bien que « Paiement nécessaire : 283,39 € » n'est plus une même ligne à l'analyse.
            if (totalTTC == 0) totalTTC = rangees.SelectMany(r => r.Cellules).Select(c => c.Texte).Where(t => ReTotal().IsMatch(t) && !ReTotalHT().IsMatch(t) && !ReTva().IsMatch(t) && !ReNeto().IsMatch(t) && !ReImpuestos().IsMatch(t))
                .Select(t => MontantApres(t, ReMotTotal())).DefaultIfEmpty(0).MaxBy(Math.Abs);
            if (totalTTC == 0)
            {
                // Reçu sans total : le montant déjà encaissé en tient lieu.
                var deja = textes.Select(t => ReDejaEncaisse().Match(t)).FirstOrDefault(m => m.Success);
                if (deja != null) totalTTC = Montant(deja.Groups[1].Value) ?? 0;
            }
            // A TTC above 100 times the HT which, divided by 100, is within one VAT amount of it
            // means the decimal separator was lost when reading it, so it is divided by 100: HT
            // 100,00 with TTC read as 12100 gives 121,00 at 21 %.
            if (totalHT > 0 && totalTTC > 100 * totalHT && TauxUsuels.Any(t => Math.Abs(totalTTC - 100 * totalHT) <= 100 * (Math.Abs(totalHT * t / 100) + 0.05m)))
                totalTTC /= 100;
            // Un total HT plus élevé que le TTC est forcément le reflet d'une confusion entre
            // les deux colonnes sur des tableaux mal séparés : autant le laisser à zéro pour
            // permettre le rattrapage par le taux appliqué plus bas.
            if (totalHT > 0 && totalTTC > 0 && totalHT > totalTTC) totalHT = 0;
            if (totalTTC == 0 && totalHT > 0)
            {
                // Sans TTC lu, le premier montant supérieur au HT en tient lieu.
                totalTTC = textes.SelectMany(t => ReMontant().Matches(t)).Select(m => Montant(m.Value) ?? 0).FirstOrDefault(v => v > totalHT);
            }
            var lignes = LignesArticles(MontantsRecolles(rangees), tva);
            if (lignes.Count == 0 && totalTTC > 0 && textes.Any(t => t.Contains("AliExpress")))
                lignes = LignesAliexpress(rangees, totalTTC, tva);
            // Lines that are all shipping costs do not describe the purchase and are dropped.
            if (lignes.All(l => ReFraisPort().IsMatch(l.Designation))) lignes = [];

            if (totalTTC == 0 && totalHT == 0)
            {
                // Sans libellé de total, on prend comme totaux des montants dont le brut × (1 +
                // taux) redonne un autre montant du document ; le repli sans lignes s'arrête aux
                // trois premiers, des montants bien plus petits étant alors sans lien avec les totaux.
                var montants = textes.SelectMany(t => ReMontant().Matches(t))
                    .Where(m => ReCentimes().IsMatch(m.Value) && m.Value.Count(c => c == (pointDecimal ? '.' : ',')) == 1)
                    .Select(m => Montant(m.Value) ?? 0).Where(v => v > 0).Distinct().OrderByDescending(v => v).ToList();
                // Un montant « brut » doit être chiffré au centime (« 64,95 »), un nombre rond
                // isolé (« 136 » dans un lot de références) ne vaut pas un sous-total.
                var htLignes = lignes.Sum(l => l.Quantite * l.PrixUnitaireHT);
                foreach (var ttc in (lignes.Count > 0 ? montants : montants.Take(3)))
                {
                    // A gross amount counts only if, at a Spanish rate and rounded to the cent, it
                    // gives the candidate total within one cent: 50,00 × 1,21 = 60,50 makes 60,50
                    // the TTC and 50,00 the HT.
                    var brut = montants.FirstOrDefault(a => a >= 1 && a < ttc && TauxEspagnols.Any(t => Math.Abs(Math.Round(a * (1 + t / 100), 2) - ttc) <= 0.01m));
                    // With lines read, their sum must match either the gross or the total within
                    // five cents, so that two unrelated amounts that happen to agree by a rate are
                    // not taken as totals.
                    if (brut > 0 && (lignes.Count == 0 || Math.Abs(htLignes - brut) <= 0.05m || Math.Abs(htLignes - ttc) <= 0.05m)) { (totalTTC, totalHT) = (ttc, brut); break; }
                }
                // Sinon, un montant dont la TVA, à un taux espagnol lu sur la page, figure aussi
                // parmi les montants vaut HT, et sa somme avec cette TVA vaut TTC.
                var montantsTrouves = textes.SelectMany(t => ReMontant().Matches(t)).Select(m => Montant(m.Value)).OfType<decimal>().ToHashSet();
                if (totalTTC == 0)
                    foreach (var ht in montants.Take(3))
                    {
                        // A rate is tried only if that number itself appears among the amounts on
                        // the page, and the VAT it yields must also appear there within one cent.
                        var montantTva = TauxEspagnols.Where(montantsTrouves.Contains).Select(t => Math.Round(ht * t / 100, 2)).FirstOrDefault(c => montants.Any(m => Math.Abs(m - c) <= 0.01m));
                        // The reconstructed TTC must reach the largest amount on the page,
                        // otherwise a smaller subtotal would pass for the total.
                        if (montantTva > 0 && ht + montantTva >= montants.Max() - 0.01m) { (totalTTC, totalHT) = (ht + montantTva, ht); break; }
                    }
            }

            // VAT is counted as mentioned only on a VAT line that does not also say it is exempt.
            var tvaMentionnee = textes.Any(t => ReTva().IsMatch(t) && !ReExonere().IsMatch(t));
            var montantsLus = textes.SelectMany(t => ReMontant().Matches(ReMontantCoupe().Replace(t, "$1$2"))).Select(m => Montant(m.Value)).OfType<decimal>().ToList();
            // A single total whose VAT at the read rate appears on the page is really the HT; a
            // larger amount consistent with it then becomes the TTC.
            if (totalTTC > 0 && (totalHT == 0 || totalHT == totalTTC)
                && tva > 0 && ContainsAmount(Math.Round(totalTTC * tva / 100, 2)))
            {
                var attendu = montantsLus.FirstOrDefault(IsTotalConsistentRounded);
                if (attendu > 0) (totalTTC, totalHT) = (attendu, totalTTC);
            }
            if (totalTTC > 0 && totalHT == 0)
            {
                // Un TTC sans son HT : le brut au taux lu n'est retenu que si lui et la TVA qui
                // en découle figurent tous deux sur la pièce.
                var brut = Math.Round(totalTTC / (1 + tva / 100), 2);
                // Both the gross and the VAT must appear on the page, so the HT is never invented
                // from the rate alone.
                if (ContainsAmount(brut) && ContainsAmount(totalTTC - brut)) totalHT = brut;
            }
            if ((totalHT != 0 && totalHT == totalTTC) && tvaMentionnee && tva > 0)
            {
                // HT égal au TTC alors que la TVA est mentionnée : la TVA incluse au taux lu, si
                // elle figure sur la pièce, redonne le HT.
                var tvaIncluse = Math.Round(totalTTC - totalTTC / (1 + tva / 100), 2);
                if (textes.SelectMany(t => ReMontant().Matches(t)).Any(MatchesVatAmount)) totalHT = Math.Round(totalTTC - tvaIncluse, 2);

                // The amount equal to the TTC total is skipped, because it would otherwise be taken as the
                // VAT or HT figure; 0.01 absorbs rounding.
                bool MatchesVatAmount(Match m) =>
                    Montant(m.Value) is { } v && v != totalTTC
                    && (Math.Abs(v - tvaIncluse) <= 0.01m || Math.Abs(v - (totalTTC - tvaIncluse)) <= 0.01m);
            }
            var lignesAvecTaux = TauxDesLignes(lignes, rangees, totalHT, totalTTC, tvaMentionnee);
            var moins = lignesAvecTaux.Where(IsSingleUnitTotal).ToList();
            if (moins.Count > 0)
            {
                // Lines picked out by IsSingleUnitTotal are first removed together; if the sum
                // still fails, they are tried one at a time, keeping the first removal that makes
                // the sum match.
                var autres = lignesAvecTaux.Except(moins).ToList();
                if (SumMatchesTotals(autres)) lignesAvecTaux = autres;
                else foreach (var aretirer in moins)
                {
                    // ReferenceEquals keeps equal records distinct, so only this one line is
                    // removed and not every line with the same values.
                    var candidat = lignesAvecTaux.Where(x => !ReferenceEquals(x, aretirer)).ToList();
                    if (SumMatchesTotals(candidat)) { lignesAvecTaux = candidat; break; }
                }
            }

            if (lignesAvecTaux.Count > 0 && totalHT != 0)
            {
                var ecartRemise = lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT) - totalHT;
                // Lines exceeding the HT by more than two cents point to a discount row; it is
                // added as one negative line at the first line's rate.
                if (ecartRemise > 0.02m)
                {
                    var remise = rangees.FirstOrDefault(IsDiscountRow);
                    if (remise != null)
                        lignesAvecTaux = [.. lignesAvecTaux, new LignePdf(remise.Cellules[0].Texte.Trim(' ', '(', ')'), 1, -Math.Abs(Montant(remise.Cellules[^1].Texte)!.Value), lignesAvecTaux[0].TauxTva)];
                }

                bool IsDiscountRow(Rangee r) =>
                    r.Cellules.Count >= 2 && ReRemiseTotaux().IsMatch(r.Cellules[0].Texte)
                    && Montant(r.Cellules[^1].Texte) is { } v
                    && Math.Abs(Math.Abs(v) - ecartRemise) <= 0.02m;
            }
            decimal retenueIrpf = 0;
            if (lignesAvecTaux.Count > 0 && totalTTC > 0)
            {
                var retenue = textes.Select(t => ReRetenueIrpf().Match(t)).FirstOrDefault(m => m.Success);
                // Only a rate strictly between 0 and 30 is taken as a withholding.
                if (retenue != null && Montant(retenue.Groups[1].Value) is { } pourcent && pourcent > 0 && pourcent < 30)
                {
                    var brut = Math.Round(lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT) * pourcent / 100, 2);
                    decimal attendu = lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT * (1 + l.TauxTva / 100));
                    // The withholding is kept only if lines with VAT, minus the withholding, give
                    // the TTC within five cents: lines of 100,00 at 21 % with 15 % withheld give
                    // 121,00 − 15,00 = 106,00.
                    if (Math.Abs(attendu - brut - totalTTC) <= 0.05m) retenueIrpf = brut;
                }
            }

            var conditions = Valeur(rangees, ReLibelleConditions(), t => t.Any(char.IsLetter) ? t : null) ?? "";
            var iban = textes.Select(t => ReIban().Match(t)).FirstOrDefault(m => m.Success);
            if (iban != null) conditions = (conditions + "\nIBAN : " + iban.Value).Trim();
            var totalLignes = lignesAvecTaux.Sum(l => Math.Round(l.Quantite * l.PrixUnitaireHT, 2));
            // With an HT, lines that miss it by more than five cents while the HT differs from the
            // TTC are taken as priced with tax; without an HT, lines that fail to reach the TTC
            // once VAT is added are.
            var lignesEnTtc = totalHT != 0
                ? totalHT != totalTTC && Math.Abs(totalLignes - totalHT) > 0.05m
                : tvaMentionnee && lignesAvecTaux.Any(l => l.TauxTva > 0)
                    && Math.Abs(lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT * (1 + l.TauxTva / 100)) - totalTTC) > 0.05m;
            // Prices with tax are turned back into prices without tax at each line's own rate,
            // keeping six decimals so that quantity × price still meets the total.
            if (lignesAvecTaux.Count > 0 && totalTTC != 0 && Math.Abs(totalLignes - totalTTC) <= 0.05m && lignesEnTtc)
                lignesAvecTaux = [.. lignesAvecTaux.Select(l => l with { PrixUnitaireHT = Math.Round(l.PrixUnitaireHT / (1 + l.TauxTva / 100), 6) })];
            // Lignes toutes négatives alors que le total est positif : relevées à tort, on les
            // ôte plutôt que de gâcher la facture.
            if (lignesAvecTaux.Count > 0 && totalTTC > 0 && lignesAvecTaux.All(l => l.Quantite * l.PrixUnitaireHT < 0)) lignesAvecTaux = [];
            HashSet<decimal> montantsPage = [.. montantsLus];
            var tauxPage = TauxUsuels.Where(PageHasVatAmount).Cast<decimal?>().FirstOrDefault();
            var taxeLocale = !tvaMentionnee && textes.Any(t => ReImpotLocal().IsMatch(t));
            var tauxLus = tauxPage is not null || taxeLocale || TauxUsuels.Any(t => montantsPage.Contains(t));
            // Once rates are known from the page, lines more than 10 % away from the TTC are
            // dropped in favour of a single summary line further down.
            if (lignesAvecTaux.Count > 0 && totalTTC != 0 && tauxLus
                && Math.Abs(lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT * (1 + l.TauxTva / 100)) - totalTTC) > Math.Abs(totalTTC) * 0.10m)
                lignesAvecTaux = [];

            if (lignesAvecTaux.Count > 0 && tauxLus && totalTTC != 0)
            {
                var reste = Math.Round(totalTTC - lignesAvecTaux.Sum(l => l.Quantite * l.PrixUnitaireHT * (1 + l.TauxTva / 100)), 2);
                if (Math.Abs(reste) > 0.05m)
                {
                    // The difference line takes the one rate shared by all lines; otherwise the
                    // rate found on the page, and failing that the rate of the largest line.
                    var tauxEcart = lignesAvecTaux.Select(l => l.TauxTva).Distinct().Count() == 1 ? lignesAvecTaux[0].TauxTva : tauxPage ?? lignesAvecTaux.MaxBy(l => Math.Abs(l.Quantite * l.PrixUnitaireHT))!.TauxTva;
                    // The remainder is divided back to a price without tax, so that with VAT added
                    // the lines meet the TTC to the cent.
                    lignesAvecTaux = [.. lignesAvecTaux, new LignePdf(LibelleEcart, 1, Math.Round(reste / (1 + tauxEcart / 100), 2), tauxEcart)];
                }
            }
            if (lignesAvecTaux.Count == 0 && (totalHT != 0 || totalTTC != 0))
            {
                var htRetenu = totalHT != 0 && (totalTTC == 0 || totalTTC == totalHT || TauxUsuels.Any(IsRateWithinTolerance));
                // HT retenu tel quel s'il est seul, égal au TTC ou accordé à un taux usuel ;
                // sinon le HT se déduit du TTC au taux relevé.
                var taux = htRetenu && totalTTC != 0 ? (totalTTC == totalHT ? 0 : TauxUsuels.MinBy(t => Math.Abs(t - tva)))
                    : tauxPage ?? (taxeLocale ? 0 : tva);
                var ht = htRetenu ? totalHT : Math.Round(totalTTC / (1 + taux / 100), 2);
                lignesAvecTaux = [new(LibelleSynthese, 1, ht, taux)];
                // When the HT and TTC fit a usual rate only with something left over, that
                // leftover becomes a separate line with no VAT.
                if (totalHT > 0 && totalTTC > 0 && TauxUsuels.Select(ComputeVatPair)
                    .FirstOrDefault(IsPlausibleVatAmount) is var (tauxReconstitue, reliquat) && reliquat > 0)
                    lignesAvecTaux = [new(LibelleSynthese, 1, totalHT, tauxReconstitue), new("Frais sans TVA (suplidos)", 1, reliquat, 0)];
            }
            if (totalTTC > 0)
            {
                var finance = textes.Select(t => ReFinanceAmazon().Match(t)).FirstOrDefault(m => m.Success);
                if (finance != null && Montant(finance.Groups[1].Value) is { } prise)
                {
                    var montant = Math.Abs(prise);
                    // The amount financed is taken off only if it is smaller than the TTC, so the
                    // total never drops to zero or below.
                    if (montant > 0 && montant < totalTTC)
                    {
                        lignesAvecTaux = [.. lignesAvecTaux, new LignePdf("Financiado por Amazon", 1, -montant, 0)];
                        totalTTC -= montant;
                    }
                }
            }

            var bloc = textes.FindIndex(t => ReBlocPaiements().IsMatch(t));
            // Cash is looked for only in the five lines that follow the payments heading.
            var especes = bloc < 0 ? 0 : textes.Skip(bloc + 1).Take(5).Where(t => ReEspeces().IsMatch(t))
                .Select(t => MontantApres(t, ReEspeces())).FirstOrDefault(IsPlausibleAmount);

            // Impression web : l'en-tête du navigateur porte la date et l'heure d'impression,
            // qui ne sont pas la date du document.
            var lignesFacture = textes.Any(t => ReImpressionWeb().IsMatch(t)) ? textes.Where(t => !ReDateHeure().IsMatch(t)).ToList() : textes;
            string? numero = Valeur(rangees, ReLibelleNumero(), t => NumeroPlausible(t) ? t : null, true);
            // For the number, a labelled value comes first, then a number pattern in the text,
            // then the document title, then an order number of up to 25 letters or digits holding
            // at least six digits.
            numero ??= textes.Select(t => ReNumero().Match(t)).Where(m => m.Success).Select(m => m.Groups[1].Value)
                .FirstOrDefault(NumeroPlausible)
                ?? Valeur(rangees, ReTitreDocument(), t => NumeroPlausible(t) ? t : null, true)
                ?? Valeur(rangees, ReLibelleCommande(), t => t.Length <= 25 && t.Count(char.IsDigit) >= 6 && t.All(char.IsLetterOrDigit) ? t : null) ?? "";
            var fecha = Valeur(rangees, ReLibelleDate(), PremiereDate, true);
            if (fecha is null)
            {
                fecha = DateApres(textes, ReLibelleDate());
                if (fecha is null)
                {
                    // Sans libellé « Date » : une date sans année, puis la première date des
                    // lignes du document, puis les dates relevées par OCR.
                    fecha = DateSansAnnee(textes) ?? lignesFacture.Select(PremiereDate).FirstOrDefault(d => d != null)
                        ?? textes.Select(DateOcrLibelle).FirstOrDefault(d => d != null)
                        ?? textes.Select(DateOcr).FirstOrDefault(d => d != null) ?? "";
                }
            }
            return new(
                numero,
                fecha,
                Valeur(rangees, ReLibelleEcheance(), PremiereDate) ?? DateApres(textes, ReLibelleEcheance()) ?? "",
                textes.Select(t => ReObjet().Match(t)).FirstOrDefault(m => m.Success)?.Groups[1].Value.Trim() ?? "",
                conditions,
                Tiers(rangees),
                lignesAvecTaux,
                totalHT,
                totalTTC,
                especes,
                Devise(textes),
                "",
                retenueIrpf);

            // Le montant à côté du libellé dans les rangées ; null sans montant.
            decimal? ReadAmountField(Regex libelle, bool dernier) => MontantApres(rangees, libelle, dernier) is var v && v != 0 ? v : null;

            bool ContainsAmount(decimal v) => v != 0 && montantsLus.Any(m => Math.Abs(m - v) <= 0.01m);

            // A larger amount of the page that the total, taxed at the read rate, gives to the cent.
            bool IsTotalConsistentRounded(decimal m) => m > totalTTC && Math.Abs(Math.Round(totalTTC * (1 + tva / 100), 2) - m) <= 0.01m;

            bool SumMatchesTotals(List<LignePdf> ls)
            {
                if (ls.Count == 0)
                    return false;
                // The HT total is tried first with a 0.05 tolerance; the TTC check then adds each
                // line's own VAT rate.
                if (totalHT != 0 && Math.Abs(ls.Sum(l => l.Quantite * l.PrixUnitaireHT) - totalHT) <= 0.05m)
                    return true;
                return totalTTC != 0
                    && Math.Abs(ls.Sum(l => l.Quantite * l.PrixUnitaireHT * (1 + l.TauxTva / 100)) - totalTTC) <= 0.05m;
            }

            bool IsSingleUnitTotal(LignePdf l) =>
                l.Quantite == 1 && new[] { totalHT, totalTTC }.Any(t =>
                    t != 0 && (Math.Abs(l.PrixUnitaireHT - t) <= 0.02m
                        || Math.Abs(l.PrixUnitaireHT * (1 + l.TauxTva / 100) - t) <= 0.02m));

            bool PageHasVatAmount(decimal t)
            {
                // The rate is applied to the TTC total, so the share is t/(100+t): at 120.00 and 20 %,
                // 120 × 20 / 120 = 20.00; a zero amount never counts as found.
                var montantTva = Math.Round(totalTTC * t / (100 + t), 2);
                return montantTva != 0 && montantsPage.Contains(montantTva);
            }

            bool IsRateWithinTolerance(decimal t) =>
                Math.Abs(totalHT * (1 + t / 100) - totalTTC) <= 0.05m;

            // The second value is what is left of TTC after applying rate t to HT, rounded to cents;
            // it must be a positive amount below HT that was read on the page to count.
            (decimal, decimal) ComputeVatPair(decimal t) =>
                (t, Math.Round(totalTTC - totalHT * (1 + t / 100), 2));

            bool IsPlausibleVatAmount((decimal, decimal) x) =>
                x.Item2 > 0 && x.Item2 < totalHT && montantsLus.Contains(x.Item2);

            bool IsPlausibleAmount(decimal v) =>
                v > 0 && (totalTTC == 0 || v <= totalTTC + 0.01m);
        }
    }
}
