using System.Text.RegularExpressions;

namespace DravoVik.Lecture;

/// <summary>
/// Identification du tiers (émetteur / destinataire) d'une pièce lue en PDF :
/// blocs d'adresse, nom de la société ou de la personne, et NIF.
/// </summary>
public static partial class LecturePdfLocale
{
    /// <summary>La société pour le compte de laquelle les pièces sont lues.</summary>
    public static SocieteLecture Societe { get; set; } = new();

    /// <summary>Un texte est-il plausible comme numéro ? Court, avec des chiffres
    /// (au plus 15), et ni IBAN, ni NIF, ni téléphone, ni date, ni numéro de page.</summary>
    private static bool NumeroPlausible(string t)
    {
        if (t.Length <= 0 || t.Length > 25 || !t.Any(char.IsDigit)
            || t.Count(char.IsDigit) > 15 || ReIban().IsMatch(t))
            return false;
        var nif = ReNifSeul().Match(t);
        // A text that reads as a NIF with a correct key is a tax number, not a document number;
        // one with a wrong key can still be accepted as a number.
        if (nif.Success && NifValide(nif.Value)) return false;
        return !ReNif().IsMatch(t) && !ReTelephone().IsMatch(t)
            && PremiereDate(t) is null && !RePage().IsMatch(t)
            && (t.Length > 4 || !t.EndsWith('-'));
    }

    /// <summary>
    /// La validité de la clé d'un NIF espagnol (NIF, NIE ou CIF) : une erreur de
    /// lecture dans les chiffres ou la lettre de contrôle ressort ainsi, au lieu
    /// d'être rangée comme NIF en silence.
    /// </summary>
    public static bool NifValide(string nif)
    {
        const string CongruenceCif = "JABCDEFGHI";
        string n = new(nif.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
        if (n.StartsWith("ES")) n = n[2..];
        // A nine-character value is the only length checked; any other length returns true, so a
        // short or long value is passed through as valid rather than rejected.
        if (n.Length != 9) return true;           // longueur inhabituelle : rien à dire
        string chiffres;
        // A foreign NIE swaps its leading X, Y or Z for the digit 0, 1 or 2 and is then checked
        // like a personal NIF: for example Y1234567 becomes 11234567 before the modulo 23.
        if ("XYZ".IndexOf(n[0]) is int x && x >= 0)
            chiffres = x + n[1..8];               // étranger : X→0, Y→1, Z→2
        else chiffres = n[..8];
        // Eight digits followed by a letter is the NIF/NIE form; the key letter is the one at
        // position number % 23 in the table, so 12345678 % 23 = 14 gives the letter Z.
        if (chiffres.All(char.IsDigit) && char.IsLetter(n[8]))
            return "TRWAGMYFPDXBNJZSQVHLCKE"[(int)(long.Parse(chiffres) % 23)] == n[8];
        if (char.IsLetter(n[0]) && n[1..8].All(char.IsDigit))     // CIF (personne morale)
        {
            int somme = 0;
            for (int i = 1; i <= 7; i++)
            {
                int d = n[i] - '0';
                // CIF key: digits at odd positions 1, 3, 5 and 7 are doubled and their own digits
                // summed (7 gives 14, then 1 + 4 = 5); digits at even positions are added as they
                // are.
                somme += i % 2 == 1 ? d * 2 / 10 + d * 2 % 10 : d;
            }
            // The outer modulo maps a sum ending in 0 to a key of 0 rather than 10, which keeps
            // the index inside CongruenceCif.
            int controle = (10 - somme % 10) % 10;
            // The control character may be either the digit itself or the letter at the same index
            // in CongruenceCif, so 0 is matched by '0' or 'J'.
            return n[8] == '0' + controle || n[8] == CongruenceCif[controle];
        }
        // Nine characters that fit neither the NIF/NIE form nor the CIF form are reported as
        // invalid.
        return false;
    }

    // ----- Identification du tiers -----

    private static TiersPdf Tiers(List<Rangee> rangees)
    {
        var blocs = BlocsAdresse(rangees);
        var emetteur = blocs.FirstOrDefault(b => b.Emetteur) ?? blocs.FirstOrDefault(b => !b.Destinataire);
        var destinataire = blocs.FirstOrDefault(b => b.Destinataire)
                     ?? blocs.FirstOrDefault(b => b != emetteur);

        // D'abord le bloc émetteur, de préférence celui qui porte un code postal ;
        // puis l'émetteur avant le destinataire si l'un des blocs est le nôtre,
        // l'inverse sinon. Un bloc qui ne livre ni nom ni numéro est sauté au
        // profit du suivant, sauf le dernier.
        var retenu = blocs.Where(b => b.Emetteur).OrderByDescending(b =>
            b.Lignes.Any(l => ReCodePostal().IsMatch(l) || ReCodePostalFin().IsMatch(l)
                           || ReCodePostalMilieu().IsMatch(l))).FirstOrDefault();
        // The order depends on whether our own block is present: when it is, the issuer is tried
        // before the recipient, and otherwise the recipient comes first. retenu always leads, and
        // it may be null.
        var ordre = blocs.Any(b => EstNous(b.Lignes))
                     ? new[] { retenu, emetteur, destinataire }
                     : new[] { retenu, destinataire, emetteur };
        foreach (var b in ordre)
        {
            if (b is null || EstNous(b.Lignes)) continue;
            var tiers = ParserBloc(b.Lignes);
            if (!NomValide(tiers.Societe is not "" ? tiers.Societe : tiers.Nom))
                tiers = tiers with { Nom = "", Societe = "" };
            // An empty block is skipped only while a later usable block remains, so the last
            // candidate that is not ours is always returned, even when it carries nothing.
            if (tiers.Nom == "" && tiers.Societe == "" && tiers.NumeroFiscal == ""
                && b != ordre.LastOrDefault(x => x is not null && !EstNous(x.Lignes)))
                continue;
            // Bloc sans nom : repli sur la mention légale, puis l'en-tête (hors
            // zones du destinataire et des nôtres), puis le domaine du courriel.
            var zonesNous = blocs
                .Where(x => x.Destinataire || EstNous(x.Lignes))
                .Select(x => (x.Debut, x.Derniere)).ToList();
            if (tiers.Nom == "" && tiers.Societe == "")
            {
                string? derive = NomLegal(rangees) ?? NomEnTete(rangees, zonesNous) ?? NomDomaine(rangees);
                if (derive is { Length: > 0 }) tiers = ReSociete().IsMatch(derive)
                    ? tiers with { Societe = derive } : tiers with { Nom = derive };
            }
            if (tiers.NumeroFiscal != "") return tiers;
            // Sans NIF dans ce bloc : les libellés NIF hors des zones du destinataire
            // et des nôtres, chacun avec les deux rangées qui le précèdent.
            var libelles = rangees
                .Select((r, k) => (m: ReNif().Match(r.Texte), k,
                    ligne: string.Join(" ", rangees.Skip(Math.Max(0, k - 2)).Take(Math.Min(k, 2) + 1).Select(x => x.Texte))))
                .Where(x => x.m.Success && !zonesNous.Any(z => x.k >= z.Item1 && x.k <= z.Item2))
                .Select(x => (x.m.Groups[1].Value.Trim(), x.ligne))
                .Where(x => !EstNous([x.Item1]))
                .ToList();
            // D'abord un libellé qui nomme le tiers retenu : nom de la société, ou
            // à défaut celui de la personne.
            string nomTiers = tiers.Societe != "" ? tiers.Societe : tiers.Nom;
            // For the chosen issuer block, falling back to the first NIF label is not allowed,
            // because on that block it may belong to someone else.
            string? nif = libelles.FirstOrDefault(x => Nomme(x.ligne, nomTiers)).Item1
                          ?? (ReferenceEquals(b, retenu)
                              ? null : libelles.FirstOrDefault().Item1);  // repli : le premier libellé, sauf pour le bloc émetteur retenu
            if (nif != null) return tiers with { NumeroFiscal = nif };

            return tiers;
        }

        // Aucun bloc retenu : un nom tiré du document, sinon un NIF sans nom,
        // toujours hors des zones du destinataire et des nôtres.
        var exclues = blocs
            .Where(x => x.Destinataire || EstNous(x.Lignes))
            .Select(x => (x.Debut, x.Derniere)).ToList();
        string? nomBloc = NomLegal(rangees) ?? NomEnTete(rangees, exclues) ?? NomDomaine(rangees);
        if (nomBloc is { Length: > 0 } && NomValide(nomBloc))
        {
            string nifSeul = rangees
                .Select((r, k) => (m: ReNif().Match(r.Texte), k))
                .Where(x => x.m.Success && !exclues.Any(z => x.k >= z.Item1 && x.k <= z.Item2))
                .Select(x => x.m.Groups[1].Value.Trim())
                .Where(n => !EstNous([n])).FirstOrDefault() ?? "";
            return ReSociete().IsMatch(nomBloc)
                ? new TiersPdf("", nomBloc, nifSeul, "", "", "", "", "", "")
                : new TiersPdf(nomBloc, "", nifSeul, "", "", "", "", "", "");
        }
        string nifBloc = rangees
            .Select((r, k) => (m: ReNif().Match(r.Texte), k))
            .Where(x => x.m.Success && !exclues.Any(z => x.k >= z.Item1 && x.k <= z.Item2))
            .Select(x => x.m.Groups[1].Value.Trim())
            .Where(n => !EstNous([n])).FirstOrDefault() ?? "";
        return new TiersPdf("", "", nifBloc, "", "", "", "", "", "");
    }

    /// <summary>Blocs d'adresse alignés en colonne, regroupés par lignes, avec
    /// qualification par libellé s'il y en a (émetteur/destinataire).</summary>
    private static List<Bloc> BlocsAdresse(List<Rangee> rangees)
    {
        var (debutTableau, finTableau) = ZoneTableau(rangees);
        var blocs = new List<Bloc>();
        for (int i = 0; i < rangees.Count; i++)
        {
            if (debutTableau >= 0 && i >= debutTableau && i < finTableau) continue;  // tableau
            if (ReTotalHT().IsMatch(rangees[i].Texte)
                || ReTotalTTC().IsMatch(rangees[i].Texte)
                || ReTotal().IsMatch(rangees[i].Texte)
                || ReTva().IsMatch(rangees[i].Texte))
                continue;                                                 // totaux
            var cellules = rangees[i].Cellules;
            // The label lies in a later cell rather than the first, so the whole row is taken as
            // one cell placed at the first cell's position, and the label can then open the block.
            if (!EstLibelleBloc(cellules[0].Texte) && EstLibelleBloc(rangees[i].Texte))
                cellules = [new Cellule(rangees[i].Texte, cellules[0].X)];
            for (int colonne = 0; colonne < cellules.Count; colonne++)
            {
                var cellule = cellules[colonne];
                // A cell directly followed, less than 60 points to its right, by a cell containing
                // digits is read as a "label : value" field; such a cell never opens a labelled
                // block.
                bool champ = colonne + 1 < cellules.Count
                          && cellules[colonne + 1].X - cellule.X < 60
                          && cellules[colonne + 1].Texte.Any(char.IsDigit);
                if (ReTitreDocument().IsMatch(cellule.Texte))
                {
                    // Le mot « Facture » d'un intitulé de document n'est pas un libellé
                    // de bloc : il n'ouvre pas de bloc, et rompt tout bloc de la même
                    // colonne — sans quoi une adresse de table d'écriture rapporterait
                    // un faux libellé émetteur.
                    foreach (var b in blocs.Where(b => Math.Abs(b.X - cellule.X) < 15))
                        b.Ferme = true;
                    continue;
                }
                Bloc? bloc = EstLibelleBloc(cellule.Texte) && !champ ? null
                                : blocs.LastOrDefault(b => !b.Ferme && Math.Abs(b.X - cellule.X) < 15 && i - b.Derniere <= 2);
                // A line naming us inside someone else's block, where that block already has
                // content beyond its label, starts a new block, so our details don't mix with the
                // third party's.
                if (bloc is not null && EstNous([cellule.Texte]) && !EstNous(bloc.Lignes)
                    && bloc.Lignes.Any(l => !EstLibelleBloc(l)))
                    bloc = null;
                var lignes = DecouperAdresse(cellule.Texte.Trim());
                if (bloc is null)
                {
                    bloc = new Bloc(cellule.X, i, lignes[0]) { ApresTableau = debutTableau >= 0 && i >= finTableau,
                        Champ = champ };
                    blocs.Add(bloc);
                    // The first line already sits in the new block's constructor, so it is removed
                    // here to avoid adding it twice.
                    lignes.RemoveAt(0);
                }
                bloc.Lignes.AddRange(lignes);
                bloc.Derniere = i;
            }
        }
        foreach (var b in blocs)
        {
            if (!b.Champ)
            {
                if (ReLibelleEmetteur().IsMatch(b.Lignes[0]))
                {
                    b.Emetteur = true;
                    b.Lignes[0] = ReLibelleEmetteur().Replace(b.Lignes[0], "");
                }
                else if (ReLibelleClient().IsMatch(b.Lignes[0]))
                {
                    b.Destinataire = true;
                    b.Lignes[0] = ReLibelleClient().Replace(b.Lignes[0], "");
                }
            }
            b.Lignes[0] = b.Lignes[0].Trim(' ', ':', '-');
            b.Lignes.RemoveAll(l => l == "");
        }
        // A block is kept when it carries an issuer or recipient label; an unlabelled one needs
        // two lines before any table, a first line that is not a field, and a postal code, NIF or
        // email somewhere.
        return blocs.Where(b => b.Lignes.Count >= 1
            && (b.Emetteur || b.Destinataire
                || (!b.ApresTableau && b.Lignes.Count >= 2
                    && !IsFieldLine(b.Lignes[0])
                    && b.Lignes.Any(l => ReCodePostal().IsMatch(l) || ReNifSeul().IsMatch(l)
                                      || ReNif().IsMatch(l) || ReEmail().IsMatch(l)))))
            .ToList();
    }

    /// <summary>Un texte tout en minuscules s'ouvre en capitales ; un texte
    /// déjà cassé passe inchangé.</summary>
    private static string NomPropre(string t) =>
        t == t.ToLowerInvariant() ? System.Globalization.CultureInfo.GetCultureInfo("fr-FR").TextInfo.ToTitleCase(t) : t;

    /// <summary>
    /// Le nom lu dans l'en-tête du document (avant le tableau, ou les 15 premières
    /// rangées) : une ligne qui n'est ni un titre, ni un libellé, ni une adresse ;
    /// un nom portant une forme de société est préféré.
    /// </summary>
    private static string? NomEnTete(List<Rangee> rangees,
                                     List<(int Debut, int Derniere)> exclues)
    {
        int fin = ZoneTableau(rangees).Item1;     // fin de l'en-tête : avant l'entête de tableau
        var candidats = new List<string>();
        // Without a table, only the first 15 rows count as the header.
        for (int k = 0; k < (fin < 0 ? Math.Min(15, rangees.Count) : fin); k++)
        {
            if (exclues.Any(z => k >= z.Item1 && k <= z.Item2)) continue;
            // For a row with several cells, the whole row is tried first and then its first cell
            // alone; the first acceptable text wins and stops the row.
            foreach (string brut in rangees[k].Cellules.Count > 1
                ? new[] { rangees[k].Texte, rangees[k].Cellules[0].Texte }
                : new[] { rangees[k].Texte })
            {
                string s = ReFormeOcr().Replace(brut.Trim(), m => m.Groups[1].Success ? ", S.L.U." : ", S.L.");
                if (s.Count(char.IsLetter) < 3 || s.Any(char.IsDigit) || s.Contains('@') || s.Contains(':')
                    || ReTitreDocument().IsMatch(s) || EstLibelleBloc(s) || ReRue().IsMatch(s)
                    || ReChamp().IsMatch(s) || RePays().IsMatch(s) || ReLibelleDate().IsMatch(s)) continue;
                if (!NomValide(s) || EstNous([s])) continue;
                candidats.Add(NomPropre(s));
                break;
            }
        }
        // A name that carries a company form is preferred only when at least three letters remain
        // once the form is removed, so a bare "S.L." does not win.
        return candidats.FirstOrDefault(c => ReSociete().IsMatch(c) && ReFormeJuridique().Replace(c, "").Count(char.IsLetter) >= 3)
               ?? candidats.FirstOrDefault();
    }

    /// <summary>
    /// Le nom tiré du domaine d'une adresse électronique (hors messageries
    /// publiques et hors nous), avec une capitale initiale.
    /// </summary>
    private static string? NomDomaine(List<Rangee> rangees)
    {
        string? d = rangees.SelectMany(r => ReDomaine().Matches(r.Texte))
            .Select(m => m.Groups[1].Value.ToLowerInvariant())
            .FirstOrDefault(d => !ReMessagerie().IsMatch(d) && !EstNous([d]));
        // Only the first letter is raised, so "ejemplo.com" becomes "Ejemplo.com".
        return d is null ? null : char.ToUpperInvariant(d[0]) + d[1..];
    }

    /// <summary>
    /// Un nom plausible : au moins trois lettres, pas plus de chiffres que de
    /// lettres, et ni mot exclu, ni lieu, ni rue, ni libellé de numéro.
    /// </summary>
    private static bool NomValide(string n) =>
        n.Count(char.IsLetter) >= 3 && !ReMotNonNom().IsMatch(n.Trim())
        && !ReMotNonNom().IsMatch(new string(n.Where(c => !char.IsWhiteSpace(c)).ToArray()))
        && !n.Contains(':')
        && n.Count(char.IsDigit) <= n.Count(char.IsLetter) && !ReDebutNonNom().IsMatch(n)
        && !ReLieu().IsMatch(new string(n.Where(c => !char.IsWhiteSpace(c)).ToArray()))
        && !ReRue().IsMatch(n) && !char.IsDigit(n.TrimStart()[0]) && !ReDigitApresVirgule().IsMatch(n)
        && !ReLibelleNumero().IsMatch(n);

    private static string? NomLegal(List<Rangee> rangees) =>
        rangees.Select(r => ReMentionLegale().Match(r.Texte))
               .Where(m => m.Success)
               .Select(m => m.Groups[1].Value.Trim(' ', ',', '-'))
               .FirstOrDefault(n => NomValide(n) && !EstNous([n]));

    /// <summary>Une des lignes nous désigne : notre nom, notre numéro fiscal (avec ou sans « ES ») ou l'un
    /// de nos autres noms (séparés par « ; », « , » ou un retour à la ligne). Une clé vide ne désigne personne.</summary>
    private static bool EstNous(IEnumerable<string> lignes)
    {
        var cles = new[] { Societe.Nom, Societe.NumeroFiscal, "ES" + Societe.NumeroFiscal }
            .Concat(Societe.AutresNoms.Split([';', ',', '\n'])).Select(NormalizeKey)
            .Where(k => k is not "" and not "ES").ToList();
        return cles.Count > 0 && lignes.Any(l => NormalizeKey(l) is var cle && cles.Any(cle.Contains));
    }

    /// <summary>Le texte nomme-t-il ce tiers ? Son nom, forme juridique ôtée, y figure.</summary>
    private static bool Nomme(string texte, string nom) =>
        NormalizeKey(ReFormeJuridique().Replace(nom, "")) is { Length: > 0 } cle && NormalizeKey(texte).Contains(cle);

    /// <summary>Le tiers d'un bloc d'adresse : nom ou société, numéro fiscal, adresse, code postal, ville,
    /// pays, courriel et téléphone ; "" pour ce qui manque.</summary>
    private static TiersPdf ParserBloc(List<string> lignes)
    {
        // Each line is split into its field label, if any, and the value after it.
        var champs = lignes.Select(l => ReChamp().Match(l) is { Success: true } m
            ? new LigneBloc(l, m.Groups[1].Value.ToLowerInvariant(), l[m.Length..].Trim())
            : new LigneBloc(l, "", l.Trim())).ToList();
        var lecteur = new BlockLineReader { bloc = lignes, indexCp = -1 };
        string nif = lecteur.ExtractFirstGroup(ReNif()) is { Length: > 0 } n ? n : lecteur.ExtractFirstGroup(ReNifSeul());
        string cp = "", ville = "", rue = "";
        // The first line holding a postal code gives it, with the town or the street beside it.
        for (int i = 0; i < champs.Count && lecteur.indexCp < 0; i++)
        {
            string v = champs[i].Valeur;
            if (ReCodePostal().Match(v) is { Success: true } a) (cp, ville) = (a.Groups[1].Value, a.Groups[2].Value.Trim());
            else if (ReCodePostalFin().Match(v) is { Success: true } b) (rue, cp) = (b.Groups[1].Value.Trim(' ', ','), b.Groups[2].Value);
            else if (ReCodePostalMilieu().Match(v) is { Success: true } c) (rue, cp, ville) = (c.Groups[1].Value.Trim(), c.Groups[2].Value, c.Groups[3].Value.Trim());
            else continue;
            lecteur.indexCp = i;
        }
        // The name is the line under a name label, else the first line that is neither contact nor postal code.
        lecteur.nomLigne = champs.FirstOrDefault(l => ReChampNom().IsMatch(l.Champ))
            ?? champs.Where((l, i) => i != lecteur.indexCp && !IsContactLine(l)).FirstOrDefault()!;
        string nom = lecteur.nomLigne?.Valeur ?? "";
        string adresse = string.Join(", ", champs.Select((l, i) => (l, i)).Where(lecteur.IsAddressLine)
            .Select(x => x.l.Valeur).Append(rue).Where(t => t != ""));
        return new TiersPdf(ReSociete().IsMatch(nom) ? "" : NomPropre(nom), ReSociete().IsMatch(nom) ? nom : "", nif, adresse, cp, ville,
            champs.FirstOrDefault(l => RePays().IsMatch(l.Valeur))?.Valeur ?? "",
            lecteur.ExtractFirstGroup(ReEmail()), lecteur.ExtractFirstGroup(ReTelephone()));
    }

    private static bool EstLibelleBloc(string t) =>
        ReLibelleEmetteur().IsMatch(t) || ReLibelleClient().IsMatch(t);

    /// <summary>Une cellule d'adresse peut contenir plusieurs lignes, séparées
    /// par « | » dans le rendu des tableaux ou par « - » dans une bannière.</summary>
    private static List<string> DecouperAdresse(string t)
    {
        var lignes = t.Split(" | ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        // A dash is used as the separator only when there is no pipe, there are at least three
        // parts, and the last part is a postal code, so hyphenated names stay whole.
        if (lignes.Count == 1 && t.Split(" - ").Length >= 3 && ReCodePostal().IsMatch(t.Split(" - ")[^1].Trim()))
            lignes = t.Split(" - ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        return lignes.Count > 0 ? lignes : [t];
    }
}
