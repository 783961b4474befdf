using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// <summary>
/// Une ligne du détail d'un mois : date, libellé, montant déjà signé au format
/// français, et un signe négatif pour les colorer.
/// </summary>
public sealed record LignePrevueDetail(string Date, string Libelle, string Montant, bool Negatif);

/// <summary>
/// Un mois de la prévision, déjà libellé et formaté, prêt à s'afficher. Le point bas
/// et le mois simulé sont fournis à la construction.
/// </summary>
public sealed partial class MoisPrevu : ObservableObject
{
    private readonly MoisPrevuDto mois;
    private readonly bool pointBas;
    private readonly bool simule;

    [ObservableProperty]
    private bool ouvert;

    public MoisPrevu(MoisPrevuDto m, bool pointBas, bool simule)
    {
        mois = m;
        this.pointBas = pointBas;
        this.simule = simule;
        // Computed once here, so the title keeps the language active at construction while the
        // amounts below are formatted anew on each read. Majuscule reads t[0], so an empty month
        // label would throw.
        Titre = Majuscule(Langues.Mois(mois.Annee, mois.Mois));
    }

    public (int Annee, int Mois) Cle => (mois.Annee, mois.Mois);
    public string Titre { get; }           // "Juillet 2026", libellé dans la langue active
    /// <summary>
    /// The data is readonly and no change is raised, so bindings read these strings once.
    /// </summary>
    public string SoldeFin => Langues.Montant(mois.SoldeFin);
    /// <summary>
    /// Strictly below zero: a closing balance of exactly 0 is not flagged.
    /// </summary>
    public bool Negatif => mois.SoldeFin < 0m;
    public bool PointBas => pointBas;

    public string SoldeDebut => Langues.Montant(mois.SoldeDebut);
    public string Recettes => Langues.Montant(mois.Recettes);
    public string Echeances => Langues.Montant(mois.Echeances);
    public string DepensesCourantes => Langues.Montant(mois.DepensesCourantes);
    public string Hypotheses => Langues.Montant(mois.Hypotheses);
    public bool Simule => simule;

    /// <summary>
    /// Generates BasculerCommand, which flips Ouvert and notifies the expanded state.
    /// </summary>
    [RelayCommand]
    private void Basculer() => Ouvert = !Ouvert;

    /// <summary>La première lettre en majuscule, le reste laissé tel quel.</summary>
    private static string Majuscule(string t) => char.ToUpper(t[0]) + t.Substring(1);
}
