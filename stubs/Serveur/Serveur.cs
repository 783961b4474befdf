// Stand-in for the program's web API (the server that ApiHttp talks to, which is not part of this
// code), in memory, for local runs and tests. It answers the routes ApiHttp calls and no other, on
// 127.0.0.1, and does the work through the core: Lecteur.Lire reads uploads in the background,
// Rapprochement.Chercher links a document to its movement, Calcul.Calculer forecasts,
// Recurrents.Suggestions suggests. Mail is not sent: each mail is printed as one line holding its
// link. It also serves the update site's files (stubs/site) under /Caselia/.
// Options: --urls (default http://127.0.0.1:5080), --aujourdhui yyyy-MM-dd (a fixed today),
// --courriels <file> (each mail also appended there as a JSON line), --site <folder>.
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using DravoVik.Lecture;
using DravoVik.Previsionnel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;

namespace DravoVik;

/// <summary>
/// Builds an ASP.NET Core app whose middleware turns a thrown Refus, or a request that fails to
/// bind (BadHttpRequestException, raised because ThrowOnBadRequest is on), into a JSON body { code
/// } with the matching status. The site folder is served under /Caselia only if it exists when the
/// app is built. Magasin then maps every route, keeping all data in lists and dictionaries in
/// memory. Each route runs under Magasin's single lock, through S when it needs a session or A when
/// it does not, and a null result becomes 204. An upload reads its form outside the lock and then
/// reads the file in a background task that takes the lock again before Lu records the result and
/// Rapprocher links documents to movements.
/// </summary>
public static class Serveur
{
    public static void Main(string[] args) => Creer(args).Run();

    /// <summary>Le serveur prêt à démarrer ; un test le lance avec <c>--urls http://127.0.0.1:0</c>
    /// et lit son adresse dans <c>Urls</c> après <c>StartAsync</c>.</summary>
    public static WebApplication Creer(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        // A body or query that does not bind throws, so the answer below carries a code.
        builder.Services.Configure<RouteHandlerOptions>(o => o.ThrowOnBadRequest = true);
        var app = builder.Build();
        if (app.Configuration["urls"] is null) app.Urls.Add("http://127.0.0.1:5080");
        app.Use(async (ctx, suite) =>
        {
            try { await suite(ctx); }
            catch (Exception e) when (e is Refus or BadHttpRequestException)
            {
                var (statut, code) = e is Refus r ? (r.Statut, r.Code)
                    : (((BadHttpRequestException)e).StatusCode, "corps_invalide");
                ctx.Response.StatusCode = statut;
                await ctx.Response.WriteAsJsonAsync(new { code });
            }
        });
        var site = Path.GetFullPath(app.Configuration["site"] ?? Path.Combine(AppContext.BaseDirectory, "site"));
        if (Directory.Exists(site))
            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(site), RequestPath = "/Caselia",
                ServeUnknownFileTypes = true, DefaultContentType = "application/octet-stream",
            });
        new Magasin(app.Configuration["aujourdhui"] is { } a ? DateOnly.Parse(a, CultureInfo.InvariantCulture) : null,
            app.Configuration["courriels"]).Router(app);
        return app;
    }
}

/// <summary>Refus d'une demande : statut HTTP et code lu par le client (<c>Err_&lt;code&gt;</c>).</summary>
file sealed class Refus(int statut, string code) : Exception(code)
{
    public int Statut => statut;
    public string Code => Message;
}

/// <summary>Les données, par foyer, et les routes qui les servent ; un seul verrou.</summary>
file sealed class Magasin(DateOnly? aujourdhuiFixe, string? fichierCourriels)
{
    sealed class Foyer { public Guid Id = Guid.NewGuid(); public string Nom = ""; public decimal? DepensesCourantes; public HashSet<string> Refusees = []; }
    sealed class Utilisateur { public Guid Id = Guid.NewGuid(); public Guid FoyerId; public string Email = ""; public string Hache = ""; public bool EmailVerifie; public string Langue = "fr"; }
    sealed record Lien(string Genre, Guid FoyerId, Guid UtilisateurId, string Email, DateTime Fin);
    class Fiche<T>(Guid foyer, T dto) { public readonly Guid Foyer = foyer; public T Dto = dto; }
    sealed class Compte(Guid f, CompteDto d) : Fiche<CompteDto>(f, d) { public decimal? Solde; public DateOnly? SoldeLe; }
    sealed class Mouvement(Guid f, MouvementDto d, decimal? solde, string cle) : Fiche<MouvementDto>(f, d) { public readonly decimal? Solde = solde; public readonly string Cle = cle; }
    sealed class Document(Guid f, DocumentDto d, byte[] fichier) : Fiche<DocumentDto>(f, d) { public List<LigneDto> Lignes = []; public readonly byte[] Fichier = fichier; }

    const long TailleMax = 20L * 1024 * 1024;
    readonly Lock verrou = new();
    readonly List<Foyer> foyers = [];
    readonly List<Utilisateur> utilisateurs = [];
    readonly Dictionary<string, Guid> sessions = [];
    readonly Dictionary<string, Lien> liens = [];
    readonly List<Compte> comptes = [];
    readonly List<Mouvement> mouvements = [];
    readonly List<Document> documents = [];
    readonly List<Fiche<EcheanceDto>> echeances = [];
    readonly List<Fiche<ScenarioDto>> scenarios = [];

    DateOnly Aujourdhui => aujourdhuiFixe ?? DateOnly.FromDateTime(DateTime.Today);
    static Refus Invalide => new(400, "corps_invalide");
    static Refus Introuvable => new(404, "introuvable");
    static Refus Perimee => new(409, "version_perimee");

    public void Router(WebApplication app)
    {
        // Compte et session
        app.MapPost("/auth/inscription", (Inscription i) => A(() =>
        {
            string email = Email(i.Email);
            Fort(i.MotDePasse);
            if (string.IsNullOrWhiteSpace(i.NomFoyer)) throw Invalide;
            Libre(email);
            var f = new Foyer { Nom = i.NomFoyer.Trim() };
            foyers.Add(f);
            var u = new Utilisateur { FoyerId = f.Id, Email = email, Hache = Hacher(i.MotDePasse),
                Langue = i.Langue is "fr" or "es" or "en" ? i.Langue : "fr" };
            utilisateurs.Add(u);
            Courriel(u.Email, "verification", NouveauLien("verification", u, u.Email, TimeSpan.FromDays(7)));
            return Ouvrir(u);
        }));
        app.MapPost("/auth/connexion", (Connexion c) => A(() =>
            ParEmail(c.Email?.Trim()) is { } u && Verifier(c.MotDePasse ?? "", u.Hache)
                ? Ouvrir(u) : throw new Refus(401, "identifiants_invalides")));
        app.MapPost("/auth/deconnexion", (HttpContext c) => S(c, u =>
        {
            sessions.Remove(Jeton(c));
            return null;
        }));
        app.MapPost("/auth/mot-de-passe-oublie", (EmailSeul e) => A(() =>
        {
            // Always 204, so an address cannot be tried; a new link voids the earlier ones.
            if (ParEmail(Email(e.Email)) is { } u)
            {
                foreach (var j in liens.Where(l => l.Value is { Genre: "reinitialisation" } x && x.UtilisateurId == u.Id).Select(l => l.Key).ToList())
                    liens.Remove(j);
                Courriel(u.Email, "reinitialisation", NouveauLien("reinitialisation", u, u.Email, TimeSpan.FromHours(1)));
            }
            return null;
        }));
        app.MapPost("/auth/verification", (JetonSeul j) => A(() =>
        {
            var l = Prendre(j.Jeton, "verification");
            utilisateurs.First(x => x.Id == l.UtilisateurId).EmailVerifie = true;
            liens.Remove(j.Jeton);
            return null;
        }));
        app.MapPost("/auth/reinitialiser", (JetonMotDePasse j) => A(() =>
        {
            var l = Prendre(j.Jeton, "reinitialisation");
            Fort(j.MotDePasse);
            var u = utilisateurs.First(x => x.Id == l.UtilisateurId);
            // The link proves the mailbox; the sessions open with the old password end.
            (u.Hache, u.EmailVerifie) = (Hacher(j.MotDePasse), true);
            liens.Remove(j.Jeton);
            Fermer(u.Id);
            return null;
        }));
        app.MapGet("/auth/invitation", (string? jeton) => A(() =>
        {
            var l = Prendre(jeton, "invitation");
            return new InvitationDto(foyers.First(f => f.Id == l.FoyerId).Nom,
                utilisateurs.First(x => x.Id == l.UtilisateurId).Email);
        }));
        app.MapPost("/auth/invitation/accepter", (JetonMotDePasse j) => A(() =>
        {
            var l = Prendre(j.Jeton, "invitation");
            Fort(j.MotDePasse);
            Libre(l.Email);
            var u = new Utilisateur { FoyerId = l.FoyerId, Email = l.Email, Hache = Hacher(j.MotDePasse), EmailVerifie = true,
                Langue = utilisateurs.First(x => x.Id == l.UtilisateurId).Langue };
            utilisateurs.Add(u);
            liens.Remove(j.Jeton);
            return Ouvrir(u);
        }));
        app.MapPost("/foyer/invitations", (Invitation i, HttpContext c) => S(c, u =>
        {
            string email = Email(i.Email);
            Libre(email);
            // An address not yet verified does not make the server mail third parties.
            if (!u.EmailVerifie) throw new Refus(403, "email_non_verifie");
            Courriel(email, "invitation", NouveauLien("invitation", u, email, TimeSpan.FromDays(7)));
            return null;
        }));
        app.MapGet("/compte/suppression", (HttpContext c) => S(c, u =>
            new InfoSuppression(utilisateurs.Count(x => x.FoyerId == u.FoyerId) == 1)));
        app.MapDelete("/compte", ([FromBody] SuppressionCompte s, HttpContext c) => S(c, u =>
        {
            if (!Verifier(s.MotDePasse ?? "", u.Hache)) throw new Refus(403, "mot_de_passe_incorrect");
            Fermer(u.Id);
            foreach (var j in liens.Where(l => l.Value.UtilisateurId == u.Id).Select(l => l.Key).ToList()) liens.Remove(j);
            utilisateurs.Remove(u);
            bool dernier = !utilisateurs.Any(x => x.FoyerId == u.FoyerId);
            if (dernier)
            {
                // The last member takes the household and all it holds.
                foyers.RemoveAll(f => f.Id == u.FoyerId);
                foreach (var j in liens.Where(l => l.Value.FoyerId == u.FoyerId).Select(l => l.Key).ToList()) liens.Remove(j);
                comptes.RemoveAll(x => x.Foyer == u.FoyerId);
                mouvements.RemoveAll(x => x.Foyer == u.FoyerId);
                documents.RemoveAll(x => x.Foyer == u.FoyerId);
                echeances.RemoveAll(x => x.Foyer == u.FoyerId);
                scenarios.RemoveAll(x => x.Foyer == u.FoyerId);
            }
            return new ResultatSuppression(dernier);
        }));
        app.MapPut("/foyer/depenses-courantes", (DepensesCourantes d, HttpContext c) => S(c, u =>
        {
            if (d.Montant < 0) throw Invalide;
            foyers.First(f => f.Id == u.FoyerId).DepensesCourantes = d.Montant;
            return null;
        }));

        // Comptes et mouvements
        app.MapGet("/comptes", (HttpContext c) => S(c, u => comptes.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto).ToList()));
        app.MapPost("/comptes", (NouveauCompte n, HttpContext c) => S(c, u =>
        {
            if (string.IsNullOrWhiteSpace(n.Nom)) throw Invalide;
            string? iban = string.IsNullOrWhiteSpace(n.Iban) ? null : n.Iban.Trim();
            if (iban is not null && comptes.Any(x => x.Foyer == u.FoyerId && Iban(x.Dto.Iban) == Iban(iban)))
                throw new Refus(409, "iban_deja_pris");
            return NouveauCompte(u.FoyerId, n.Nom.Trim(), iban).Dto;
        }));
        app.MapPut("/comptes/{id:guid}", (Guid id, RenommerCompte r, HttpContext c) => S(c, u =>
        {
            var x = CompteDe(u, id);
            Version(x.Dto.Version, r.Version);
            if (string.IsNullOrWhiteSpace(r.Nom)) throw Invalide;
            return x.Dto = x.Dto with { Nom = r.Nom.Trim(), Version = x.Dto.Version + 1 };
        }));
        app.MapPut("/comptes/{id:guid}/solde", (Guid id, SoldeSaisi s, HttpContext c) => S(c, u =>
        {
            var x = CompteDe(u, id);
            Version(x.Dto.Version, s.Version);
            // A balance needs both an amount and a date; otherwise the entered balance goes.
            if (s.Date is { } d && (d > Aujourdhui || d.Year < 2000)) throw Invalide;
            (x.Solde, x.SoldeLe) = s is { Solde: { }, Date: { } } ? (s.Solde, s.Date) : (null, null);
            return x.Dto = x.Dto with { Version = x.Dto.Version + 1 };
        }));
        app.MapGet("/mouvements", (int annee, int mois, Guid? compte, HttpContext c) => S(c, u =>
        {
            if (mois is < 1 or > 12) throw Invalide;
            if (compte is { } id) CompteDe(u, id);
            return mouvements.Where(x => x.Foyer == u.FoyerId && x.Dto.Date.Year == annee && x.Dto.Date.Month == mois
                && (compte is null || x.Dto.CompteId == compte)).Select(x => x.Dto).OrderBy(x => x.Date).ToList();
        }));

        // Documents
        app.MapPost("/documents", async (HttpContext c) =>
        {
            lock (verrou) Qui(c);
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : throw Invalide;
            var fichier = form.Files["fichier"] is { Length: > 0 } f ? f : throw Invalide;
            if (fichier.Length > TailleMax) throw new Refus(413, "fichier_trop_gros");
            var sens = form["sens"].ToString() switch { "depense" => Sens.Depense, "recette" => Sens.Recette, _ => throw Invalide };
            Guid? compteId = form["compteId"].Count == 0 ? null
                : Guid.TryParse(form["compteId"], out var g) ? g : throw Invalide;
            using var flux = new MemoryStream();
            await fichier.CopyToAsync(flux);
            Document d;
            lock (verrou)
            {
                var u = Qui(c);
                if (compteId is { } id && !comptes.Any(x => x.Foyer == u.FoyerId && x.Dto.Id == id)) throw Invalide;
                d = new Document(u.FoyerId, new DocumentDto(Guid.NewGuid(), sens, null, "a_lire",
                    Path.GetFileName(fichier.FileName), "", null, null, compteId, null, null!, 1), flux.ToArray());
                documents.Insert(0, d);
            }
            // Read in the background: the client polls the list while a document is "a_lire".
            _ = Task.Run(() => Lire(d));
            return Results.Json(d.Dto);
        });
        app.MapGet("/documents", (string? etat, HttpContext c) => S(c, u =>
            documents.Where(x => x.Foyer == u.FoyerId && (etat is null || x.Dto.Etat == etat)).Select(x => x.Dto).ToList()));
        app.MapGet("/documents/{id:guid}", (Guid id, HttpContext c) => S(c, u =>
            DocumentDe(u, id) is var d ? new DocumentDetailDto(d.Dto, [.. d.Lignes]) : null));
        app.MapPut("/documents/{id:guid}", (Guid id, DocumentDetailDto e, HttpContext c) => S(c, u =>
        {
            var d = DocumentDe(u, id);
            if (e.Document?.Id != id) throw Invalide;
            Version(d.Dto.Version, e.Document.Version);
            // The user's correction: tiers, date, total and lines as sent; the link stays.
            d.Dto = d.Dto with { Tiers = e.Document.Tiers ?? "", Date = e.Document.Date, Total = e.Document.Total,
                Etat = "lu", Note = null!, Version = d.Dto.Version + 1 };
            d.Lignes = [.. (e.Lignes ?? []).Select(l => l with { Id = l.Id ?? Guid.NewGuid() })];
            return new DocumentDetailDto(d.Dto, [.. d.Lignes]);
        }));
        app.MapPost("/documents/{id:guid}/rapprocher", (Guid id, Rapprocher r, HttpContext c) => S(c, u =>
        {
            var d = DocumentDe(u, id);
            Version(d.Dto.Version, r.Version);
            Mouvement? m = null;
            if (r.MouvementId is { } mid)
            {
                m = mouvements.FirstOrDefault(x => x.Dto.Id == mid) ?? throw Introuvable;
                if (m.Foyer != u.FoyerId) throw new Refus(403, "mouvement_compte_prive");
                if (m.Dto.DocumentId is { } autre && autre != id) throw new Refus(409, "mouvement_deja_rapproche");
            }
            Lier(d, m);
            return null;
        }));
        app.MapGet("/documents/{id:guid}/fichier", (Guid id, HttpContext c) => S(c, u =>
        {
            var d = DocumentDe(u, id);
            return Results.File(d.Fichier, Path.GetExtension(d.Dto.NomFichier).ToLowerInvariant() switch
            {
                ".pdf" => "application/pdf", ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png",
                _ => "application/octet-stream",
            });
        }));

        // Résumé du mois et recherche
        app.MapGet("/resume", (int annee, int mois, HttpContext c) => S(c, u =>
        {
            if (mois is < 1 or > 12) throw Invalide;
            var du = mouvements.Where(x => x.Foyer == u.FoyerId && x.Dto.Date.Year == annee && x.Dto.Date.Month == mois).Select(x => x.Dto).ToList();
            var docs = documents.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto).ToList();
            return new ResumeMois(annee, mois, -du.Where(m => m.Montant < 0).Sum(m => m.Montant), du.Where(m => m.Montant > 0).Sum(m => m.Montant),
                docs.Count(d => d.Etat == "a_verifier"),
                docs.Count(d => d.Etat == "lu" && d.MouvementId == null && d.Type != TypeDocument.Releve),
                docs.Count(d => d.Etat == "erreur"), [.. du.OrderByDescending(m => m.Date).Take(6)]);
        }));
        app.MapGet("/recherche", (string? q, HttpContext c) => S(c, u =>
        {
            q = q?.Trim() ?? "";
            if (q.Length < 2) return ResultatsRecherche.Vide;
            decimal? montant = decimal.TryParse(q.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? Math.Abs(v) : null;
            bool contient(string? s) => s?.Contains(q, StringComparison.OrdinalIgnoreCase) == true;
            return new ResultatsRecherche(
                [.. mouvements.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto)
                    .Where(m => contient(m.Libelle) || Math.Abs(m.Montant) == montant).OrderByDescending(m => m.Date).Take(50)],
                [.. documents.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto)
                    .Where(d => contient(d.Tiers) || contient(d.NomFichier) || (montant != null && d.Total == montant)).OrderByDescending(d => d.Date).Take(50)],
                [.. comptes.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto).Where(x => contient(x.Nom)).OrderBy(x => x.Nom).Take(50)]);
        }));

        // Prévisionnel, échéances, suggestions, scénarios
        app.MapGet("/previsionnel", (string? scenarios, HttpContext c) => S(c, u =>
        {
            var ids = (scenarios ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Guid.TryParse(s, out var g) ? g : throw Invalide).ToHashSet();
            var situation = new Situation(
                [.. comptes.Where(x => x.Foyer == u.FoyerId).Select(x => new CompteConnu(x.Dto.Id, x.Dto.Nom, x.Solde, x.SoldeLe))],
                [.. mouvements.Where(x => x.Foyer == u.FoyerId && x.Solde is not null)
                    .Select(x => new LigneSoldee(x.Dto.CompteId, x.Dto.Date, x.Dto.Montant, x.Solde!.Value))],
                Historique(u), [.. EcheancesDe(u)], foyers.First(f => f.Id == u.FoyerId).DepensesCourantes);
            return Calcul.Calculer(situation, Aujourdhui,
                this.scenarios.Where(x => x.Foyer == u.FoyerId && ids.Contains(x.Dto.Id)).Select(x => x.Dto).ToList());
        }));
        app.MapGet("/echeances", (HttpContext c) => S(c, u => EcheancesDe(u).ToList()));
        app.MapPost("/echeances", (EcheanceDto e, HttpContext c) => S(c, u =>
        {
            var x = new Fiche<EcheanceDto>(u.FoyerId, Echeance(u, e, Guid.NewGuid(), 1));
            echeances.Add(x);
            return x.Dto;
        }));
        app.MapPut("/echeances/{id:guid}", (Guid id, EcheanceDto e, HttpContext c) => S(c, u =>
        {
            // An item another member removed is a stale copy too.
            var x = echeances.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Perimee;
            Version(x.Dto.Version, e.Version);
            return x.Dto = Echeance(u, e, id, x.Dto.Version + 1);
        }));
        app.MapDelete("/echeances/{id:guid}", (Guid id, int version, HttpContext c) => S(c, u =>
        {
            var x = echeances.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Perimee;
            Version(x.Dto.Version, version);
            echeances.Remove(x);
            return null;
        }));
        app.MapGet("/echeances/suggestions", (HttpContext c) => S(c, u =>
            Recurrents.Suggestions(Historique(u),
                EcheancesDe(u).Select(e => e.CleLibelle!).Concat(foyers.First(f => f.Id == u.FoyerId).Refusees), Aujourdhui)));
        app.MapPost("/echeances/suggestions/refus", (RefusSuggestion r, HttpContext c) => S(c, u =>
        {
            if (string.IsNullOrWhiteSpace(r.CleLibelle)) throw Invalide;
            foyers.First(f => f.Id == u.FoyerId).Refusees.Add(Recurrents.Normaliser(r.CleLibelle));
            return null;
        }));
        app.MapGet("/scenarios", (HttpContext c) => S(c, u => scenarios.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto).ToList()));
        app.MapPost("/scenarios", (ScenarioDto s, HttpContext c) => S(c, u =>
        {
            var x = new Fiche<ScenarioDto>(u.FoyerId, Scenario(s, Guid.NewGuid(), 1));
            scenarios.Add(x);
            return x.Dto;
        }));
        app.MapPut("/scenarios/{id:guid}", (Guid id, ScenarioDto s, HttpContext c) => S(c, u =>
        {
            var x = scenarios.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Perimee;
            Version(x.Dto.Version, s.Version);
            return x.Dto = Scenario(s, id, x.Dto.Version + 1);
        }));
        app.MapDelete("/scenarios/{id:guid}", (Guid id, int version, HttpContext c) => S(c, u =>
        {
            var x = scenarios.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Perimee;
            Version(x.Dto.Version, version);
            scenarios.Remove(x);
            return null;
        }));
    }

    /// <summary>Route à session : l'utilisateur du jeton, sinon 401. Rien en retour donne 204.</summary>
    IResult S(HttpContext c, Func<Utilisateur, object?> f) { lock (verrou) return Reponse(f(Qui(c))); }

    /// <summary>Route anonyme.</summary>
    IResult A(Func<object?> f) { lock (verrou) return Reponse(f()); }

    static IResult Reponse(object? r) => r switch { null => Results.NoContent(), IResult i => i, _ => Results.Json(r) };

    static string Jeton(HttpContext c) =>
        c.Request.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ", StringComparison.Ordinal) ? h[7..] : "";

    Utilisateur Qui(HttpContext c) =>
        sessions.TryGetValue(Jeton(c), out var id) ? utilisateurs.First(u => u.Id == id) : throw new Refus(401, "session_invalide");

    SessionDto Ouvrir(Utilisateur u)
    {
        string jeton = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
        sessions[jeton] = u.Id;
        return new SessionDto(jeton, u.Id, u.FoyerId, u.Langue);
    }

    void Fermer(Guid utilisateur)
    {
        foreach (var j in sessions.Where(s => s.Value == utilisateur).Select(s => s.Key).ToList()) sessions.Remove(j);
    }

    static string Email(string? e) =>
        e?.Trim() is { Length: > 0 } t && t.Contains('@') ? t : throw Invalide;

    static void Fort(string? motDePasse)
    {
        if ((motDePasse?.Length ?? 0) < 10) throw new Refus(400, "mot_de_passe_faible");
    }

    Utilisateur? ParEmail(string? email) =>
        utilisateurs.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    void Libre(string email)
    {
        if (ParEmail(email) is not null) throw new Refus(409, "email_deja_utilise");
    }

    static string Hacher(string motDePasse, byte[]? sel = null)
    {
        sel ??= RandomNumberGenerator.GetBytes(16);
        return Convert.ToBase64String(sel) + ":" + Convert.ToBase64String(
            Rfc2898DeriveBytes.Pbkdf2(motDePasse, sel, 10_000, HashAlgorithmName.SHA256, 32));
    }

    static bool Verifier(string motDePasse, string hache) =>
        Hacher(motDePasse, Convert.FromBase64String(hache[..hache.IndexOf(':')])) == hache;

    /// <summary>Lien d'un mail : pour une invitation, l'utilisateur est l'invitant et l'adresse l'invité.</summary>
    string NouveauLien(string genre, Utilisateur u, string email, TimeSpan duree)
    {
        string jeton = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
        liens[jeton] = new Lien(genre, u.FoyerId, u.Id, email, DateTime.UtcNow + duree);
        return jeton;
    }

    /// <summary>Lien valable du genre attendu ; jamais 401, que le client lirait comme des identifiants refusés.</summary>
    Lien Prendre(string? jeton, string genre) =>
        jeton is not null && liens.TryGetValue(jeton, out var l) && l.Genre == genre && l.Fin > DateTime.UtcNow
            ? l : throw new Refus(400, "lien_invalide");

    /// <summary>Le mail n'est pas envoyé : une ligne avec son lien, que le programme ouvre passé en argument.</summary>
    void Courriel(string a, string genre, string jeton)
    {
        string lien = $"caselia://{genre}?jeton={jeton}";
        Console.WriteLine($"[courriel] to={a} kind={genre} link={lien}");
        if (fichierCourriels is not null)
            File.AppendAllText(fichierCourriels, JsonSerializer.Serialize(new { to = a, kind = genre, link = lien }) + "\n");
    }

    static void Version(int actuelle, int envoyee)
    {
        if (actuelle != envoyee) throw Perimee;
    }

    static string? Iban(string? iban) => iban is null ? null : string.Concat(iban.Where(ch => !char.IsWhiteSpace(ch))).ToUpperInvariant();

    Compte CompteDe(Utilisateur u, Guid id) => comptes.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Introuvable;

    Document DocumentDe(Utilisateur u, Guid id) => documents.FirstOrDefault(x => x.Foyer == u.FoyerId && x.Dto.Id == id) ?? throw Introuvable;

    Compte NouveauCompte(Guid foyer, string nom, string? iban)
    {
        var x = new Compte(foyer, new CompteDto(Guid.NewGuid(), nom, iban!, 1));
        comptes.Add(x);
        return x;
    }

    IEnumerable<EcheanceDto> EcheancesDe(Utilisateur u) => echeances.Where(x => x.Foyer == u.FoyerId).Select(x => x.Dto);

    List<MouvementPasse> Historique(Utilisateur u) =>
        [.. mouvements.Where(x => x.Foyer == u.FoyerId).Select(x => new MouvementPasse(x.Dto.CompteId, x.Dto.Date, x.Dto.Libelle, x.Dto.Montant))];

    EcheanceDto Echeance(Utilisateur u, EcheanceDto e, Guid id, int version)
    {
        if (string.IsNullOrWhiteSpace(e.Libelle) || e.FrequenceMois is { } f && !Calcul.Frequences.Contains(f)
            || e.Jour is < 1 or > 31 || e.Fin < e.Debut
            || e.CompteId is { } c && !comptes.Any(x => x.Foyer == u.FoyerId && x.Dto.Id == c)) throw Invalide;
        return e with { Id = id, Version = version, CleLibelle = Recurrents.Normaliser(e.CleLibelle ?? e.Libelle) };
    }

    static ScenarioDto Scenario(ScenarioDto s, Guid id, int version)
    {
        if (string.IsNullOrWhiteSpace(s.Nom) || (s.Hypotheses ?? []).Any(h => string.IsNullOrWhiteSpace(h.Libelle)
            || h.FrequenceMois is { } f && !Calcul.Frequences.Contains(f) || h.Fin < h.Date
            || h.FrequenceMois is null && h.Fin is not null)) throw Invalide;
        return s with { Id = id, Version = version, Hypotheses = s.Hypotheses ?? [] };
    }

    /// <summary>Lecture en tâche de fond ; au-delà de cinq minutes, le document est en erreur.</summary>
    async Task Lire(Document d)
    {
        ResultatLecture? r;
        try { r = await Lecteur.Lire(d.Fichier, d.Dto.NomFichier).WaitAsync(TimeSpan.FromMinutes(5)); }
        catch (TimeoutException) { r = null; }
        lock (verrou)
            if (documents.Contains(d)) Lu(d, r);
    }

    /// <summary>Le résultat de lecture porté sur le document ; un relevé ajoute ses mouvements au compte
    /// trouvé par l'IBAN (la carte à « Carte bancaire »), sans doublon de clé.</summary>
    void Lu(Document d, ResultatLecture? r)
    {
        var dto = d.Dto with { Version = d.Dto.Version + 1 };
        if (r?.Erreur is not null || r is null)
        {
            d.Dto = dto with { Etat = "erreur", Note = r?.Erreur ?? "lecture_abandonnee" };
            return;
        }
        if (r.Type == TypeDocument.Releve)
        {
            var c = Cible(d, r.Iban);
            foreach (var l in r.Mouvements.Where(l => !mouvements.Any(x => x.Dto.CompteId == c.Dto.Id && x.Cle == l.Cle)))
                mouvements.Add(new Mouvement(d.Foyer, new MouvementDto(Guid.NewGuid(), c.Dto.Id, l.Date, l.Libelle, l.Montant, null, 1), l.Solde, l.Cle));
            d.Dto = dto with { Type = TypeDocument.Releve, Etat = r.Mouvements.Count > 0 ? "lu" : "a_verifier",
                Date = r.Mouvements.Count > 0 ? r.Mouvements.Max(l => l.Date) : null, CompteId = c.Dto.Id };
            // A document read before its statement finds its movement now.
            foreach (var x in documents.Where(x => x.Foyer == d.Foyer && x != d).ToList()) Rapprocher(x);
            return;
        }
        if (r.Type == TypeDocument.Bulletin)
        {
            var b = r.Bulletin;
            d.Dto = dto with { Type = TypeDocument.Bulletin, Etat = b.Net > 0 ? "lu" : "a_verifier", Total = b.Net,
                Date = b.Periode is { } p ? new DateOnly(p.Year, p.Month, 1) : null };
        }
        else
        {
            var f = r.Facture;
            DateOnly? date = DateOnly.TryParseExact(f.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var j) ? j : null;
            decimal? total = f.TotalTTC == 0 ? null : f.TotalTTC;
            d.Dto = dto with { Type = r.Type, Date = date, Total = total,
                Tiers = f.Tiers is { Societe: { Length: > 0 } s } ? s : f.Tiers?.Nom ?? "",
                Etat = r.ADoute || date is null || total is null ? "a_verifier" : "lu" };
            d.Lignes = [.. f.Lignes.Select(l => new LigneDto(Guid.NewGuid(), l.Designation, l.Quantite, l.PrixUnitaireHT, l.TauxTva,
                Math.Round(l.Quantite * Math.Round(l.PrixUnitaireHT * (1 + l.TauxTva / 100), 2), 2)))];
        }
        Rapprocher(d);
    }

    Compte Cible(Document d, string? iban)
    {
        var choisi = comptes.FirstOrDefault(x => x.Foyer == d.Foyer && x.Dto.Id == d.Dto.CompteId);
        return iban is not null
            ? comptes.FirstOrDefault(x => x.Foyer == d.Foyer && Iban(x.Dto.Iban) == Iban(iban)) ?? choisi ?? NouveauCompte(d.Foyer, "Compte courant", iban)
            : choisi ?? comptes.FirstOrDefault(x => x.Foyer == d.Foyer && x.Dto.Nom == MouvementBancaire.CompteCarte && string.IsNullOrEmpty(x.Dto.Iban))
                ?? NouveauCompte(d.Foyer, MouvementBancaire.CompteCarte, null);
    }

    /// <summary>Un justificatif lu, daté et chiffré, lié au seul mouvement libre qui lui correspond.</summary>
    void Rapprocher(Document d)
    {
        if (d.Dto is not { Etat: "lu" or "a_verifier", MouvementId: null, Total: { } total, Date: { } date } || d.Dto.Type == TypeDocument.Releve) return;
        var libres = mouvements.Where(x => x.Foyer == d.Foyer && x.Dto.DocumentId is null && (d.Dto.CompteId is null || x.Dto.CompteId == d.Dto.CompteId))
            .Select(x => new Candidat(x.Dto.Id, x.Dto.Date, x.Dto.Montant)).ToList();
        if (Rapprochement.Chercher(libres, d.Dto.Sens, total, date) is { } id) Lier(d, mouvements.First(x => x.Dto.Id == id));
    }

    /// <summary>Lie un document à un mouvement (ou le délie avec null), dans les deux sens.</summary>
    void Lier(Document d, Mouvement? m)
    {
        foreach (var x in mouvements.Where(x => x.Dto.DocumentId == d.Dto.Id && x != m))
            x.Dto = x.Dto with { DocumentId = null, Version = x.Dto.Version + 1 };
        if (m is not null && m.Dto.DocumentId != d.Dto.Id) m.Dto = m.Dto with { DocumentId = d.Dto.Id, Version = m.Dto.Version + 1 };
        d.Dto = d.Dto with { MouvementId = m?.Dto.Id, CompteId = d.Dto.CompteId ?? m?.Dto.CompteId, Version = d.Dto.Version + 1 };
    }
}
