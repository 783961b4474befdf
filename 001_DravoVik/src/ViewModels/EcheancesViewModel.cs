namespace DravoVik.ViewModels;

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DravoVik.Previsionnel;
using DravoVik.Services;

// Échéances : liste + volet d'édition dans la même page (sans fenêtre) ;
// deux natures sous un écran — la ponctuelle est une échéance sans
// fréquence (ses occurrences sont calculées comme celles d'une
// récurrente), la différence est notifiée aux deux champs de la date.
public sealed partial class EcheancesViewModel : ViewModelBase
{
	private readonly IApi api;

	public EcheancesViewModel(IApi api)
	{
		this.api = api;
		libelle = "";
		montantTxt = "";
		// Index 0 is a one-off payment; starting at 1 opens the form as recurring.
		frequenceIndex = 1;
		jourTxt = "1";
		// Le filtre persiste comme le volet sur l'accueil : il suit l'utilisateur
		// d'une section à l'autre et d'un démarrage à l'autre.
		filtre = Services.PreferencesMenu.Lire().FiltreEcheances;
		SensTextes = [T.Sens_Depense, T.Sens_Recette];
		FrequencesTextes = Frequences.Textes();
	}

	public ObservableCollection<LigneEcheance> Lignes { get; } = [];
	public ObservableCollection<LigneSuggestion> Suggestions { get; } = [];
	public ObservableCollection<Pastille> Pastilles { get; } = [];
	public ObservableCollection<ChoixCompte> ComptesChoix { get; } = [];
	public List<string> SensTextes { get; }
	public List<string> FrequencesTextes { get; }

	public bool VoletOuvert => EnEdition;
	public bool AvecSuggestions => Suggestions.Count > 0;
	public bool Ponctuelle => FrequenceIndex == 0;
	public bool Recurrente => !Ponctuelle;
	// Une ponctuelle est datée (la ligne de calcul) ; une récurrente a une date
	// de début et une fin éventuelle.
	public string TxtDebut => Ponctuelle ? T.Mouvements_Date : T.Ech_Debut;
	public string Titre => id == Guid.Empty ? T.Ech_Nouvelle : Libelle;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(PeutSupprimer)), NotifyCanExecuteChangedFor(nameof(SupprimerCommand))]
	private LigneEcheance? selection;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(VoletOuvert))]
	private bool enEdition;

	[ObservableProperty] private string libelle;
	[ObservableProperty] private string montantTxt;
	[ObservableProperty] private int sensIndex;
	[ObservableProperty, NotifyPropertyChangedFor(nameof(Ponctuelle), nameof(Recurrente), nameof(TxtDebut))]
	private int frequenceIndex;
	[ObservableProperty] private string jourTxt;
	[ObservableProperty] private DateTime? debut;
	[ObservableProperty] private DateTime? fin;
	[ObservableProperty] private string? filtre;

	public bool PeutSupprimer => EnEdition && id != Guid.Empty;

	// Le sélecteur des comptes lie un index ; la première entrée est
	// « aucun compte ».
	public int CompteIndex
	{
		// FindIndex returns -1 when compteId is no longer among the accounts; Math.Max falls back
		// to entry 0, "aucun compte". A null compteId matches that first entry directly.
		get => Math.Max(0, ComptesChoix.ToList().FindIndex(c => c.Id == compteId));
		// Out-of-range indexes, such as -1 while the list is rebuilt, leave compteId unchanged.
		set { if (value >= 0 && value < ComptesChoix.Count) compteId = ComptesChoix[value].Id; }
	}

	// Pendant une relecture ou une sélection programmatique, changer la
	// sélection ne doit pas rouvrir le volet.
	private bool relecture;

	// id == Guid.Empty : échéance nouvelle, pas encore enregistrée.
	// cle/version sont renvoyées au serveur à l'enregistrement.
	private Guid id;
	private int version;
	private string? cle;
	private Guid? compteId;

	partial void OnSelectionChanged(LigneEcheance? value)
	{
		if (relecture)
			return;
		if (value is null)
		{
			// Clearing the selection closes only a saved échéance; a new one being typed stays
			// open.
			if (id != Guid.Empty)
				EnEdition = false;
			return;
		}
		Editer(value.E);
	}

	partial void OnEnEditionChanged(bool value)
	{
		OnPropertyChanged(nameof(PeutSupprimer));
		// PeutSupprimer depends on EnEdition, so the delete button is re-evaluated on each open
		// and close.
		SupprimerCommand.NotifyCanExecuteChanged();
	}

	partial void OnLibelleChanged(string value) => OnPropertyChanged(nameof(Titre));

	// Remplit le volet avec l'échéance et l'ouvre.
	private void Editer(EcheanceDto e)
	{
		// Un message d'erreur du volet précédent ne survit pas à une autre échéance.
		Erreur = null;
		(id, version, cle, compteId) = (e.Id, e.Version, e.CleLibelle, e.CompteId);
		Libelle = e.Libelle;
		MontantTxt = Frequences.Ecrire(Math.Abs(e.Montant));
		// A zero amount is shown as an expense.
		SensIndex = e.Montant > 0 ? 1 : 0;
		FrequenceIndex = Frequences.Index(e.FrequenceMois);
		JourTxt = e.Jour.ToString(System.Globalization.CultureInfo.InvariantCulture);
		Debut = e.Debut.ToDateTime(TimeOnly.MinValue);
		Fin = e.Fin?.ToDateTime(TimeOnly.MinValue);
		OnPropertyChanged(nameof(CompteIndex));
		OnPropertyChanged(nameof(Titre));
		// The panel may stay open from a saved échéance to a new one, so the delete button is
		// re-evaluated here too, not only when EnEdition changes.
		OnPropertyChanged(nameof(PeutSupprimer));
		SupprimerCommand.NotifyCanExecuteChanged();
		EnEdition = true;
	}

	[RelayCommand]
	public Task Charger() => Garder(Relire);

	private async Task Relire()
	{
		var comptes = await api.Comptes();
		var liste = await api.Echeances();
		var suggestions = await api.Suggestions();
		var nomsCompte = comptes.ToDictionary(c => c.Id, c => c.Nom);
		relecture = true;
		try
		{
			ComptesChoix.Clear();
			ComptesChoix.Add(new(null, T.Ech_AucunCompte));
			foreach (var c in comptes)
				ComptesChoix.Add(new(c.Id, c.Nom));
			// Prochaine occurrence cherchée entre hier et deux ans plus tard.
			var today = DateOnly.FromDateTime(DateTime.Today);
			Lignes.Clear();
			// This compares two booleans, (Filtre == "recette") == (e.Montant > 0), so the
			// "depense" filter keeps every amount that is not positive, zero included.
			foreach (var e in liste.Where(e => Filtre is null || Filtre == "recette" == e.Montant > 0).
				OrderBy(e => e.Libelle, StringComparer.CurrentCultureIgnoreCase))
			{
				// The Cast to DateOnly? makes FirstOrDefault return null when there is no
				// occurrence in the window, rather than DateOnly's default date, which would
				// otherwise show as a real date.
				var prochaine = Calcul.Occurrences(e.Debut, e.FrequenceMois, e.Jour, e.Fin,
					today.AddDays(-1), today.AddYears(2)).Cast<DateOnly?>().FirstOrDefault();
				Lignes.Add(new(e, e.Montant > 0 ? T.Sens_Recette : T.Sens_Depense, Langues.Montant(e.Montant), e.Montant < 0,
					Frequences.Texte(e.FrequenceMois), e.FrequenceMois is null ? "" : e.Jour.ToString(System.Globalization.CultureInfo.InvariantCulture),
					prochaine is null ? "" : Langues.Date(prochaine.Value), e.Fin is null ? "" : Langues.Date(e.Fin.Value),
					e.CompteId is { } cid && nomsCompte.TryGetValue(cid, out var nom) ? nom : ""));
			}
			Suggestions.Clear();
			foreach (var s in suggestions)
				Suggestions.Add(new(s, Langues.F(T.Sug_Detail, s.Jour, s.Occurrences), Langues.Montant(s.Montant), s.Montant < 0));
			Pastilles.Clear();
			Pastilles.Add(new(null, T.Ech_Toutes, Filtre is null));
			Pastilles.Add(new("depense", T.Ech_Depenses, Filtre == "depense"));
			Pastilles.Add(new("recette", T.Ech_Recettes, Filtre == "recette"));
			// The selection is restored while relecture is set, so a reload never reopens or
			// reloads the panel through OnSelectionChanged.
			Selection = id == Guid.Empty ? null : Lignes.FirstOrDefault(l => l.E.Id == id);
		}
		finally
		{
			relecture = false;
		}
		// L'échéance en cours d'édition n'est plus là : fermer plutôt que
		// d'enregistrer la ligne en fantôme.
		if (EnEdition && id != Guid.Empty && liste.All(e => e.Id != id))
			EnEdition = false;
		OnPropertyChanged(nameof(CompteIndex));
		OnPropertyChanged(nameof(AvecSuggestions));
	}

	[RelayCommand]
	private Task Filtrer(string? cle)
	{
		Filtre = cle;
		// Retenu pour la prochaine fois — comme le volet des comptes sur l'accueil.
		PreferencesMenu.Modifier(v => v with { FiltreEcheances = cle });
		// The list is rebuilt at once with the new filter and the pills' selected state.
		return Charger();
	}

	// Volet neuf : dépense mensuelle datée d'aujourd'hui.
	[RelayCommand]
	private void Nouvelle()
	{
		var aujourdhui = DateOnly.FromDateTime(DateTime.Today);
		Preremplir(new(Guid.Empty, "", 0m, 1, aujourdhui.Day, aujourdhui, null, null, null, 0));
	}

	// Volet neuf amorcé avec les valeurs d'une échéance donnée. On désélectionne
	// d'abord la ligne ouverte sans que cela ne ferme ni ne rouvre le volet.
	public void Preremplir(EcheanceDto e)
	{
		relecture = true;
		// Without relecture set, clearing the selection of a saved line would close the panel just
		// before it is reopened.
		Selection = null;
		relecture = false;
		Editer(e with { Id = Guid.Empty, Version = 0 });
		// A template without an amount shows an empty field instead of "0".
		if (e.Montant == 0)
			MontantTxt = "";
	}

	[RelayCommand]
	private void Fermer()
	{
		EnEdition = false;
		Selection = null;
		Erreur = null;
	}

	[RelayCommand]
	private Task Enregistrer() => Garder(async () =>
	{
		if (string.IsNullOrWhiteSpace(Libelle))
		{
			Erreur = T.Ech_LibelleVide;
			return;
		}
		if (Frequences.Lire(MontantTxt) is not { } montant || montant <= 0)
		{
			Erreur = T.Ech_MontantInvalide;
			return;
		}
		if (Debut is not { } debut)
		{
			Erreur = T.Ech_DateManquante;
			return;
		}
		var date = DateOnly.FromDateTime(debut);
		// The clamp keeps an out-of-range picker index from throwing; it falls back to the first
		// or last frequency.
		var freq = Frequences.Valeurs[Math.Clamp(FrequenceIndex, 0, Frequences.Valeurs.Length - 1)];
		// A one-off payment takes its day from its date; only recurring ones read JourTxt.
		var jour = date.Day;
		if (freq is not null && (!int.TryParse(JourTxt, out jour) || jour is < 1 or > 31))
		{
			Erreur = T.Ech_JourInvalide;
			return;
		}
		// An end date is ignored for a one-off payment.
		var fin = freq is null || Fin is not { } f ? null : (DateOnly?)DateOnly.FromDateTime(f);
		// With fin null, the lifted comparison is false, so a missing end date always passes.
		if (fin < date)
		{
			Erreur = T.Ech_FinAvantDebut;
			return;
		}
		var e = new EcheanceDto(id, Libelle.Trim(), SensIndex == 1 ? montant : -montant,
			freq, jour, date, fin, compteId, cle, version);
		try
		{
			var faite = id == Guid.Empty ? await api.CreerEcheance(e) : await api.ModifierEcheance(e);
			// id is set before Relire so the saved line is selected again, then the panel shows
			// the server's copy, with its new version.
			id = faite.Id;
			await Relire();
			Editer(faite);
		}
		catch (ApiConflitException ex)
		{
			// On a conflict, the edited values stay in the panel; only the list is refreshed.
			await Relire();
			// Reprendre la version du serveur pour l'enregistrement suivant.
			if ((await api.Echeances()).FirstOrDefault(x => x.Id == id) is { } last)
				version = last.Version;
			Erreur = ex.Message;
		}
	});

	[RelayCommand(CanExecute = nameof(PeutSupprimer))]
	private Task Supprimer() => Garder(async () =>
	{
		if (!await Fenetres.Confirmer(Langues.F(T.Ech_ConfirmerSupprimer, Libelle),
			T.Ech_Supprimer)) return;
		try
		{
			await api.SupprimerEcheance(id, version);
		}
		catch (ApiConflitException ex)
		{
			await Relire();
			Erreur = ex.Message;
			return;
		}
		// id is cleared before the reload so Relire does not try to reselect the deleted line.
		id = Guid.Empty;
		EnEdition = false;
		await Relire();
	});

	[RelayCommand]
	private Task AjouterSuggestion(LigneSuggestion s) => Garder(async () =>
	{
		// An accepted suggestion becomes a monthly échéance with no end date, and keeps the
		// suggestion's label key.
		var e = await api.CreerEcheance(new(Guid.Empty, s.S.Libelle, s.S.Montant,
			1, s.S.Jour, s.S.Debut, null, s.S.CompteId, s.S.CleLibelle, 0));
		id = e.Id;
		await Relire();
		Editer(e);
	});

	[RelayCommand]
	private Task IgnorerSuggestion(LigneSuggestion s) => Garder(async () =>
	{
		// Once refused by the server, the suggestion is gone after the reload.
		await api.RefuserSuggestion(s.S.CleLibelle);
		await Relire();
	});
}
