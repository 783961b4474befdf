namespace DravoVik.Services;

/// <summary>Contrat de l'API que le bureau consomme.</summary>
public interface IApi
{
    /// <summary>
    /// Sign-up and sign-in both return a session, as does accepting an invitation further down.
    /// </summary>
    Task<SessionDto> Inscrire(Inscription i);
    Task<SessionDto> Connecter(Connexion c);
    Task Deconnecter();
    Task<IReadOnlyList<CompteDto>> Comptes();
    Task<CompteDto> CreerCompte(NouveauCompte c);
    Task<CompteDto> RenommerCompte(Guid id, RenommerCompte r);

    /// <summary>
    /// The account filter is optional, so the same call serves one account or none in particular.
    /// </summary>
    Task<IReadOnlyList<MouvementDto>> Mouvements(int annee, int mois, Guid? compte = null);

    /// <summary>
    /// Takes a local file path rather than bytes, with an optional account and a direction.
    /// </summary>
    Task<DocumentDto> Deposer(string chemin, Sens sens, Guid? compte = null);
    Task<IReadOnlyList<DocumentDto>> Documents(string? etat = null);
    Task<DocumentDetailDto> Document(Guid id);
    Task<DocumentDetailDto> Corriger(DocumentDetailDto d);
    Task Rapprocher(Guid document, Rapprocher r);
    Task<byte[]> Fichier(Guid id);

    Task<ResumeMois> Resume(int annee, int mois);
    Task<ResultatsRecherche> Rechercher(string q);

    Task Inviter(string email);
    Task MotDePasseOublie(string email);
    Task Verifier(string jeton);
    Task Reinitialiser(JetonMotDePasse j);

    /// <summary>Lit une invitation a partir de son seul jeton (lien de l'e-mail).</summary>
    Task<InvitationDto> LireInvitation(string jeton);

    /// <summary>Accepte une invitation grace au jeton recu par e-mail.</summary>
    Task<SessionDto> AccepterInvitation(JetonMotDePasse j);

    /// <summary>Ce que produirait la suppression du compte de l'utilisateur.</summary>
    Task<InfoSuppression> InfoSuppression();

    /// <summary>Supprime le compte de l'utilisateur apres confirmation par <paramref name="motDePasse"/>.</summary>
    Task<ResultatSuppression> SupprimerCompte(string motDePasse);

    /// <summary>
    /// Only the scenario ids passed here take part in the forecast; the list may be empty.
    /// </summary>
    Task<PrevisionnelDto> Previsionnel(IReadOnlyList<Guid> scenarios);

    // Les échéances, les scénarios et les suggestions de dépenses (plan)
    Task<IReadOnlyList<EcheanceDto>> Echeances();
    Task<EcheanceDto> CreerEcheance(EcheanceDto e);
    Task<EcheanceDto> ModifierEcheance(EcheanceDto e);
    /// <summary>
    /// Deletion sends the id together with the version the caller holds; the scenario delete below
    /// follows the same rule.
    /// </summary>
    Task SupprimerEcheance(Guid id, int version);

    Task<IReadOnlyList<SuggestionDto>> Suggestions();
    /// <summary>
    /// A suggestion is refused by its label key, not by an id.
    /// </summary>
    Task RefuserSuggestion(string cleLibelle);

    Task<IReadOnlyList<ScenarioDto>> Scenarios();
    Task<ScenarioDto> CreerScenario(ScenarioDto s);
    Task<ScenarioDto> ModifierScenario(ScenarioDto s);
    Task SupprimerScenario(Guid id, int version);

    /// <summary>Saisit un solde a date pour un compte.</summary>
    Task<CompteDto> SaisirSolde(Guid compte, SoldeSaisi s);

    /// <summary>Definit les depenses courantes (ou efface la valeur
    /// fixee lorsque <paramref name="montant"/> vaut <c>null</c>).</summary>
    Task FixerDepensesCourantes(decimal? montant);
}
