namespace DravoVik;

/// <summary>Écriture à rapprocher : entrée du moteur pur, sans dépendance de persistance.</summary>
public sealed record Candidat(Guid Id, DateOnly Date, decimal Montant);

/// <summary>Rapprochement d'une facture avec les mouvements libres d'un relevé. Cœur pur.</summary>
public static class Rapprochement {
    /// <summary>Écriture libre de même montant (dépense négative, recette positive), datée au plus tard 5 jours
    /// après la facture et au plus tôt 2 jours avant (décalage banque/saisie). Renvoie null sans correspondance
    /// non ambiguë : deux candidats possibles, ou aucun, c'est au client de proposer.</summary>
    public static Guid? Chercher(IReadOnlyList<Candidat> libres, Sens sens, decimal total, DateOnly date) {
        // Bank movements are signed, so an expense of 40 matches a movement of -40 and an income
        // of 40 matches +40.
        decimal attendu = sens == Sens.Depense ? -total : total;
        var ids = libres
            .Where(c => c.Montant == attendu
                && c.Date >= date.AddDays(-2)
                && c.Date <= date.AddDays(5))
            .Take(2).ToList();
        // Take(2) is enough to tell one match from several: a single candidate gives its id, while
        // zero or two or more give null so the client proposes.
        return ids is [var seul] ? seul.Id : null;
    }
}
