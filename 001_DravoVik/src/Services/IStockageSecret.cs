namespace DravoVik.Services;

/// <summary>Magasin de secrets de l'application.</summary>
public interface IStockageSecret
{
    /// <summary>Le compte et le secret memorises pour ce service, ou <c>null</c>.</summary>
    (string Compte, string Valeur)? Lire(string service);

    /// <summary>Memorise le secret d'un compte.</summary>
    void Ecrire(string service, string compte, string valeur);

    /// <summary>Efface le secret memorise pour un compte precis ou pour tous si compte est omis.</summary>
    void Effacer(string service, string? compte = null);
}
