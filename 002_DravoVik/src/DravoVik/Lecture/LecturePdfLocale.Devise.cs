/*
 * Guesses a currency code from regex match counts summed over all texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DravoVik.Lecture;
public static partial class LecturePdfLocale
{
    private static string Devise(List<string> textes)
    {
        int Compte(Regex re) => textes.Sum(t => re.Matches(t).Count);
        int euros=Compte(ReEuro());
        // Dollars are checked before pounds; a tie with euros gives an empty string.
        return Compte(ReDollar())>euros ? "USD" : Compte(ReLivre())>euros ? "GBP" : "";
    }
}
