using System.Collections.Generic;
using DravoVik.Services;

namespace DravoVik.ViewModels;

/// <summary>Les donnees d'une fenetre de nouveautes.</summary>
public sealed class NouveautesViewModel
{
	private readonly string _titre, _sousTitre;
	private readonly IReadOnlyList<NotesVersion> _versions;
	private readonly string _bouton;
	private readonly bool _avecPlusTard;

	/// <summary>
	/// Every value is stored as given, and none of them change after construction.
	/// </summary>
	public NouveautesViewModel(string titre, string soustitre, IReadOnlyList<NotesVersion> versions, string bouton, bool avecPlusTard)
	{
		_titre = titre;
		_sousTitre = soustitre;
		_versions = versions;
		_bouton = bouton;
		_avecPlusTard = avecPlusTard;
	}

	public string Titre => _titre;
	public string SousTitre => _sousTitre;
	public IReadOnlyList<NotesVersion> Versions => _versions;
	/// <summary>
	/// True for an empty list, so the window can show that there are no notes.
	/// </summary>
	public bool SansNotes => _versions.Count == 0;
	public string Bouton => _bouton;
	/// <summary>Vrai sur la mise a jour au lancement : la fenetre peut etre reportee a plus tard.</summary>
	public bool AvecPlusTard => _avecPlusTard;
}

/// <summary>Une ligne des previsions du mois.</summary>
public sealed record LignePrevue(SortePrevue Sorte, string Nom, decimal[] Montants)
{

	/// <summary>Les soldes et le total : ce sont eux qui ouvrent le mois et le
	/// cloturent, pas des operations du mois. Ce qu'il y a entre fait le mois.</summary>
	public bool Solde => Sorte is SortePrevue.SoldeDebut or SortePrevue.SoldeFin or SortePrevue.SoldeFinSansSimulation;
}
