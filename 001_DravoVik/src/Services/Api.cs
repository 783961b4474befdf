using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace DravoVik.Services;

/// <summary>Une erreur de l'API, avec son code métier et le statut HTTP reçus.</summary>
public class ApiException(string message) : Exception(message)
{
    /// <summary>Le code métier renvoyé par l'API, s'il y en a un.</summary>
    public string? Code { get; init; }

    /// <summary>Le statut HTTP de la réponse, s'il y en a un.</summary>
    public System.Net.HttpStatusCode? Statut { get; init; }
}

/// <summary>L'API signale un conflit : la ressource a changé entre-temps.</summary>
public sealed class ApiConflitException(string message) : ApiException(message);

/// <summary>La session n'est plus valable : il faut se reconnecter.</summary>
public sealed class ApiSessionException(string message) : ApiException(message);
