/*
 * Serves a self-contained demo backend: the constructor builds one sample household in the
 * requested language, with one account, eight movements in a single month, three documents linked
 * to three of those movements, scheduled items, a scenario, an entered balance and one suggestion.
 * Every later call reads or rewrites these in-memory lists. Records are replaced with `with`
 * copies and their version is bumped. Server-only operations return a faulted task. The forecast
 * is computed locally by handing the current lists to the Previsionnel calculation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DravoVik.Services;

/// <summary>
/// Le backend de démonstration, tenu en mémoire, sans serveur. Les données d'exemple suivent
/// la langue demandée.
/// </summary>
public sealed class Demo : IApi
{
    /// <summary>
    /// Shared id of the sample receipt, used both for its document and as its key in the lines
    /// dictionary.
    /// </summary>
    public static readonly Guid IdTicket = new("44444444-4444-4444-4444-444444444442");
    /// <summary>
    /// 20 × 1024 × 1024 = 20,971,520 bytes, the largest file Deposer accepts.
    /// </summary>
    private const long TailleMax = 20L * 1024 * 1024;

    /// <summary>Une petite image, rendue quand aucun fichier n'a été enregistré. En base64,
    /// pour ne pas embarquer un binaire dans le dépôt.</summary>
    public const string PngBase64 =
        "iVBORw0KGgoAAAANSUhEUgAAADAAAAAeCAIAAADlxgqWAAAAOElEQVR42u3OMQ0AMAgAMPyLmoiJ4OLYtRsbhDSpgMa5b5QQEhISEhIS2h7K+qMICQkJCQkJbQ81tQLbUxTj78oAAAAASUVORK5CYII=";

    public string Foyer { get; }
    public string EmailInvite { get; }

    private readonly List<CompteDto> comptes = new();
    private readonly List<MouvementDto> mouvements = new();
    private readonly List<DocumentDto> documents = new();
    /// <summary>
    /// Receipt lines keyed by document id; documents with no entry show an empty line list.
    /// </summary>
    private readonly Dictionary<Guid, List<LigneDto>> lignes = new();
    /// <summary>
    /// Template receipt lines built once in the constructor and copied for each deposited file.
    /// </summary>
    private readonly List<LigneDto> lignesTicket = new();
    /// <summary>
    /// Raw bytes of deposited files keyed by document id; Fichier falls back to the embedded image
    /// for any id not present here.
    /// </summary>
    private readonly Dictionary<Guid, byte[]> fichiers = new();
    private readonly List<EcheanceDto> echeances = new();
    private readonly List<ScenarioDto> scenarios = new();
    /// <summary>
    /// Normalized keys of refused suggestions, checked by Suggestions.
    /// </summary>
    private readonly HashSet<string> refusees = new();
    /// <summary>
    /// Entered balance and its date per account; an account absent here reaches the forecast with
    /// null balance and date.
    /// </summary>
    private readonly Dictionary<Guid, (decimal solde, DateOnly date)> soldes = new();
    /// <summary>
    /// Starts at 1200 and can be set to null by FixerDepensesCourantes; passed as is to the
    /// forecast.
    /// </summary>
    private decimal? depensesCourantes = 1200m;
    private readonly string tiersImport;
    private readonly DateOnly aujourdhui;
    private readonly SuggestionDto telephone;

    /// <summary>
    /// With no year or month, the sample data falls in the current month. Otherwise every movement
    /// and document is dated in the given month. Days used never exceed 21, so any month is valid.
    /// </summary>
    public Demo(string langue, int? annee = null, int? mois = null)
    {
        var an = annee ?? DateTime.Today.Year;
        var mm = mois ?? DateTime.Today.Month;
        string iban, nomCompte, foyer, email;
        string[] tiers;
        // la même trame dans chaque langue — un libellé en dur serait resté en français
        switch (langue)
        {
            case "es":
                iban = "ES00 0000 0000 0000 0000 0000"; nomCompte = "Cuenta corriente";
                foyer = "Familia García"; email = "lucia.garcia@ejemplo.es";
                // The order of this array matters: later code picks counterparties by index (0
                // salary, 1 rent, 2 supermarket, 3 electricity, 6 pharmacy), and index 4 repeats
                // index 2.
                tiers = new[] { "Nómina Reformas Norte", "Alquiler del mes", "Supermercado Sol",
                                "Factura de electricidad", "Supermercado Sol", "Venta Vinted",
                                "Farmacia Central", "Panadería La Espiga" };
                break;
            case "en":
                iban = "ES00 0000 0000 0000 0000 0000"; nomCompte = "Current account";
                foyer = "The Smiths"; email = "emma.smith@example.com";
                tiers = new[] { "Salary Northwind Ltd", "Monthly rent", "Sunny Market",
                                "Electricity bill", "Sunny Market", "Vinted sale",
                                "Central Pharmacy", "Corner Bakery" };
                break;
            default:
                iban = "FR76 0000 0000 0000 0000 0000 000"; nomCompte = "Compte courant";
                foyer = "Famille Martin"; email = "claire.martin@exemple.fr";
                tiers = new[] { "Salaire Atelier Nord", "Loyer du mois", "Supermarché Soleil",
                                "Facture d'électricité", "Supermarché Soleil", "Vente Vinted",
                                "Pharmacie Centrale", "Boulangerie du Coin" };
                break;
        }
        var compte = new CompteDto(new Guid("33333333-3333-3333-3333-333333333333"), nomCompte, iban, 1);
        comptes.Add(compte);
        string nomTicket, nomOrdo, nomFacture;
        switch (langue)
        {
            case "es":
                nomTicket = "tique-supermercado.jpg"; nomOrdo = "tique-farmacia.jpg";
                nomFacture = "factura-electricidad.jpg";
                break;
            case "en":
                nomTicket = "supermarket-receipt.jpg"; nomOrdo = "pharmacy-receipt.jpg";
                nomFacture = "electricity-bill.jpg";
                break;
            default:
                nomTicket = "ticket-supermarche.jpg"; nomOrdo = "ticket-pharmacie.jpg";
                nomFacture = "facture-electricite.jpg";
                break;
        }
        Foyer = foyer;
        EmailInvite = email;
        // Deposited files are attributed to the supermarket counterparty, since they reuse its
        // receipt lines.
        tiersImport = tiers[2];

        (string Designation, decimal Quantite, decimal Prix, decimal Tva)[] denrees;
        switch (langue)
        {
            case "es":
                denrees = new[]
                {
                    ("Leche entera 1 L", 6m, 0.78m, 4m),
                    ("Pan de molde", 1m, 1.35m, 4m),
                    ("Tomates ensalada 1 kg", 1m, 2.10m, 4m),
                    ("Pechuga de pollo 600 g", 1m, 4.95m, 10m),
                    ("Aceite de oliva 1 L", 1m, 6.80m, 10m),
                    ("Detergente líquido", 1m, 5.40m, 21m),
                };
                break;
            case "en":
                denrees = new[]
                {
                    ("Whole milk 1 L", 6m, 0.88m, 5.5m),
                    ("Sliced bread", 1m, 1.45m, 5.5m),
                    ("Salad tomatoes 1 kg", 1m, 2.60m, 5.5m),
                    ("Chicken breast 600 g", 1m, 5.40m, 5.5m),
                    ("Olive oil 1 L", 1m, 7.20m, 5.5m),
                    ("Laundry detergent", 1m, 5.90m, 20m),
                };
                break;
            default:
                denrees = new[]
                {
                    ("Lait demi-écrémé 1 L", 6m, 0.88m, 5.5m),
                    ("Pain de mie", 1m, 1.45m, 5.5m),
                    ("Tomates grappe 1 kg", 1m, 2.60m, 5.5m),
                    ("Blanc de poulet 600 g", 1m, 5.40m, 5.5m),
                    ("Huile d'olive 1 L", 1m, 7.20m, 5.5m),
                    ("Lessive liquide", 1m, 5.90m, 20m),
                };
                break;
        }
        // Each line amount rounds the unit price with tax to cents before multiplying by quantity.
        // Example with the default data: milk 0.88 × 1.055 = 0.9284 → 0.93, × 6 = 5.58; detergent
        // 5.90 × 1.20 = 7.08.
        foreach (var (libelle, qte, pu, tva) in denrees)
            lignesTicket.Add(new LigneDto(Guid.NewGuid(), libelle, qte, pu, tva,
                Math.Round(qte * Math.Round(pu * (1 + tva / 100), 2), 2)));
        // With the default lines the total is 5.58 + 1.53 + 2.74 + 5.70 + 7.60 + 7.08 = 30.23. The
        // day-14 movement uses the negated total, so the receipt and its movement carry the same
        // amount.
        var total = lignesTicket.Sum(l => l.Montant);
        var doc = new DocumentDto(IdTicket, Sens.Depense, TypeDocument.Ticket, "lu", nomTicket, tiers[2],
            new DateOnly(an, mm, 14), total, compte.Id, null, null, 1);
        var doc2 = new DocumentDto(Guid.NewGuid(), Sens.Depense, TypeDocument.Facture, "a_verifier", nomFacture, tiers[3],
            new DateOnly(an, mm, 5), 68.40m, compte.Id, null, null, 1);
        var doc3 = new DocumentDto(Guid.NewGuid(), Sens.Depense, TypeDocument.Ticket, "a_verifier", nomOrdo, tiers[6],
            new DateOnly(an, mm, 18), 14.90m, compte.Id, null, null, 1);
        mouvements.AddRange(new[]
        {
            M(1, tiers[0], 2150m), M(2, tiers[1], -820m),
            M(5, tiers[3], -68.40m, doc2.Id), M(9, tiers[4], -62.15m),
            M(12, tiers[5], 35m), M(14, tiers[2], -total, IdTicket),
            M(18, tiers[6], -14.90m, doc3.Id), M(21, tiers[7], -8.60m),
        });
        // MouvementId is set by position in the array just above: index 5 is the day-14 movement,
        // 2 the day-5 one, 6 the day-18 one. Reordering that array breaks these links.
        documents.AddRange(new[] { doc with { MouvementId = mouvements[5].Id }, doc2 with { MouvementId = mouvements[2].Id }, doc3 with { MouvementId = mouvements[6].Id } });
        // A copy, so that Corriger replacing the receipt's lines leaves the template used by
        // Deposer untouched.
        lignes[IdTicket] = lignesTicket.ToList();

        // le jour de référence tombe dans le mois demandé, celui des mouvements : sans quoi
        // un mois antérieur aurait été calculé depuis la date du jour
        aujourdhui = annee == null && mois == null
            ? DateOnly.FromDateTime(DateTime.Today)
            : new DateOnly(an, mm, Math.Min(DateTime.Today.Day, DateTime.DaysInMonth(an, mm)));
        // Scheduled items below are dated relative to this value, so they move with the chosen
        // month.
        var premier = DravoVik.Previsionnel.Calcul.Premier(aujourdhui);
        // le libellé, dans la langue du foyer
        string libLoyer, libElec, libSalaire, libAssur, libTaxe, libTel, libVac, libVacances;
        switch (langue)
        {
            case "es":
                libLoyer = "Alquiler"; libElec = "Electricidad"; libSalaire = "Nómina";
                libAssur = "Seguro del hogar"; libTaxe = "IBI"; libTel = "Tarifa del móvil";
                libVac = "Vacaciones de verano"; libVacances = "Vacaciones";
                break;
            case "en":
                libLoyer = "Rent"; libElec = "Electricity"; libSalaire = "Salary";
                libAssur = "Home insurance"; libTaxe = "Property tax"; libTel = "Mobile phone plan";
                libVac = "Summer holidays"; libVacances = "Holidays";
                break;
            default:
                libLoyer = "Loyer"; libElec = "Électricité"; libSalaire = "Salaire";
                libAssur = "Assurance habitation"; libTaxe = "Taxe foncière";
                libTel = "Abonnement téléphone"; libVac = "Vacances d'été"; libVacances = "Vacances";
                break;
        }
        // Salary, rent and electricity take the counterparty as their key, so their normalized
        // keys match the labels of the matching movements. Insurance uses a frequency of 12, and
        // the tax has a null frequency.
        echeances.AddRange(new[]
        {
            E(libSalaire, 2150m, 1, premier.AddMonths(-12), tiers[0]),
            E(libLoyer, -820m, 1, premier.AddMonths(-12).AddDays(1), tiers[1]),
            E(libElec, -68.40m, 1, premier.AddMonths(-12).AddDays(4), tiers[3]),
            E(libAssur, -384m, 12, premier.AddMonths(4).AddDays(14)),
            E(libTaxe, -1150m, null, DansLAnnee(aujourdhui, 10, 15)),
        });

        // un scénario d'exemple : une dépense ponctuelle pour les vacances d'été
        var hyp = new List<HypotheseDto>
        {
            new(libVacances, -1500m, DansLAnnee(aujourdhui, 8, 1), null, null),
        };
        // A fixed id, so the sample scenario keeps the same identity across instances.
        scenarios.Add(new ScenarioDto(new Guid("66666666-6666-6666-6666-666666666661"), libVac, hyp, 1));

        // les soldes saisis ancrent le départ
        soldes[compte.Id] = (3240m, aujourdhui);

        // une suggestion pour le foyer de l'exemple : un abonnement jamais reconnu
        telephone = new SuggestionDto(DravoVik.Previsionnel.Recurrents.Normaliser(libTel), libTel,
            -19.99m, 8, premier.AddMonths(1).AddDays(7), compte.Id, 3);

        // Movement factory bound to the sample account and the chosen year and month; only the day
        // varies.
        MouvementDto M(int jour, string libelle, decimal montant, Guid? docId = null) => new(
            Guid.NewGuid(), compte.Id, new DateOnly(an, mm, jour), libelle, montant, docId, 1);

        // The scheduled day of month is taken from the start date, and the key falls back to the
        // label when no counterparty is given.
        EcheanceDto E(string libelle, decimal montant, int? frequence, DateOnly debut, string? cle = null) => new(
            Guid.NewGuid(), libelle, montant, frequence, debut.Day, debut, null, compte.Id,
            DravoVik.Previsionnel.Recurrents.Normaliser(cle ?? libelle), 1);
    }

    /// <summary>Le prochain <paramref name="jour"/>/<paramref name="mois"/> à venir : jamais
    /// dans le passé, jamais aujourd'hui.</summary>
    private static DateOnly DansLAnnee(DateOnly auj, int mois, int jour)
    {
        // A month earlier than today's rolls to next year. Example: today is the 3rd of month 11
        // and month 10 is asked, so next year's month 10 is used.
        var annee = mois >= auj.Month ? auj.Year : auj.Year + 1;
        // The day is clamped to the month length, so asking for the 31st of a 30-day month gives
        // the 30th.
        var d = new DateOnly(annee, mois, Math.Min(jour, DateTime.DaysInMonth(annee, mois)));
        // Example: today is the 20th of month 10 and the 15th of month 10 is asked; the date is
        // not after today, so tomorrow is returned instead.
        return d <= auj ? auj.AddDays(1) : d;
    }

    // ce qui demande le serveur n'est pas disponible en démonstration
    private static Task Indisponible() =>
        Task.FromException(new ApiException(T.Demo_Indisponible));
    /// <summary>
    /// Returns a faulted task instead of throwing, so the error only surfaces when the caller
    /// awaits.
    /// </summary>
    private static Task<R> Indisponible<R>() =>
        Task.FromException<R>(new ApiException(T.Demo_Indisponible));

    public Task<SessionDto> Inscrire(Inscription i) => Indisponible<SessionDto>();
    public Task<SessionDto> Connecter(Connexion c) => Indisponible<SessionDto>();
    /// <summary>
    /// Logging out succeeds without doing anything, since no session exists.
    /// </summary>
    public Task Deconnecter() => Task.CompletedTask;
    /// <summary>
    /// Returns a fresh list, so callers cannot change the stored accounts.
    /// </summary>
    public Task<IReadOnlyList<CompteDto>> Comptes() => Task.FromResult<IReadOnlyList<CompteDto>>([.. comptes]);
    public Task<CompteDto> CreerCompte(NouveauCompte c)
    {
        var nouveau = new CompteDto(Guid.NewGuid(), c.Nom, c.Iban, 1);
        comptes.Add(nouveau);
        return Task.FromResult(nouveau);
    }
    public Task<CompteDto> RenommerCompte(Guid id, RenommerCompte r)
    {
        var i = comptes.FindIndex(c => c.Id == id);
        // Only the name and version change; the IBAN is kept.
        comptes[i] = comptes[i] with { Nom = r.Nom, Version = comptes[i].Version + 1 };
        return Task.FromResult(comptes[i]);
    }

    public Task<IReadOnlyList<MouvementDto>> Mouvements(int annee, int mois, Guid? c)
    {
        var l = new List<MouvementDto>();
        // A null account means movements from every account.
        l.AddRange(mouvements.Where(m => m.Date.Year == annee && m.Date.Month == mois
            && (c == null || m.CompteId == c)));
        return Task.FromResult<IReadOnlyList<MouvementDto>>(l);
    }

    public Task<DocumentDto> Deposer(string chemin, Sens sens, Guid? c)
    {
        // la taille se lit sur le vrai fichier
        try
        { if (new FileInfo(chemin).Length > TailleMax)
              return Task.FromException<DocumentDto>(new ApiException(ApiHttp.Message(System.Net.HttpStatusCode.RequestEntityTooLarge)) { Statut = System.Net.HttpStatusCode.RequestEntityTooLarge }); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        // Every deposit gets the same template lines, each with a fresh id, so the deposited
        // documents share no line ids.
        var l = lignesTicket.Select(l => l with { Id = Guid.NewGuid() }).ToList();
        var d = new DocumentDto(Guid.NewGuid(), sens, TypeDocument.Ticket, "lu",
            Path.GetFileName(chemin), tiersImport, DateOnly.FromDateTime(DateTime.Today),
            l.Sum(l => l.Montant), c ?? comptes[0].Id, null, null, 1);
        // Inserted at the front, so Documents lists the newest deposit first.
        documents.Insert(0, d);
        lignes[d.Id] = l;
        // le fichier est gardé au passage : le détail montre le document déposé
        try { fichiers[d.Id] = File.ReadAllBytes(chemin); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { /* l'absent, déjà assumé */ }
        return Task.FromResult(d);
    }

    public Task<IReadOnlyList<DocumentDto>> Documents(string? etat)
    {
        var l = new List<DocumentDto>();
        // A null state returns all documents.
        l.AddRange(documents.Where(d => etat == null || d.Etat == etat));
        return Task.FromResult<IReadOnlyList<DocumentDto>>(l);
    }

    public Task<DocumentDetailDto> Document(Guid id)
    {
        var d = documents.FirstOrDefault(d => d.Id == id);
        // An unknown id gives a faulted task rather than null.
        if (d == null) return Task.FromException<DocumentDetailDto>(new ApiException(T.Err_Inconnue));
        return Task.FromResult(new DocumentDetailDto(d,
            (lignes.GetValueOrDefault(id) ?? new List<LigneDto>()).ToArray()));
    }

    public Task<DocumentDetailDto> Corriger(DocumentDetailDto d)
    {
        var i = documents.FindIndex(x => x.Id == d.Document.Id);
        // The corrected document is always marked read. Its version comes from the stored record
        // rather than the incoming one, and its existing link to a movement is kept, so a
        // correction never unlinks it.
        var doc = d.Document with { Etat = "lu", Version = documents[i].Version + 1,
            MouvementId = documents[i].MouvementId };
        documents[i] = doc;
        // The incoming lines replace the stored ones as a whole.
        lignes[doc.Id] = d.Lignes.ToList();
        return Task.FromResult(d with { Document = doc });
    }

    public Task Rapprocher(Guid document, Rapprocher r)
    {
        // on retire d'abord l'ancien lien du document, avant de poser le nouveau
        for (int i = 0; i < mouvements.Count; i++)
        {
            // Both tests run on each movement. The document's old link is cleared first, so a
            // movement that was already linked to this document is relinked by the second test.
            if (mouvements[i].DocumentId == document)
                mouvements[i] = mouvements[i] with { DocumentId = null };
            if (mouvements[i].Id == r.MouvementId)
                mouvements[i] = mouvements[i] with { DocumentId = document };
        }
        var j = documents.FindIndex(x => x.Id == document);
        // The document side is updated after the loop, so both sides point at each other.
        documents[j] = documents[j] with { MouvementId = r.MouvementId, Version = documents[j].Version + 1 };
        return Task.CompletedTask;
    }

    public Task<byte[]> Fichier(Guid id)
        => Task.FromResult(fichiers.GetValueOrDefault(id) ?? Convert.FromBase64String(PngBase64));

    // le résumé du mois, tiré des mouvements et des documents en mémoire
    public Task<ResumeMois> Resume(int annee, int mois)
    {
        var du = mouvements.Where(m => m.Date.Year == annee && m.Date.Month == mois).ToList();
        return Task.FromResult(new ResumeMois(annee, mois,
            -du.Where(m => m.Montant < 0).Sum(m => m.Montant),
            du.Where(m => m.Montant > 0).Sum(m => m.Montant),
            documents.Count(d => d.Etat == "a_verifier"),
            documents.Count(d => d.Etat == "lu" && d.MouvementId == null),
            documents.Count(d => d.Etat == "erreur"),
            new List<MouvementDto>(du.OrderByDescending(m => m.Date).Take(6))));
    }

    public Task<ResultatsRecherche> Rechercher(string q)
    {
        q = q.Trim();
        // Queries shorter than two characters after trimming return the empty result without
        // searching.
        if (q.Length < 2) return Task.FromResult(ResultatsRecherche.Vide);
        // le nombre tapé, virgule ou point ; un montant se cherche en valeur absolue : une
        // recherche ne sert pas à signer
        decimal? montant = decimal.TryParse(q.Replace(',', '.'),
            System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var v) ? Math.Abs(v) : null;
        // Case-insensitive substring test. Null fields never match.
        bool contient(string? s) => s?.Contains(q, StringComparison.OrdinalIgnoreCase) == true;
        var m = mouvements.Where(x => contient(x.Libelle)
            || (montant != null && Math.Abs(x.Montant) == montant)).ToList();
        var d = documents.Where(d => contient(d.Tiers) || contient(d.NomFichier)
            || (montant != null && d.Total == montant)).ToList();
        var c = comptes.Where(c => contient(c.Nom)).ToList();
        // Each result list is capped at 50: movements and documents newest first, accounts sorted
        // by name.
        return Task.FromResult(new ResultatsRecherche(
            m.OrderByDescending(x => x.Date).Take(50).ToArray(),
            d.OrderByDescending(d => d.Date).Take(50).ToArray(),
            c.OrderBy(c => c.Nom).Take(50).ToArray()));
    }

    public Task Inviter(string email) => Indisponible();
    public Task MotDePasseOublie(string email) => Indisponible();
    public Task Verifier(string jeton) => Indisponible();
    public Task Reinitialiser(JetonMotDePasse j) => Indisponible();
    public Task<InvitationDto> LireInvitation(string jeton) => Indisponible<InvitationDto>();
    public Task<InfoSuppression> InfoSuppression() => Indisponible<InfoSuppression>();
    public Task<ResultatSuppression> SupprimerCompte(string motDePasse) => Indisponible<ResultatSuppression>();
    public Task<SessionDto> AccepterInvitation(JetonMotDePasse j) => Indisponible<SessionDto>();

    // Le calcul vit sur ce poste : le même, sur les données de l'exemple, pour que l'écran
    // fonctionne sans serveur.
    public Task<PrevisionnelDto> Previsionnel(IReadOnlyList<Guid> ids)
    {
        // Accounts without an entered balance still take part, with null balance and date. No
        // settled lines are passed.
        var situation = new DravoVik.Previsionnel.Situation(
            comptes.Select(c => soldes.TryGetValue(c.Id, out var s)
                ? new DravoVik.Previsionnel.CompteConnu(c.Id, c.Nom, s.solde, s.date)
                : new DravoVik.Previsionnel.CompteConnu(c.Id, c.Nom, null, null)).ToArray(),
            Array.Empty<DravoVik.Previsionnel.LigneSoldee>(),
            mouvements.Select(m => new DravoVik.Previsionnel.MouvementPasse(
                m.CompteId, m.Date, m.Libelle, m.Montant)).ToArray(),
            echeances.ToArray(), depensesCourantes);
        // Only scenarios whose id is in the list are applied; an empty list gives the forecast
        // with no scenario.
        return Task.FromResult(DravoVik.Previsionnel.Calcul.Calculer(situation, aujourdhui,
            scenarios.Where(s => ids.Contains(s.Id))));
    }

    public Task<IReadOnlyList<EcheanceDto>> Echeances()
        => Task.FromResult<IReadOnlyList<EcheanceDto>>([.. echeances]);
    public Task<EcheanceDto> CreerEcheance(EcheanceDto e)
    {
        // The id and version are always reassigned. The key is normalized from the given key, or
        // from the label when none is given.
        var nouvelle = e with { Id = Guid.NewGuid(), Version = 1,
            CleLibelle = DravoVik.Previsionnel.Recurrents.Normaliser(e.CleLibelle ?? e.Libelle) };
        echeances.Add(nouvelle);
        return Task.FromResult(nouvelle);
    }
    public Task<EcheanceDto> ModifierEcheance(EcheanceDto e)
    {
        var i = echeances.FindIndex(x => x.Id == e.Id);
        // The version comes from the stored record, and the key is normalized again like in
        // CreerEcheance.
        echeances[i] = e with { Version = echeances[i].Version + 1,
            CleLibelle = DravoVik.Previsionnel.Recurrents.Normaliser(e.CleLibelle ?? e.Libelle) };
        return Task.FromResult(echeances[i]);
    }
    public Task SupprimerEcheance(Guid id, int version)
    {
        // Removes by id only; the version argument is not compared.
        echeances.RemoveAll(e => e.Id == id);
        return Task.CompletedTask;
    }
    public Task<IReadOnlyList<SuggestionDto>> Suggestions()
    {
        // The single sample suggestion disappears once its key is refused or once a scheduled item
        // with the same normalized key exists, for example one created from the same label.
        var trouvees = !refusees.Contains(telephone.CleLibelle) && !echeances.Any(e => e.CleLibelle == telephone.CleLibelle)
            ? new[] { telephone } : Array.Empty<SuggestionDto>();
        return Task.FromResult<IReadOnlyList<SuggestionDto>>(trouvees);
    }
    public Task RefuserSuggestion(string cleLibelle)
    {
        // Stored normalized, so refusing with the raw label reaches the same key as the
        // suggestion.
        refusees.Add(DravoVik.Previsionnel.Recurrents.Normaliser(cleLibelle));
        return Task.CompletedTask;
    }
    public Task<IReadOnlyList<ScenarioDto>> Scenarios()
        => Task.FromResult<IReadOnlyList<ScenarioDto>>([.. scenarios]);
    public Task<ScenarioDto> CreerScenario(ScenarioDto s)
    {
        // The id and version are reassigned, so any id sent by the caller is discarded.
        var nouveau = s with { Id = Guid.NewGuid(), Version = 1 };
        scenarios.Add(nouveau);
        return Task.FromResult(nouveau);
    }
    public Task<ScenarioDto> ModifierScenario(ScenarioDto s)
    {
        var i = scenarios.FindIndex(x => x.Id == s.Id);
        // The version comes from the stored record, so the incoming version is not used.
        scenarios[i] = s with { Version = scenarios[i].Version + 1 };
        return Task.FromResult(scenarios[i]);
    }
    public Task SupprimerScenario(Guid id, int version)
    {
        scenarios.RemoveAll(s => s.Id == id);
        return Task.CompletedTask;
    }
    public Task<CompteDto> SaisirSolde(Guid compte, SoldeSaisi s)
    {
        // Both balance and date must be present to store an entry. Any other combination deletes
        // the entry, and the forecast then treats the account as having no known balance.
        if (s is { Solde: { } solde, Date: { } d }) soldes[compte] = (solde, d);
        else soldes.Remove(compte);
        var i = comptes.FindIndex(c => c.Id == compte);
        // The account version is bumped even though none of its own fields change.
        comptes[i] = comptes[i] with { Version = comptes[i].Version + 1 };
        return Task.FromResult(comptes[i]);
    }
    public Task FixerDepensesCourantes(decimal? montant)
    {
        // Null is accepted and reaches the forecast unchanged on the next call to Previsionnel.
        depensesCourantes = montant;
        return Task.CompletedTask;
    }
}
