using CommunityToolkit.Mvvm.ComponentModel;

namespace DravoVik.ViewModels;

/// <summary>Les rubriques du previsionnel. Un enum plutot qu'une chaine repartie
/// entre le code et le XAML.</summary>
public enum SortePrevue
{
    /// <summary>
    /// SoldeFinSansSimulation is kept apart from SoldeFin, so both closing figures can be shown.
    /// </summary>
    SoldeDebut,
    Recettes,
    Echeances,
    DepensesCourantes,
    Hypotheses,
    SoldeFin,
    SoldeFinSansSimulation,
}
