namespace DravoVik.Previsionnel;

/// <summary>
/// Calendrier des échéances et des hypothèses : premier jour du mois, fréquences admises,
/// dates d'un échéancier dans une période.
/// </summary>
public static partial class Calcul
{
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
}
