/*
 * Three plain enumerations whose members are numbered from zero in order.
 */
namespace DravoVik;

public enum TypeDocument { Ticket, Facture, Bulletin, Vente, Releve }

public enum Sens { Depense, Recette }

public enum GenrePrevu { Recette, Echeance, DepensesCourantes, Hypothese }
