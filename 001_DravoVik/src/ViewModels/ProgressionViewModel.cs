using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading;

namespace DravoVik.ViewModels;

/// <summary>
/// Rappel global, en bas de l'écran, de l'analyse ou de l'importation en cours : libellé, eventuel
/// compteur « X / Y » (s'il n'existe pas encore, la barre est indéterminée) et bouton « Annuler » (visible
/// s'il y a un jeton).
/// </summary>
public partial class ProgressionViewModel : ObservableObject
{
    /// <summary>
    /// Jeton d'annulation du travail, s'il peut être annulé depuis ce rappel. Sans jeton, on ne peut
    /// qu'attendre que le travail finisse.
    /// </summary>
    public CancellationTokenSource? Annulation { get; init; }

    /// <summary>Le travail peut-il être annulé depuis ici ?</summary>
    public bool Annulable => Annulation != null;

    /// <summary>Le bouton « Annuler » a-t-il été pressé ?</summary>
    [ObservableProperty]
    public partial bool Annule { get; set; }

    /// <summary>
    /// Sets the cancel request on the token first, then flips Annule and replaces the label;
    /// without a token only the flag and text change, and the work keeps running.
    /// </summary>
    [RelayCommand]
    private void Annuler()
    {
        Annulation?.Cancel();
        Annule = true;
        // The label is overwritten here, so a later progress update from the work can put its own
        // text back.
        Texte = T.Div_Annulation;
    }

    /// <summary>
    /// Defaults to an empty string, so bindings never see null when no title is given.
    /// </summary>
    public string Titre { get; init; } = "";

    /// <summary>Le travail compte-t-il certaines de ses étapes ?</summary>
    public bool AvecCompteur { get; init; } = true;

    /// <summary>Nombre d'étapes déjà traitées.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Compteur))]
    public partial int Fait { get; set; }

    /// <summary>Nombre total d'étapes.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Compteur))]
    public partial int Total { get; set; }

    /// <summary>Ce qui se passe en ce moment, à l'instant même — « Analyse du courrier (3 / 7) ».</summary>
    [ObservableProperty]
    public partial string Texte { get; set; } = "";

    /// <summary>Le compteur « Fait / Total ».</summary>
    public string Compteur => $"{Fait} / {Total}";
}
