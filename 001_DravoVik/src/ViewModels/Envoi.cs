/*
 * Wraps one sent document for the table. Id and name read the document given at construction,
 * while Etat is a separate copy; setting it raises notices for the text and all four flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DravoVik.ViewModels;

/// One document sent for reading, in the table. Its state follows the
/// sweeps of the import roll.
public sealed partial class Envoi : ObservableObject
{
    private DocumentDto document;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(TxtEtat), nameof(EstLu),
        nameof(EstAVerifier), nameof(EstErreur), nameof(EstEnCours))]
    private string etat;

    public Envoi(DocumentDto d) { document = d; etat = document.Etat; }

    public Guid Id => document.Id;
    public string NomFichier => document.NomFichier;

    /// <summary>
    /// For "lu" the key is "Import_Etat_lu"; a state with no resource shows as its raw value.
    /// </summary>
    public string TxtEtat => T.ResourceManager.GetString("Import_Etat_" + Etat,
                                 System.Globalization.CultureInfo.CurrentUICulture) ?? Etat;
    public bool EstLu => Etat == "lu";
    public bool EstAVerifier => Etat == "a_verifier";
    public bool EstErreur => Etat == "erreur";
    public bool EstEnCours => Etat == "a_lire";
}
