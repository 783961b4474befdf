/*
 * Wraps an HttpClient to call a JSON REST server and turns transport failures and error statuses
 * into ApiException and its subtypes. Every call goes through Envoyer, which adds a bearer token
 * from an explicit session or the current one, sends the request, and on an error status reads an
 * optional "code" from the JSON body to choose a localized message. Lire and Faire build the JSON
 * body; Lire then deserializes the reply through Corps, while Faire discards it. SessionCourante
 * is the shared state: Ouvrir sets it and writes it to the secret store, Reprendre restores it,
 * and Deconnecter and SupprimerCompte clear both. SessionAvecUtilisateur controls both how a
 * stored row is written and how it is parsed, so it should have the same value at write time and
 * at restore time.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json;

namespace DravoVik.Services;

/// <summary>Implémentation HTTP du contrat. Toute erreur remonte en <see cref="ApiException"/>.</summary>
public sealed class ApiHttp : IApi
{
    /// <summary>
    /// Secret-store service name under which the session row is written and erased; Reprendre reads
    /// by this service alone, with no account.
    /// </summary>
    private const string ServiceTrousseau = "Caselia";

    /// <summary>Compte du porte-clés dédié à la session.</summary>
    private const string CompteSession = "session";

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching, and every request body and
    /// reply in this class uses them.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// A client passed in keeps its own base address and timeout; only the default client is
    /// configured here.
    /// </summary>
    private readonly HttpClient http;

    /// <summary>Adresse de base du serveur.</summary>
    public static string UrlServeur => Environment.GetEnvironmentVariable("DRAVOVIK_SERVEUR") ?? "https://api.example:8443";

    /// <summary>Stockage des secrets du porte-clés.</summary>
    public static IStockageSecret Secrets { get; set; } = new SecretsPlateforme();

    /// <summary>Format de la rangée de session. Faux (par défaut) : la rangée
    /// ne contient que le jeton. Vrai : elle contient aussi l’Id utilisateur
    /// (<c>id|jeton</c>).</summary>
    public static bool SessionAvecUtilisateur { get; set; }

    /// <summary>Session courante, ouverte ou restaurée du porte-clés. Avec
    /// <see cref="SessionAvecUtilisateur"/>, l’Id utilisateur est lu à côté du
    /// jeton.</summary>
    public Session? SessionCourante { get; private set; }

    /// <summary>Suppression d’un secret du porte-clés : par défaut, le vrai
    /// porte-clés ; substituable.</summary>
    internal Action<string, string> Effacer = (service, compte) => Secrets.Effacer(service, compte);

    /// <summary>
    /// Relative routes such as "/comptes" resolve against BaseAddress, so a supplied client needs
    /// its own base address.
    /// </summary>
    public ApiHttp(HttpClient? client = null)
    {
        // When this 30-second timeout expires, the request fails with TaskCanceledException, which
        // Envoyer reports as a network error.
        http = client ?? new HttpClient
        {
            BaseAddress = new Uri(UrlServeur),
            Timeout = TimeSpan.FromSeconds(30),
        };
    }

    /// <summary>Lit la session du porte-clés. Un porte-clés illisible
    /// (<see cref="InvalidOperationException"/> ou <see cref="Win32Exception"/>)
    /// vaut une session absente ; il ne s’efface pas ici.</summary>
    public bool Reprendre()
    {
        // Only the two exception types below are caught; any other store failure propagates to the
        // caller.
        try
        {
            string? valeur = Secrets.Lire(ServiceTrousseau)?.Valeur;
            // A missing row gives no session, and Lue can also return null for a malformed row.
            SessionCourante = valeur is not null ? Lue(valeur) : null;
        }
        catch (Exception exc) when (exc is InvalidOperationException or Win32Exception)
        {
            SessionCourante = null;
        }
        return SessionCourante is not null;
    }

    /// <summary>Lecture d’une rangée : jeton nu ou <c>id|jeton</c>
    /// (avec utilisateur). Une rangée invalide est une session absente.</summary>
    private static Session? Lue(string valeur)
    {
        // In plain format the whole row is taken as the token, with no validation.
        if (!SessionAvecUtilisateur)
        {
            return new Session(valeur);
        }
        // The split is at the first '|', so the token itself may contain '|'.
        int p = valeur.IndexOf('|');
        // Example: "<guid>|abc" gives token "abc" and that id; the row is rejected when there is
        // no '|' (p = -1), when '|' comes first (p = 0), when the prefix is not a Guid, or when
        // '|' is the last character (empty token).
        return p > 0 && Guid.TryParse(valeur[..p], out Guid id) && p < valeur.Length - 1
            ? new Session(valeur[(p + 1)..], id)
            : null;
    }

    /// <summary>Écriture d’une rangée — code pur, jamais d’effet de bord.</summary>
    private static string Rangee(Session s) =>
        SessionAvecUtilisateur ? $"{s.UtilisateurId}|{s.Jeton}" : s.Jeton;

    /// <summary>Code machine → phrase localisée (table unique, ressources plat-code).</summary>
    public static string Message(HttpStatusCode statut, string? code = null) =>
        (code is not null
            ? T.ResourceManager.GetString("Err_" + code, System.Globalization.CultureInfo.CurrentUICulture)
            : null)
        ?? string.Format(System.Globalization.CultureInfo.CurrentUICulture, T.Err_Inconnue, (int)statut);

    private async Task<HttpResponseMessage> Envoyer(
        HttpMethod methode, string url, HttpContent? corps, bool authentifie = true,
        Session? session = null)
    {
        // Disposing the request also disposes the content passed in, so bodies built by callers
        // need no separate disposal.
        using var requete = new HttpRequestMessage(methode, url) { Content = corps };
        // Anonymous calls never send a token, even when a session exists.
        if (authentifie)
        {
            // An explicit session takes priority; if neither yields a token, the request goes out
            // without a header and a 401 then becomes ApiSessionException.
            string? jeton = (session ?? SessionCourante)?.Jeton;
            if (jeton is not null)
            {
                requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jeton);
            }
        }

        HttpResponseMessage reponse;
        try
        {
            reponse = await http.SendAsync(requete);
        }
        catch (Exception exc) when (exc is HttpRequestException or TaskCanceledException)
        {
            // Connection failures and timeouts both map to the same network message; the original
            // exception is not attached.
            throw new ApiException(T.Err_Reseau);
        }

        if (reponse.IsSuccessStatusCode)
        {
            // On success, the caller owns the response and must dispose it.
            return reponse;
        }

        // Stays null unless the error body is a JSON object with a string "code" property.
        string? code = null;
        try
        {
            JsonElement element = await reponse.Content.ReadFromJsonAsync<JsonElement>(Json);
            // A non-JSON body, a non-object, a missing property or a non-string value throws one
            // of the caught types, and the message then falls back to the generic text with the
            // numeric status.
            code = element.GetProperty("code").GetString();
        }
        catch (Exception exc) when (exc is JsonException or InvalidOperationException or KeyNotFoundException)
        {
        }
        // Only StatusCode is read after this point, and the exception built below does not need
        // the body.
        reponse.Dispose();
        // 401 d’un appel authentifié = session perdue ; d’un appel anonyme
        // (login) = identifiants invalides.
        throw reponse.StatusCode switch
        {
            HttpStatusCode.Unauthorized when authentifie => new ApiSessionException(T.Err_Session),
            HttpStatusCode.Unauthorized => new ApiException(T.Err_identifiants_invalides),
            HttpStatusCode.Conflict => new ApiConflitException(Message(reponse.StatusCode, code)) { Code = code },
            _ => new ApiException(Message(reponse.StatusCode, code)) { Statut = reponse.StatusCode },
        };
    }

    /// <summary>
    /// A null corps sends no body at all rather than a JSON null.
    /// </summary>
    private async Task<R> Lire<R>(HttpMethod m, string url, object? corps = null, bool authentifie = true)
    {
        using HttpResponseMessage r = await Envoyer(m, url, corps is null ? null : JsonContent.Create(corps, options: Json), authentifie);
        return await Corps<R>(r);
    }

    private static async Task<R> Corps<R>(HttpResponseMessage r)
    {
        try
        {
            // Deserialization and read failures are reported with the same network message as
            // transport errors.
            return await r.Content.ReadFromJsonAsync<R>(Json);
        }
        catch (Exception exc) when (exc is JsonException or IOException or
            HttpRequestException or NotSupportedException)
        {
            throw new ApiException(T.Err_Reseau);
        }
    }

    private async Task Faire(HttpMethod m, string url, object? corps = null, bool authentifie = true)
    {
        // The empty using block disposes the response at once; success is signalled only by the
        // absence of an exception.
        using (await Envoyer(m, url, corps is null ? null : JsonContent.Create(corps, options: Json), authentifie)) { }
    }

    private async Task<SessionDto> Ouvrir(string route, object corps)
    {
        // Sent anonymously, so a 401 here means invalid credentials rather than a lost session.
        SessionDto s = await Lire<SessionDto>(HttpMethod.Post, route, corps, authentifie: false);
        // The session is set in memory before it is stored; if Ecrire throws, it stays in memory
        // but unpersisted, and the caller gets the exception.
        SessionCourante = new Session(s.Jeton, s.UtilisateurId);
        Secrets.Ecrire(ServiceTrousseau, CompteSession, Rangee(SessionCourante));
        return s;
    }

    /// <summary>
    /// Sign-up, login and invitation acceptance all open a session through Ouvrir.
    /// </summary>
    public Task<SessionDto> Inscrire(Inscription i) => Ouvrir("/auth/inscription", i);
    public Task<SessionDto> Connecter(Connexion c) => Ouvrir("/auth/connexion", c);

    public async Task Deconnecter()
    {
        try
        {
            // Goes out with the current token, if there is one.
            await Faire(HttpMethod.Post, "/auth/deconnexion");
        }
        finally
        {
            // Runs even when the server call fails, so the local session and the stored row are
            // cleared regardless.
            SessionCourante = null;
            Secrets.Effacer(ServiceTrousseau, null);
        }
    }

    /// <summary>
    /// The await lets a List&lt;T&gt; be returned as IReadOnlyList&lt;T&gt;, which a
    /// Task&lt;List&lt;T&gt;&gt; could not be directly.
    /// </summary>
    public async Task<IReadOnlyList<CompteDto>> Comptes() => await Lire<List<CompteDto>>(HttpMethod.Get, "/comptes");
    public Task<CompteDto> CreerCompte(NouveauCompte c) => Lire<CompteDto>(HttpMethod.Post, "/comptes", c);
    public Task<CompteDto> RenommerCompte(Guid id, RenommerCompte r) => Lire<CompteDto>(HttpMethod.Put, $"/comptes/{id}", r);

    /// <summary>
    /// The account filter is appended only when an id is given.
    /// </summary>
    public async Task<IReadOnlyList<MouvementDto>> Mouvements(int annee, int mois, Guid? compte) =>
        await Lire<List<MouvementDto>>(HttpMethod.Get,
            $"/mouvements?annee={annee}&mois={mois}" + (compte is { } c ? $"&compte={c}" : ""));

    /// <summary>
    /// Uses the current session's token.
    /// </summary>
    public Task<DocumentDto> Deposer(string chemin, Sens sens, Guid? compte) =>
        Deposer(chemin, sens, compte, null);

    /// <summary>
    /// Sends the token of the given session instead of SessionCourante.
    /// </summary>
    public Task<DocumentDto> Deposer(Session session, string chemin, Sens sens, Guid? compte) =>
        Deposer(chemin, sens, compte, session);

    private async Task<DocumentDto> Deposer(
        string chemin, Sens sens, Guid? compte, Session? session)
    {
        // The file stays open until the reply has been read, and it is disposed when the method
        // returns.
        await using FileStream flux = File.OpenRead(chemin);
        using MultipartFormDataContent form = new()
        {
            { new StreamContent(flux), "fichier", Path.GetFileName(chemin) },
            { new StringContent(sens == Sens.Depense ? "depense" : "recette"), "sens" },
        };
        // Without an account, the compteId field is left out of the form.
        if (compte is { } c)
        {
            form.Add(new StringContent(c.ToString()), "compteId");
        }
        using HttpResponseMessage r = await Envoyer(HttpMethod.Post, "/documents", form, session: session);
        // Request failures surface from Envoyer; only the reply body is parsed here.
        return await Corps<DocumentDto>(r);
    }

    /// <summary>
    /// The state is URL-escaped, and a null state adds no query string.
    /// </summary>
    public async Task<IReadOnlyList<DocumentDto>> Documents(string? etat) =>
        await Lire<List<DocumentDto>>(HttpMethod.Get, "/documents" + (etat is null ? "" : "?etat=" + Uri.EscapeDataString(etat)));

    public Task<DocumentDetailDto> Document(Guid id) => Lire<DocumentDetailDto>(HttpMethod.Get, $"/documents/{id}");
    /// <summary>
    /// The route id comes from the nested document, not from a top-level field.
    /// </summary>
    public Task<DocumentDetailDto> Corriger(DocumentDetailDto d) => Lire<DocumentDetailDto>(HttpMethod.Put, $"/documents/{d.Document.Id}", d);
    /// <summary>
    /// The reply body is ignored.
    /// </summary>
    public Task Rapprocher(Guid document, Rapprocher r) => Faire(HttpMethod.Post, $"/documents/{document}/rapprocher", r);

    public async Task<byte[]> Fichier(Guid id)
    {
        using HttpResponseMessage r = await Envoyer(HttpMethod.Get, $"/documents/{id}/fichier", null);
        // The reply is returned as raw bytes without JSON parsing, and the response is disposed
        // afterwards.
        return await r.Content.ReadAsByteArrayAsync();
    }

    public Task<ResumeMois> Resume(int annee, int mois) => Lire<ResumeMois>(HttpMethod.Get, $"/resume?annee={annee}&mois={mois}");
    public Task<ResultatsRecherche> Rechercher(string q) => Lire<ResultatsRecherche>(HttpMethod.Get, "/recherche?q=" + Uri.EscapeDataString(q));
    public Task Inviter(string email) => Faire(HttpMethod.Post, "/foyer/invitations", new Invitation(email));
    /// <summary>
    /// Password recovery, verification, reset and invitation reading are all sent without a token.
    /// </summary>
    public Task MotDePasseOublie(string email) => Faire(HttpMethod.Post, "/auth/mot-de-passe-oublie", new EmailSeul(email), authentifie: false);
    public Task Verifier(string jeton) => Faire(HttpMethod.Post, "/auth/verification", new JetonSeul(jeton), authentifie: false);
    public Task Reinitialiser(JetonMotDePasse j) => Faire(HttpMethod.Post, "/auth/reinitialiser", j, authentifie: false);
    public Task<InvitationDto> LireInvitation(string jeton) => Lire<InvitationDto>(HttpMethod.Get, "/auth/invitation?jeton=" + Uri.EscapeDataString(jeton), null, authentifie: false);
    public Task<SessionDto> AccepterInvitation(JetonMotDePasse j) => Ouvrir("/auth/invitation/accepter", j);

    public Task<InfoSuppression> InfoSuppression() => Lire<InfoSuppression>(HttpMethod.Get, "/compte/suppression");

    public async Task<ResultatSuppression> SupprimerCompte(string motDePasse)
    {
        using HttpResponseMessage r = await Envoyer(
            HttpMethod.Delete, "/compte", JsonContent.Create(new SuppressionCompte(motDePasse), options: Json));
        // Reached only after a success status; an error status throws from Envoyer above and
        // leaves the session and the stored row untouched.
        try
        {
            // A success reply whose body is a JSON null or malformed JSON counts as
            // ResultatSuppression(false).
            return await r.Content.ReadFromJsonAsync<ResultatSuppression>(Json) ?? new ResultatSuppression(false);
        }
        catch (JsonException)
        {
            return new ResultatSuppression(false);
        }
        finally
        {
            // Clears the session even when parsing fails, using the replaceable Effacer delegate,
            // and ignores any error it raises.
            SessionCourante = null;
            try { Effacer(ServiceTrousseau, null); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Example: two ids give "?scenarios=id1,id2"; an empty list adds no query string.
    /// </summary>
    public Task<PrevisionnelDto> Previsionnel(IReadOnlyList<Guid> scenarios) =>
        Lire<PrevisionnelDto>(HttpMethod.Get, "/previsionnel" + (scenarios.Count > 0 ? "?scenarios=" + string.Join(",", scenarios) : ""));

    public async Task<IReadOnlyList<EcheanceDto>> Echeances() => await Lire<List<EcheanceDto>>(HttpMethod.Get, "/echeances");
    public Task<EcheanceDto> CreerEcheance(EcheanceDto e) => Lire<EcheanceDto>(HttpMethod.Post, "/echeances", e);
    public Task<EcheanceDto> ModifierEcheance(EcheanceDto e) => Lire<EcheanceDto>(HttpMethod.Put, $"/echeances/{e.Id}", e);
    /// <summary>
    /// The version travels as a query parameter; a 409 reply surfaces as ApiConflitException
    /// carrying the server's code.
    /// </summary>
    public Task SupprimerEcheance(Guid id, int version) => Faire(HttpMethod.Delete, $"/echeances/{id}?version={version}");
    public async Task<IReadOnlyList<SuggestionDto>> Suggestions() => await Lire<List<SuggestionDto>>(HttpMethod.Get, "/echeances/suggestions");
    public Task RefuserSuggestion(string cleLibelle) => Faire(HttpMethod.Post, "/echeances/suggestions/refus", new RefusSuggestion(cleLibelle));
    public async Task<IReadOnlyList<ScenarioDto>> Scenarios() => await Lire<List<ScenarioDto>>(HttpMethod.Get, "/scenarios");
    public Task<ScenarioDto> CreerScenario(ScenarioDto s) => Lire<ScenarioDto>(HttpMethod.Post, "/scenarios", s);
    public Task<ScenarioDto> ModifierScenario(ScenarioDto s) => Lire<ScenarioDto>(HttpMethod.Put, $"/scenarios/{s.Id}", s);
    public Task SupprimerScenario(Guid id, int version) => Faire(HttpMethod.Delete, $"/scenarios/{id}?version={version}");
    public Task<CompteDto> SaisirSolde(Guid compte, SoldeSaisi s) => Lire<CompteDto>(HttpMethod.Put, $"/comptes/{compte}/solde", s);
    /// <summary>
    /// A null amount is sent as a JSON null inside the body.
    /// </summary>
    public Task FixerDepensesCourantes(decimal? montant) => Faire(HttpMethod.Put, "/foyer/depenses-courantes", new DepensesCourantes(montant));

    /// <summary>Accès au jeton. Le getter lit la session courante ; le setter
    /// fixe une session sans toucher au porte-clés ; <c>null</c> efface la
    /// session.</summary>
    internal string? Jeton
    {
        get => SessionCourante?.Jeton;
        // The new session holds only the token, with no user id, and nothing is written to the
        // secret store.
        set => SessionCourante = value is null ? null : new Session(value);
    }
}
