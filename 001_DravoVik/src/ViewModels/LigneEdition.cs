using System.Globalization;
using Avalonia.Platform.Storage;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

// Une ligne du tableau de saisie : les nombres sont gardés en texte (« 2,5 ») le
// temps qu'on tape — inutile de convertir à chaque frappe.
public sealed partial class LigneEdition : ObservableObject
{
    public Guid? Id { get; init; }
    [ObservableProperty] public partial string Designation { get; set; } = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MontantTxt))]
    public partial string QuantiteTxt { get; set; } = "1";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MontantTxt))]
    public partial string PrixTxt { get; set; } = "0";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MontantTxt))]
    public partial string TvaTxt { get; set; } = "0";

    // Le « prix » est un prix TTC : c'est PrixTxt qui est la
    // saisie de vérité. Le HT en est déduit — et redéduit quand ce qui a servi à
    // le calculer change.
    private decimal? htLu;
    private string? prixLu, tvaLu;

    /// <summary>
    /// Only a sign and a decimal point are accepted, with no thousands separators or exponent, in
    /// the display culture.
    /// </summary>
    public static decimal? Lire(string texte) =>
        decimal.TryParse(texte, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Langues.Affichee, out var d) ? d : null;

    public static string Ecrire(decimal d, string format = "0.##") =>
        d.ToString(format, Langues.Affichee);

    private static decimal? Taux(string texte)
    {
        var v = Lire(texte);
        // A rate that is unreadable or outside 0–100 gives null, so PrixHT is null and the amount
        // shows 0.
        return v is >= 0 and <= 100 ? v : null;
    }

    public decimal? PrixHT
    {
        get
        {
            // The stored pre-tax price is returned only while the price and VAT texts are exactly
            // the ones it was saved with. Any edit to either one derives it again.
            if (htLu is { } h && PrixTxt == prixLu && TvaTxt == tvaLu) return h;
            if (Lire(PrixTxt) is not { } ttc || Taux(TvaTxt) is not { } pct) return null;
            // For example, 12 VAT-inclusive at 20 % gives 12 / 1.2 = 10.0000 pre-tax.
            return Math.Round(ttc / (1 + pct / 100m), 4);
        }
    }

    /// <summary>
    /// The amount multiplies quantity by the VAT-inclusive price. An unreadable quantity counts as
    /// 0.
    /// </summary>
    public decimal Montant => PrixHT is null
        ? 0
        : Math.Round((Lire(QuantiteTxt) ?? 0) * (Lire(PrixTxt) ?? 0), 2);
    public string MontantTxt => Langues.Montant(Montant);
    /// <summary>Les nombres de la ligne se lisent tous : quantité, prix HT et TVA.</summary>
    public bool Valide => Lire(QuantiteTxt) is not null && PrixHT is not null && Lire(TvaTxt) is not null;

    // Réédite, avec son prix TTC et sa TVA, une ligne qu'on avait récupérée.
    public static LigneEdition De(LigneDto l)
    {
        // The VAT-inclusive price is rebuilt to 2 decimals, e.g. 10 at 5.5 % gives 10.55. The
        // saved pre-tax price is then kept alongside, so reopening does not alter it.
        var e = new LigneEdition
        {
            Id = l.Id, Designation = l.Designation,
            QuantiteTxt = Ecrire(l.Quantite),
            PrixTxt = Ecrire(Math.Round(l.PrixUnitaire * (1 + l.TauxTva / 100m), 2), "0.00"),
            TvaTxt = Ecrire(l.TauxTva),
        };
        (e.htLu, e.prixLu, e.tvaLu) = (l.PrixUnitaire, e.PrixTxt, e.TvaTxt);
        return e;
    }
}
