#nullable enable

namespace DravoVik.Services;

/// <summary>Le stockage des secrets, confié au coffre de la plateforme.</summary>
public sealed class SecretsPlateforme : IStockageSecret
{
    /// <summary>
    /// Reads the account and secret stored for a service; null when there is none.
    /// </summary>
    public (string Compte, string Valeur)? Lire(string service) => Plateforme.LireCompte(service);

    /// <summary>
    /// Writes the secret for an account under the given service.
    /// </summary>
    public void Ecrire(string service, string compte, string valeur) => Plateforme.EcrireSecret(service, compte, valeur);

    /// <summary>
    /// With no account given, the platform call receives null for it.
    /// </summary>
    public void Effacer(string service, string? compte = null) => Plateforme.EffacerSecret(service, compte);
}
