/*
 * Turns one table row of PDF text cells into an article line (label, quantity, unit price, VAT
 * rate), or returns null when the row is not an article. It scans the cells from right to left and
 * collects numbers, flagging percentages, until the first cell that is not a number. The cells
 * left of that point, that cell included, become the label. Total, VAT and already-paid rows are
 * rejected. It then tries a fixed series of arithmetic hypotheses (quantity × price = total, with
 * or without VAT, discounts or multipliers) and returns the first that fits within the
 * AmountsMatch tolerance. It calls itself again when a trailing cell should be dropped.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

public static partial class LecturePdfLocale
{
    /// <summary>Convertit une ligne de tableau (désignation puis montants) en ligne d'article : désignation, quantité, prix unitaire et taux de TVA. Retourne null si la ligne n'est pas un article (total, TVA, déjà payé, etc.).</summary>
    private static LignePdf? LigneArticle(Rangee r, decimal tvaDocument, double[] colonnesMontant)
    {
        List<Cellule> cellules = r.Cellules;
        // A trailing "-" cell in a row of at least three cells is retried without that cell, and a
        // hit is forced to a 0 % VAT rate. On a miss the full row goes on, and the scan below
        // skips the "-" once numbers have been collected.
        if (cellules?.Count >= 3 && cellules[^1]?.Texte == "-") {
            LignePdf? avecTrait = LigneArticle(new Rangee([.. cellules.Take(cellules.Count - 1)]), tvaDocument, colonnesMontant);
            if (avecTrait is not null) {
                return avecTrait with { TauxTva = 0m };
            }
        }

        double? colonneMontant = colonnesMontant?.FirstOrDefault();
        // True when the row's first cell starts at or to the right of at least one known amount
        // column. Several short-row shortcuts below are allowed only when this holds.
        bool colonnesDejaConnues = colonnesMontant is not null && r.Cellules.Count > 0 && colonnesMontant.Any(c => r.Cellules[0].X >= c);

        // The scan runs right to left but inserts at index 0, so the numbers end up in reading
        // order.
        List<(decimal Montant, bool Pourcentage)> nombres = [];
        bool quantiteDejaSeparee = false;
        // Stays true only while every plain (non-percentage) number has the cents form checked by
        // ReCentimes. Splitting a cell into space-separated digit groups clears it.
        bool montantsFrancs = true;
        // When the loop stops, i is the index of the cell that stopped it, or -1 if every cell was
        // numeric.
        int i = r.Cellules.Count - 1;
        for (; i >= 0; i--) {
            string s = r.Cellules[i].Texte.Replace("€", "").Replace("EUR", "").Trim();
            if (s.Length > 1 && (s[^1] == ')' || s[^1] == ']' || s[^1] == '|') && char.IsDigit(s[^2])) {
                s = s[..^1]; // artefact de parenthèse/crochet/barre collé juste après le chiffre final ("20,19)", "8,005|")
            }

            // Once numbers exist, a cell matching ReUnite is skipped without ending the scan.
            if (!ReUnite().IsMatch(s) || nombres.Count <= 0) {
                Match verifQty = ReQuantiteFoisPrix().Match(s);
                // A single cell matching ReQuantiteFoisPrix gives two numbers, quantity then
                // price, and marks the quantity as already separated.
                if (verifQty.Success && Montant(verifQty.Groups[1].Value) is decimal qtE && Montant(verifQty.Groups[2].Value) is decimal prE) {
                    nombres.InsertRange(0, [(qtE, false), (prE, false)]);
                    quantiteDejaSeparee = true;
                    continue;
                }

                // A "-" met after some numbers is skipped in the same way.
                if (s != "-" || nombres.Count <= 0) {
                    Match verifUnite = ReQuantiteUnite().Match(s);
                    if (verifUnite.Success) {
                        s = verifUnite.Groups[1].Value;
                    }

                    if (Montant(s) is null) {
                        // An unparsable cell made only of space-separated digit groups, each at
                        // most 100, is read as several numbers. For example "2 15" gives 2 and 15.
                        string[] morceaux = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (morceaux is not null && morceaux.Length > 1 && morceaux.All(p => p.All(char.IsDigit) && Montant(p) is decimal mp && mp <= 100)) {
                            nombres.InsertRange(0, morceaux.Select(p => (Montant(p)!.Value, false)));
                            montantsFrancs = false;
                            continue;
                        }
                    }

                    // A trailing % is removed before parsing, and the cell is flagged as a
                    // percentage. The first non-numeric cell ends the scan.
                    if (Montant(s.TrimEnd('%').Trim()) is not decimal val) {
                        break;
                    }

                    if (val >= 1000000 && s.All(char.IsDigit)) { // numéro de compte : jamais un montant à cet ordre de grandeur sans centimes
                        break;
                    }

                    nombres.Insert(0, (val, s.EndsWith('%')));
                    if (!s.EndsWith('%')) {
                        montantsFrancs &= ReCentimes().IsMatch(s);
                    }
                }
            }
        }

        // The label is cells 0..i, including the cell that stopped the scan.
        string texte = string.Join(" ", r.Cellules.Take(i + 1).Select(c => c.Texte)).Trim();

        if (ReTotal().IsMatch(texte)) {
            return null;
        }

        if (ReDejaPaye().IsMatch(texte)) {
            return null;
        }

        // Besides the joined label, the single cell next to the numbers is also checked for total
        // or VAT wording.
        if (i >= 0) {
            string derniereCellule = r.Cellules[i].Texte;
            if (ReTotal().IsMatch(derniereCellule) || ReTotalHT().IsMatch(derniereCellule) || ReLibelleTva().IsMatch(derniereCellule)) {
                return null;
            }
        }

        // A label without letters is accepted, and emptied, only when quantity × price came from
        // one cell, or when amount columns are known and there are at least three numbers.
        if (!texte.Any(char.IsLetter)) {
            if (!quantiteDejaSeparee && (colonneMontant is null || nombres.Count < 3 || !colonnesDejaConnues)) {
                return null;
            }

            texte = "";
        }

        // When the last label cell matches ReQuantiteDebut with a positive number and letters
        // after it, that number is prepended as a quantity. The label text itself is left
        // unchanged.
        if (nombres.Count >= 2 && r.Cellules.Take(i + 1).LastOrDefault() is Cellule dernier && ReQuantiteDebut().Match(dernier.Texte.Trim()) is { Success: true } verifDebut && Montant(verifDebut.Groups[1].Value) is decimal qty && qty > 0 && verifDebut.Groups[2].Value.Any(char.IsLetter)) {
            nombres.Insert(0, (qty, false));
        }

        // With two cent-formatted numbers they are read as unit price and line amount. A leading
        // quantity in the label is tried first: label "2 Câble" with 5,00 and 10,00 gives quantity
        // 2, price 5 and label "Câble".
        if (nombres.Count == 2 && colonnesDejaConnues && montantsFrancs) {
            if (!nombres.Any(n => n.Pourcentage) && nombres[1].Montant != 0) {
                decimal pu = nombres[0].Montant, montant = nombres[1].Montant;
                Match vq = ReQuantiteDebut().Match(texte);
                if (vq is { Success: true } && Montant(vq.Groups[1].Value) is decimal qK && qK > 0 && AmountsMatch(qK * pu, montant)) {
                    return new LignePdf(vq.Groups[2].Value.Trim(), qK, pu, tvaDocument);
                }

                if (AmountsMatch(pu, montant)) {
                    return new LignePdf(texte, 1m, pu, tvaDocument);
                }
            }
        }

        // A single number is the line amount. A leading label quantity divides it: "4 Vis" with
        // 10,00 gives quantity 4 at 2.5.
        if (nombres.Count == 1 && colonnesDejaConnues && montantsFrancs && !nombres[0].Pourcentage && nombres[0].Montant != 0) {
            decimal montant = nombres[0].Montant;
            Match vqD = ReQuantiteDebut().Match(texte);
            if (vqD is { Success: true } && Montant(vqD.Groups[1].Value) is decimal qtD) {
                if (qtD > 0) {
                    return new LignePdf(vqD.Groups[2].Value.Trim(), qtD, Math.Round(montant / qtD, 6), tvaDocument);
                }
            }

            return new LignePdf(texte, 1m, montant, tvaDocument);
        }

        // Shipping costs are accepted with one number even when no amount columns are known.
        if (nombres.Count == 1 && !nombres[0].Pourcentage && nombres[0].Montant != 0 && ReFraisPort().IsMatch(texte)) { //  Frais de port (une seule colonne) : un nombre restant
            return new LignePdf(texte, 1m, nombres[0].Montant, tvaDocument);
        }

        // Every path below needs at least three numbers, which also keeps nombres[^1] valid
        // further down.
        if (nombres.Count < 3) {
            return null;
        }

        // Candidates are the plain numbers with their index in nombres. The percentages (remises)
        // serve both as discount and as VAT candidates.
        List<(decimal Montant, int Index)> candidats = [.. nombres.Select((n, k) => (Montant: n.Montant, Index: k)).Where(c => !nombres[c.Index].Pourcentage)];
        List<(decimal Montant, bool Pourcentage)> remises = [.. nombres.Where(n => n.Pourcentage)];
        if (candidats.Count >= 3) {
            (decimal Montant, int Index) totTtc = candidats[^1];
            // Pattern price, usual rate, total, with the quantity taken from the label start.
            if (candidats.Count == 3 && TauxUsuels.Contains(candidats[1].Montant)) {
                Match vqx = ReQuantiteDebut().Match(texte);
                if (vqx is { Success: true } && Montant(vqx.Groups[1].Value) is decimal qtx && qtx > 0 && AmountsMatch(qtx * candidats[0].Montant, totTtc.Montant)) {
                    return new LignePdf(vqx.Groups[2].Value.Trim(), qtx, candidats[0].Montant, candidats[1].Montant);
                }
            }

            // Four or more values where the second-to-last is an integer from 1 to 366 are read as
            // quantity, price, multiplier, total. For example 2, 10, 30, 600 gives quantity 2 at
            // 300.
            if (candidats.Count >= 4) {
                decimal multiplicateur = candidats[^2].Montant;
                if (multiplicateur >= 1 && multiplicateur <= 366 && multiplicateur == Math.Floor(multiplicateur) && candidats[^4].Montant > 0 && AmountsMatch(candidats[^4].Montant * candidats[^3].Montant * multiplicateur, totTtc.Montant)) {
                    return new LignePdf(texte, candidats[^4].Montant, candidats[^3].Montant * multiplicateur, ResolveVatRate(remises));
                }
            }

            // With a zero total and a value above 1 repeated before it, the row is reparsed
            // without its last cell.
            if (totTtc.Montant == 0 && r.Cellules.Count > 1) {
                if (candidats.Take(candidats.Count - 1).Where(x => x.Montant != 0 && x.Montant > 1).GroupBy(x => x.Montant).Any(g => g.Count() >= 2)) {
                    return LigneArticle(new Rangee([.. r.Cellules.Take(r.Cellules.Count - 1)]), tvaDocument, colonnesMontant);
                }
            }

            // Any other zero total gives the first positive value as quantity and a price of 0.
            if (totTtc.Montant == 0) {
                decimal premier = candidats.FirstOrDefault(x => x.Montant > 0).Montant;
                return new LignePdf(texte, premier > 0 ? premier : 1m, 0m, ResolveVatRate(remises));
            }

            // Pattern quantity, net unit price, gross unit price, total under the document rate.
            // With rate 20, the values 3, 10, 12, 36 give quantity 3 at 36 / (3 × 1.2) = 10.
            if (remises.Count == 0 && candidats.Count == 4 && tvaDocument > 0 && candidats[0].Montant > 0 && candidats[1].Montant < candidats[2].Montant && AmountsMatch(candidats[1].Montant * (1 + tvaDocument / 100m), candidats[2].Montant) && AmountsMatch(candidats[0].Montant * candidats[2].Montant, totTtc.Montant)) {
                return new LignePdf(texte, candidats[0].Montant, Math.Round(totTtc.Montant / (candidats[0].Montant * (1 + tvaDocument / 100m)), 6), tvaDocument);
            }

            // Index here equals the position in nombres, because Take starts at 0.
            List<(decimal Montant, bool Pourcentage, int Index)> avantTotal = [.. nombres.Take(totTtc.Index).Select((n, k) => (n.Montant, n.Pourcentage, Index: k))];
            // A rate is a percentage in (0, 30] or a plain value listed in TauxUsuels.
            List<(decimal Montant, bool Pourcentage, int Index)> taux = [.. avantTotal.Where(n => n.Pourcentage ? n.Montant > 0 && n.Montant <= 30 : TauxUsuels.Contains(n.Montant))];
            (decimal Quantite, bool QuantiteAvant, decimal Taux) retenu = (
                from p in avantTotal.Where(x => !x.Pourcentage && x.Montant != 0).Reverse()
                from q in avantTotal.Where(x => !x.Pourcentage && x.Index != p.Index && x.Montant > 0).Reverse()
                from tx in taux.Where(t => t.Index != p.Index && t.Index != q.Index)
                where Math.Abs(q.Montant * p.Montant * (1 + tx.Montant / 100m) - totTtc.Montant) <= 0.02m + q.Montant * 0.006m
                select (Quantite: q.Montant, QuantiteAvant: q.Index < p.Index, Taux: tx.Montant)).ToList()
                .OrderByDescending(e => e.Quantite == Math.Floor(e.Quantite))
                .ThenByDescending(e => e.QuantiteAvant)
                .FirstOrDefault();
            // The query above tests every price p, quantity q and rate tx such that q × p × (1 +
            // tx/100) is within 0.02 + 0.6 % of q of the total. It prefers an integral quantity,
            // then a quantity left of the price. For example 2, 10, 20, 24 gives quantity 2 and
            // rate 20. The default tuple has Quantite 0 when nothing fits.
            if (retenu.Quantite > 0) {
                return new LignePdf(texte, retenu.Quantite, Math.Round(totTtc.Montant / (retenu.Quantite * (1 + retenu.Taux / 100m)), 6), retenu.Taux);
            }

            decimal pht = candidats[0].Montant;
            // The first candidate is a net amount with the same sign as the total and smaller than
            // it. Every other value must equal the net amount, the total, their difference, or a
            // usual rate. For example 100, 20, 120 at rate 20 gives quantity 1 at 100.
            if (pht != 0 && Math.Abs(pht) < Math.Abs(totTtc.Montant) && (pht > 0) == (totTtc.Montant > 0) && candidats.Skip(1).All(x => AmountsMatch(x.Montant, pht) || AmountsMatch(x.Montant, totTtc.Montant) || AmountsMatch(x.Montant, totTtc.Montant - pht) || TauxUsuels.Contains(x.Montant))) {
                decimal tauxPht = taux.Select(x => x.Montant).Append(tvaDocument).FirstOrDefault(t => t > 0 && AmountsMatch(pht * (1 + t / 100m), totTtc.Montant));
                if (tauxPht > 0) {
                    return new LignePdf(texte, 1m, Math.Round(totTtc.Montant / (1 + tauxPht / 100m), 6), tauxPht);
                }
            }

            // Adjacent candidate pairs are read right to left as quantity then price. For 12.5, 2,
            // 25 the product matches, and because 2 is a positive integer smaller than 12.5 the
            // pair is swapped: quantity 2 at 12.5.
            for (int k = candidats.Count - 2; k >= 1; k--) {
                decimal qte = candidats[k - 1].Montant, pu = candidats[k].Montant, total = candidats[^1].Montant;
                if (qte != 0 && (qte < 0) == (total < 0)) {
                    if (AmountsMatch(qte * pu, total)) {
                        if (pu != Math.Floor(pu) || !(pu > 0) || !(pu < qte)) {
                            // The price is kept when quantity × price rounds to the exact total.
                            // Otherwise it is recomputed as total / quantity.
                            return new LignePdf(texte, qte, Math.Round(qte * pu, 2) == total ? pu : Math.Round(total / qte, 6), ResolveVatRate(remises));
                        }

                        return new LignePdf(texte, pu, qte, ResolveVatRate(remises));
                    }

                    // Percentages up to 30 are then tried as the VAT that separates the net
                    // product from the total.
                    foreach ((decimal Montant, bool Pourcentage) tv in remises.Where(n => n.Montant > 0 && n.Montant <= 30)) {
                        if (AmountsMatch(qte * pu * (1 + tv.Montant / 100m), total)) {
                            return new LignePdf(texte, qte, pu, tv.Montant);
                        }
                    }
                }
            }

            // The last three candidates are taken as quantity, price and total. For 2, 50, 90 with
            // 10 % the label gets "(remise 10 %)" and the price becomes 45.
            decimal totalLigne = candidats[^1].Montant, prixLigne = candidats[^2].Montant, qteLigne = candidats[^3].Montant;
            foreach ((decimal Montant, bool Pourcentage) remise in remises.Where(n => n.Montant > 0 && n.Montant < 100)) {
                if (qteLigne > 0 && AmountsMatch(qteLigne * prixLigne * (1 - remise.Montant / 100m), totalLigne)) {
                    return new LignePdf($"{texte} (remise {remise.Montant:0.##} %)", qteLigne, Math.Round(totalLigne / qteLigne, 6), ResolveVatRate(remises.Where(n => n != remise)));
                }
            }

            // Discount and VAT are both applied, each taken from a different percentage.
            foreach ((decimal Montant, bool Pourcentage) remise in remises.Where(n => n.Montant > 0 && n.Montant < 100)) {
                foreach ((decimal Montant, bool Pourcentage) tv in remises.Where(n => n != remise && n.Montant > 0 && n.Montant <= 30)) {
                    if (qteLigne > 0 && AmountsMatch(qteLigne * prixLigne * (1 - remise.Montant / 100m) * (1 + tv.Montant / 100m), totalLigne)) {
                        return new LignePdf($"{texte} (remise {remise.Montant:0.##} %)", qteLigne, Math.Round(totalLigne / (qteLigne * (1 + tv.Montant / 100m)), 6), tv.Montant);
                    }
                }
            }

            // A discount may also be a plain number between the price and the total. For 2, 50,
            // 10, 90 this gives quantity 2, a 10 % discount and a price of 45.
            for (int k = candidats.Count - 2; k >= 1; k--) {
                foreach ((decimal Montant, int Index) o in candidats.Take(k).Where(x => x.Montant > 0).Reverse()) {
                    foreach ((decimal Montant, int Index) n in candidats.Skip(k + 1).Take(candidats.Count - k - 2).Where(x => x.Montant > 0 && x.Montant < 100)) {
                        if (AmountsMatch(o.Montant * candidats[k].Montant * (1 - n.Montant / 100m), candidats[^1].Montant)) {
                            return new LignePdf($"{texte} (remise {n.Montant:0.##} %)", o.Montant, Math.Round(candidats[^1].Montant / o.Montant, 6), ResolveVatRate(remises));
                        }
                    }
                }
            }

            // All candidates except the last three are multiplied into one quantity. For 2, 3, x,
            // 10, 60 this gives quantity 6 at 10, and the label gets "(2 × 3)".
            List<decimal> produit = [.. candidats.Take(candidats.Count - 3).Select(x => x.Montant)];
            if (produit.Count >= 2) {
                decimal prod = produit.Aggregate(1m, (a, b) => a * b);
                if (prod > 0 && AmountsMatch(prod * prixLigne, totalLigne)) {
                    return new LignePdf($"{texte} ({string.Join(" × ", produit.Select(d => d.ToString("0.##", CultureInfo.GetCultureInfo("fr-FR"))))})", prod, prixLigne, ResolveVatRate(remises));
                }
            }

            // Last tolerance pass: any positive value before the price, nearest first, times the
            // second-to-last candidate against the total.
            foreach ((decimal Montant, int Index) qt in candidats.Take(candidats.Count - 2).Where(x => x.Montant > 0).Reverse()) {
                if (Math.Abs(qt.Montant * candidats[^2].Montant - candidats[^1].Montant) <= 0.02m + qt.Montant * 0.006m) {
                    return new LignePdf(texte, qt.Montant, Math.Round(candidats[^1].Montant / qt.Montant, 6), ResolveVatRate(remises));
                }
            }
        }

        // Brute force over every ordered triple of numbers, percentages included. Document VAT is
        // tried only when the plain product does not already match, then the plain product, then a
        // percentage discount among the remaining numbers.
        for (int q = 0; q < nombres.Count; q++) {
            for (int k = q + 1; k < nombres.Count; k++) {
                for (int j = k + 1; j < nombres.Count; j++) {
                    decimal qE = nombres[q].Montant, prE = nombres[k].Montant, tE = nombres[j].Montant;
                    if (qE > 0) {
                        List<(decimal Montant, bool Pourcentage)> autres = [.. nombres.Where((_, m) => m != q && m != k && m != j)];
                        if (tvaDocument > 0 && prE > 0 && AmountsMatch(qE * prE * (1 + tvaDocument / 100m), tE) && !AmountsMatch(qE * prE, tE)) {
                            return new LignePdf(texte, qE, Math.Round(tE / (qE * (1 + tvaDocument / 100m)), 6), tvaDocument);
                        }

                        if (AmountsMatch(qE * prE, tE)) {
                            return new LignePdf(texte, qE, prE, ResolveVatRate(autres));
                        }

                        foreach ((decimal Montant, bool Pourcentage) remise in autres.Where(n => n.Pourcentage && n.Montant > 0 && n.Montant < 100)) {
                            if (AmountsMatch(qE * prE * (1 - remise.Montant / 100m), tE)) {
                                return new LignePdf($"{texte} (remise {remise.Montant:0.##} %)", qE, Math.Round(tE / qE, 6), ResolveVatRate(autres.Where(n => n != remise)));
                            }
                        }
                    }
                }
            }
        }

        if (nombres.Count == 3) {
            // Three plain numbers where the first two match and the third is a usual rate give
            // quantity 1 at that rate.
            if (!nombres.Any(n => n.Pourcentage) && TauxUsuels.Contains(nombres[2].Montant) && nombres[1].Montant != 0 && AmountsMatch(nombres[0].Montant, nombres[1].Montant)) {
                return new LignePdf(texte, 1m, nombres[1].Montant, nombres[2].Montant);
            }
        }

        // Final fallback with known columns and a lettered label: a non-zero last number that is
        // not a usual rate, written with cents in the last cell, is read as a single-unit price.
        if (colonnesDejaConnues && texte.Any(char.IsLetter) && !nombres[^1].Pourcentage && nombres[^1].Montant != 0 && !TauxUsuels.Contains(nombres[^1].Montant)
            && ReCentimes().IsMatch(r.Cellules[^1].Texte.Replace("€", "").TrimEnd(')', ']', '|').Trim())) {
            return new LignePdf(texte, 1m, nombres[^1].Montant, tvaDocument);
        }

        return null;

        // Returns the first percentage found in TauxUsuels, or the document rate when none is
        // found.
        decimal ResolveVatRate(IEnumerable<(decimal Montant, bool Pourcentage)> pourcentages) =>
            pourcentages.Where(n => n.Pourcentage && TauxUsuels.Contains(n.Montant)).Select(n => n.Montant).DefaultIfEmpty(tvaDocument).First();
    }
}
