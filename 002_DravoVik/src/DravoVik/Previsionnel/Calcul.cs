namespace DravoVik.Previsionnel;

/// <summary>
/// Calendrier des échéances et des hypothèses : premier jour du mois, fréquences admises,
/// dates d'un échéancier dans une période ; et le prévisionnel qui s'en sert.
///
/// Le prévisionnel part du solde de chaque compte (saisi ou dernier solde de relevé, reporté des
/// mouvements passés depuis), puis projette douze mois à partir du mois en cours : échéances,
/// dépenses courantes (fixées, ou estimées sur l'historique) et hypothèses des scénarios choisis.
/// Seuls les flux datés après aujourd'hui comptent : le passé est déjà dans le solde.
/// </summary>
public static class Calcul
{
    /// <summary>Mois projetés, le mois en cours compris (l'écran en montre douze).</summary>
    public const int NombreMois = 12;

    /// <summary>Âge en jours au-delà duquel le solde de départ d'un compte est signalé ancien.</summary>
    public const int JoursSoldeAncien = 30;

    /// <summary>Horizon en jours des prochaines recettes et échéances listées.</summary>
    public const int JoursProchaines = 30;

    /// <summary>Mois complets d'historique, avant le mois en cours, qui estiment les dépenses courantes.</summary>
    public const int MoisEstimes = 3;

    /// <summary>Fréquences admises, en mois (null : une seule fois).</summary>
    public static readonly int[] Frequences = [1, 2, 3, 6, 12];

    /// <summary>Premier jour du mois de la date donnée.</summary>
    public static DateOnly Premier(DateOnly d) => new(d.Year, d.Month, 1);

    /// <summary>
    /// Dates d'un échéancier comprises dans la période <paramref name="du"/> (exclu) à
    /// <paramref name="au"/> (inclus), dans l'ordre. Sans fréquence, la seule date est le début ;
    /// sinon une date tous les <paramref name="frequenceMois"/> mois à partir du mois du début, au
    /// jour donné ramené à la longueur du mois, jamais avant le début ni après la fin.
    /// </summary>
    public static IEnumerable<DateOnly> Occurrences(DateOnly debut, int? frequenceMois, int jour,
        DateOnly? fin, DateOnly du, DateOnly au)
    {
        if (frequenceMois is not > 0)
        {
            if (debut > du && debut <= au && (fin is null || debut <= fin)) yield return debut;
            yield break;
        }
        for (var mois = Premier(debut); mois <= au && (fin is null || mois <= fin); mois = mois.AddMonths(frequenceMois.Value))
        {
            var date = new DateOnly(mois.Year, mois.Month, Math.Min(jour, DateTime.DaysInMonth(mois.Year, mois.Month)));
            if (date >= debut && date > du && date <= au && (fin is null || date <= fin)) yield return date;
        }
    }

    /// <summary>
    /// Prévisionnel sur <see cref="NombreMois"/> mois à partir du mois de <paramref name="aujourdhui"/>,
    /// avec les hypothèses des <paramref name="scenarios"/> choisis ; sans eux, le même calcul sert
    /// le point bas de l'accueil.
    /// </summary>
    public static PrevisionnelDto Calculer(Situation situation, DateOnly aujourdhui, IEnumerable<ScenarioDto> scenarios)
    {
        var premier = Premier(aujourdhui);
        var fin = premier.AddMonths(NombreMois).AddDays(-1);   // dernier jour du dernier mois

        // Départ de chaque compte : le plus récent du solde saisi et du dernier solde de relevé (le
        // saisi à égalité), reporté des mouvements passés après lui.
        var comptes = new List<DepartCompteDto>();
        var bandeaux = new List<BandeauDto>();
        foreach (var c in situation.Comptes)
        {
            var releve = situation.Soldes.Where(s => s.CompteId == c.Id).OrderBy(s => s.Date).LastOrDefault();
            (decimal Solde, DateOnly Date, bool Saisi)? ancre = releve is null ? null : (releve.Solde, releve.Date, false);
            if (c is { SoldeSaisi: { } saisi, SoldeSaisiLe: { } le } && (ancre is null || le >= ancre.Value.Date))
                ancre = (saisi, le, true);
            if (ancre is not { } a)
            {
                comptes.Add(new(c.Id, c.Nom, null, null, false));
                bandeaux.Add(new("solde_inconnu", c.Id, c.Nom, null));
                continue;
            }
            var depuis = situation.Historique.Where(m => m.CompteId == c.Id && m.Date > a.Date && m.Date <= aujourdhui).ToList();
            var date = depuis.Select(m => m.Date).Append(a.Date).Max();   // le solde vaut à la date du dernier mouvement reporté
            comptes.Add(new(c.Id, c.Nom, a.Solde + depuis.Sum(m => m.Montant), date, a.Saisi));
            if (date < aujourdhui.AddDays(-JoursSoldeAncien)) bandeaux.Add(new("solde_ancien", c.Id, c.Nom, date));
        }
        var soldeDepart = comptes.Sum(c => c.Solde ?? 0m);

        // Flux prévus, de demain à la fin de l'horizon (Occurrences exclut sa borne basse).
        // Le signe d'une échéance en donne le genre : positive, une recette.
        var mouvements = situation.Echeances.SelectMany(e => Occurrences(e.Debut, e.FrequenceMois, e.Jour, e.Fin, aujourdhui, fin)
            .Select(d => new MouvementPrevuDto(d, e.Libelle, e.Montant,
                e.Montant > 0 ? GenrePrevu.Recette : GenrePrevu.Echeance, e.Id))).ToList();

        // Dépenses courantes : un montant par mois, en fin de mois, au prorata des jours restants
        // pour le mois en cours ; libellé vide, l'écran y met le sien.
        var depenses = situation.DepensesCourantesFixees ?? Estimer(situation, premier);
        for (var mois = premier; mois <= fin; mois = mois.AddMonths(1))
        {
            var dernier = mois.AddMonths(1).AddDays(-1);
            var montant = mois == premier ? Math.Round(depenses * (dernier.Day - aujourdhui.Day) / dernier.Day, 2) : depenses;
            if (montant != 0m) mouvements.Add(new(dernier, "", -montant, GenrePrevu.DepensesCourantes, null));
        }

        // Hypothèses des scénarios choisis, au jour de leur date.
        var choisis = scenarios.ToList();
        mouvements.AddRange(choisis.SelectMany(s => s.Hypotheses.SelectMany(h =>
            Occurrences(h.Date, h.FrequenceMois, h.Date.Day, h.Fin, aujourdhui, fin)
                .Select(d => new MouvementPrevuDto(d, h.Libelle, h.Montant, GenrePrevu.Hypothese, s.Id)))));
        mouvements = mouvements.OrderBy(m => m.Date).ToList();

        // Les mois s'enchaînent : chacun part du solde de fin du précédent ; la chaîne sans
        // simulation est la même, hypothèses ôtées. Les montants restent signés.
        var douze = new List<MoisPrevuDto>();
        decimal solde = soldeDepart, reel = soldeDepart;
        for (int k = 0; k < NombreMois; k++)
        {
            var mois = premier.AddMonths(k);
            decimal Somme(GenrePrevu g) => mouvements.Where(m => m.Genre == g && Premier(m.Date) == mois).Sum(m => m.Montant);
            var (recettes, echeances, courantes, hypotheses) = (Somme(GenrePrevu.Recette), Somme(GenrePrevu.Echeance),
                Somme(GenrePrevu.DepensesCourantes), Somme(GenrePrevu.Hypothese));
            douze.Add(new(mois.Year, mois.Month, solde, recettes, echeances, courantes, hypotheses,
                solde + recettes + echeances + courantes + hypotheses, reel + recettes + echeances + courantes));
            (solde, reel) = (douze[^1].SoldeFin, douze[^1].SoldeFinSansSimulation);
        }

        // Point bas : le mois au plus faible solde de fin, le premier à égalité.
        PointBasDto PointBas(Func<MoisPrevuDto, decimal> selon)
        {
            var m = douze.MinBy(selon)!;
            return new(m.Annee, m.Mois, selon(m));
        }

        return new(aujourdhui, soldeDepart, comptes, douze, PointBas(m => m.SoldeFin), PointBas(m => m.SoldeFinSansSimulation),
            choisis.Count > 0, depenses, situation.DepensesCourantesFixees is not null, mouvements,
            mouvements.Where(m => m.Genre is GenrePrevu.Recette or GenrePrevu.Echeance
                && m.Date <= aujourdhui.AddDays(JoursProchaines)).ToList(),
            bandeaux);
    }

    /// <summary>
    /// Dépenses courantes mensuelles estimées : moyenne des débits des <see cref="MoisEstimes"/> mois
    /// complets avant le mois en cours, virements entre comptes et échéances connues ôtés.
    /// </summary>
    private static decimal Estimer(Situation situation, DateOnly premier)
    {
        var echeances = situation.Echeances.Select(e => e.CleLibelle).ToHashSet();
        return Math.Round(Recurrents.SansVirements(situation.Historique)
            .Where(m => m.Montant < 0m && m.Date >= premier.AddMonths(-MoisEstimes) && m.Date < premier
                && !echeances.Contains(Recurrents.Normaliser(m.Libelle)))
            .Sum(m => -m.Montant) / MoisEstimes, 2);
    }
}
