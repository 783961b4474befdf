using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace DravoVik.Services;

/// <summary>
/// Détenteur du jeton de connexion.
/// </summary>
public sealed record Session(string Jeton, Guid? UtilisateurId = null);
