namespace DravoVik.ViewModels;

/// <summary>Une ligne de la liste des hypothèses, avec ses montants déjà formatés pour l'affichage.</summary>
public sealed record LigneHypothese(
    int Index,
    HypotheseDto H,
    string Montant,
    bool Negatif,
    string Date,
    string Frequence,
    string Fin)
{
    /// <summary>
    /// Exposes the label directly so the row can bind to it without going through H.
    /// </summary>
    public string Libelle => H.Libelle;
}
