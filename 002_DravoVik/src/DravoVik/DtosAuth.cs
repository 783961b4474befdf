/*
 * Declares sealed positional records that only carry data between callers. Each has init-only
 * properties and value-based equality. Their constructors do no validation, so emails, passwords
 * and tokens arrive exactly as the caller supplied them.
 */
namespace DravoVik;

public sealed record Inscription(string Email, string MotDePasse, string NomFoyer, string Langue);

public sealed record Connexion(string Email, string MotDePasse);

public sealed record SessionDto(string Jeton, System.Guid UtilisateurId, System.Guid FoyerId, string Langue);

public sealed record JetonSeul(string Jeton);

public sealed record JetonMotDePasse(string Jeton, string MotDePasse);

public sealed record EmailSeul(string Email);

public sealed record Invitation(string Email);

public sealed record InvitationDto(string Foyer, string Invitant);

public sealed record SuppressionCompte(string MotDePasse);

public sealed record ResultatSuppression(bool FoyerEfface);

public sealed record InfoSuppression(bool Dernier);
