
/*
 * Pairs a suggestion with its preformatted detail, amount and negative flag for display.
 */
namespace DravoVik.ViewModels;

public sealed record LigneSuggestion(SuggestionDto S, string Detail, string Montant, bool Negatif)
{
    public string Libelle => S.Libelle;
}
