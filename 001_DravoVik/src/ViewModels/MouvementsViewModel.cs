using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DravoVik.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.ViewModels;

/// <summary>Les mouvements d'un mois, avec le document retrouvé derrière ceux qui sont pointés.</summary>
public sealed partial class MouvementsViewModel(IApi api, Action<Guid> ouvrirDocument, Action<MouvementDto>? enEcheance = null) : ViewModelBase
{
	private readonly IApi _api = api;
	private readonly Action<Guid> _ouvrirDocument = ouvrirDocument;
	private readonly Action<MouvementDto>? _enEcheance = enEcheance;

	// Une ligne choisie : c'est elle que le volet lit, pour afficher le document dont
	// le mouvement porte la trace. Tant qu'il n'y en a pas, le volet n'apparait pas.
	[ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert)), NotifyCanExecuteChangedFor(nameof(OuvrirDocumentCommand), nameof(EnFaireEcheanceCommand))]
	private LigneMvt? _selection;

	// La date est sur deux champs : l'annee d'un cote, le mois de l'autre.
	[ObservableProperty] private int _annee = DateTime.Today.Year;
	[ObservableProperty] private int _mois = DateTime.Today.Month;
	// Les comptes a choisir, "Tous les comptes" en premier.
	public ObservableCollection<ChoixCompte> ComptesChoix { get; } = [];
	[ObservableProperty] private string? _txtDocument;
	// -1, comme le selecteur tant que la liste est vide : le premier remplissage passe a 0, et le selecteur le suit.
	[ObservableProperty] private int _compteIndex = -1;
	public ObservableCollection<LigneMvt> Lignes { get; } = [];
	public bool VoletOuvert => Selection is not null;
	public string TitreMois => char.ToUpper(new DateTime(Annee, Mois, 1).ToString("MMMM yyyy", Langues.Affichee)[0]) + new DateTime(Annee, Mois, 1).ToString("MMMM yyyy", Langues.Affichee)[1..];
	public bool Vide => Lignes.Count == 0;

	// Vrai pendant qu'on remplit la liste des comptes : le changement d'index ne recharge pas alors.
	private bool rechargeComptes;

	// Le mouvement a choisir une fois le mois charge.
	private Guid? aSelectionner;

	[RelayCommand]
	public Task Charger() => Garder(async () =>
	{
		var comptes = await _api.Comptes();
		var nouveaux = new List<ChoixCompte> { new(null, T.Mouvements_TousComptes) };
		nouveaux.AddRange(comptes.Select(c => new ChoixCompte(c.Id, c.Nom)));
		// SequenceEqual compares the built list with the current items before anything is
		// cleared, so an unchanged account list leaves ComptesChoix and the index untouched.
		// The chosen account's Id is read before the list is rebuilt, so the same account can be
		// found again at its new position.
		var courant = CompteIndex >= 0 && CompteIndex < ComptesChoix.Count ? ComptesChoix[CompteIndex].Id : null;
		if (!nouveaux.SequenceEqual(ComptesChoix))
		{
			// The flag stops OnCompteIndexChanged from starting a second Charger while the list is
			// cleared and refilled.
			rechargeComptes = true;
			ComptesChoix.Clear();
			foreach (var compte in nouveaux) ComptesChoix.Add(compte);
			// If the account is gone, FindIndex gives -1 and Max brings it back to 0, "Tous les
			// comptes".
			CompteIndex = Math.Max(0, nouveaux.FindIndex(c => c.Id == courant));
			rechargeComptes = false;
		}
		var noms = comptes.ToDictionary(c => c.Id, c => c.Nom);
		// When the index is past the end of the list, null is passed, meaning all accounts.
		var mouvements = await _api.Mouvements(Annee, Mois, ComptesChoix.Count > CompteIndex ? ComptesChoix[CompteIndex].Id : null);
		// A pending target from Aller wins over the current selection; otherwise the same movement
		// is picked again after the reload.
		var aReselectionner = aSelectionner ?? Selection?.M.Id;
		Lignes.Clear();
		foreach (var m in mouvements)
			Lignes.Add(new LigneMvt(m, Langues.Date(m.Date), m.Libelle, noms.GetValueOrDefault(m.CompteId, ""), Langues.Montant(m.Montant), m.Montant < 0));
		Selection = Lignes.FirstOrDefault(l => l.M.Id == aReselectionner);
		// The target is kept until it is actually found, so a later reload can still select it.
		if (Selection is not null) aSelectionner = null;
		// An empty name raises change for every property, which refreshes TitreMois and Vide
		// after the lines are replaced.
		OnPropertyChanged(string.Empty);
	});

	// Le texte du document : d'abord "aucun document", puis le detail une fois charge,
	// si la ligne choisie n'a pas change entre-temps.
	partial void OnSelectionChanged(LigneMvt? value)
	{
		TxtDocument = value == null ? null : T.Mouvements_AucunDocument;
		if (value?.M.DocumentId is { } id) Garder(async () =>
		{
			var det = await _api.Document(id);
			// The detail is dropped when the selection has moved to another document while the
			// request was running.
			if (Selection?.M.DocumentId != id) return;
			var d = det.Document;
			TxtDocument = string.Join(" · ", new[] { d.Tiers, d.Date is { } dt ? Langues.Date(dt) : null, d.Total is { } mt ? Langues.Montant(mt) : null, d.NomFichier }.Where(x => !string.IsNullOrEmpty(x)));
		});
	}

	// Un autre compte choisi : on recharge, sauf pendant le remplissage de la liste.
	partial void OnCompteIndexChanged(int value) { if (!rechargeComptes && value >= 0) Charger(); }

	[RelayCommand]
	private Task MoisPrecedent() => Decaler(-1);

	[RelayCommand]
	private Task MoisSuivant() => Decaler(+1);

	private Task Decaler(int n)
	{
		// AddMonths carries over the year, so January minus one gives December of the year before.
		var d = new DateTime(Annee, Mois, 1).AddMonths(n);
		Annee = d.Year;
		Mois = d.Month;
		return Charger();
	}

	/// <summary>Afficher le document dont ce mouvement porte la trace, sans quitter le mois.</summary>
	[RelayCommand(CanExecute = nameof(PeutOuvrirDocument))]
	private void OuvrirDocument() => _ouvrirDocument(Selection!.M.DocumentId!.Value);

	/// <summary>Seul un mouvement rapproche d'un document peut l'ouvrir.</summary>
	private bool PeutOuvrirDocument() => Selection?.Rapproche == true;

	/// <summary>Noter une echeance a venir a partir du mouvement choisi.</summary>
	[RelayCommand(CanExecute = nameof(VoletOuvert))]
	private void EnFaireEcheance() => _enEcheance?.Invoke(Selection!.M);

	/// <summary>On referme le volet.</summary>
	[RelayCommand]
	private void Fermer() => Selection = null;

	/// <summary>Aller au mois d'un mouvement, sur tous les comptes, et le choisir.</summary>
	public Task Aller(MouvementDto m)
	{
		aSelectionner = m.Id;
		Annee = m.Date.Year;
		Mois = m.Date.Month;
		// Setting a different index already starts a reload through OnCompteIndexChanged, and the
		// Charger below runs as well.
		if (CompteIndex != 0) CompteIndex = 0;
		return Charger();
	}
}
