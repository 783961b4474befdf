using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Threading;

namespace DravoVik.Services;

/// <summary>
/// Mémorise la position, la taille et la disposition des colonnes des fenêtres entre deux
/// lancements, dans un petit fichier JSON placé à côté des autres réglages de l'application.
/// </summary>
public static class PositionsFenetres
{
	private static string? fichier = Path.Combine(Plateforme.DossierReglages, "fenetres.json");

	private static Dictionary<string, Place>? places;
	private static string? dernierEcrit;

	/// <summary>
	/// Le fichier utilisé. Le changer oublie ce qui avait été lu et écrit.
	/// </summary>
	public static string? Fichier
	{
		get => fichier;
		set
		{
			fichier = value;
			places = null;
			dernierEcrit = null;
		}
	}

	/// <summary>
	/// The file is read once, on first use. A missing or unreadable file gives an empty dictionary,
	/// and the next write replaces it.
	/// </summary>
	private static Dictionary<string, Place> Places => places ??= Lire();

	private static Dictionary<string, Place> Lire()
	{
		try
		{
			return (Fichier is not null && File.Exists(Fichier)
				? JsonSerializer.Deserialize<Dictionary<string, Place>>(File.ReadAllText(Fichier))
				: null) ?? [];
		}
		catch
		{
			return [];
		}
	}

	/// <param name="retenirEtat">
	///	Mémoriser aussi si elle était agrandie, pour la rétablir agrandie à sa réouverture.
	/// </param>
	public static void Suivre(Window w, string cle, bool retenirEtat = false)
	{
		if (Places.TryGetValue(cle, out Place? p))
		{
			if (p.Colonnes is { } colonnes)
				Appliquer(Grilles(w), colonnes);
			if (p.Partages is { } partages)
				AppliquerPartages(w, partages);
			// Only a resizable window gets its stored size back.
			if (w.CanResize)
			{
				w.Width = p.Largeur;
				w.Height = p.Hauteur;
			}
			// Maximizing is put back only when the caller asked for it and the window can be
			// resized.
			if (retenirEtat && w.CanResize
				&& p.Etat is WindowState.Maximized or WindowState.FullScreen)
				w.Opened += Rétablir;
			int rang = Avalonia.Application.Current?.ApplicationLifetime
				is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime bureau
					? bureau.Windows.Count(x => x != w && x.GetType() == w.GetType() && x.IsVisible)
					: 0;
			// Each visible window of the same type shifts the new one by 30 pixels on both axes,
			// so copies do not stack exactly. With two already open, a place saved at (100, 50)
			// opens at (160, 110).
			PixelPoint position = new(p.X + 30 * rang, p.Y + 30 * rang);
			// The shifted point must fall inside some screen's working area. Otherwise the window
			// keeps its default startup placement, so a monitor that has since been unplugged
			// cannot leave it off-screen.
			if (w.Screens.All.Any(e => e.WorkingArea.Contains(position)))
			{
				w.WindowStartupLocation = WindowStartupLocation.Manual;
				w.Position = position;
			}

			// L'agrandissement est reposé un cran plus tard, une fois la fenêtre ouverte.
			void Rétablir(object? a, EventArgs __)
			{
				w.Opened -= Rétablir;
				// Maximizing is posted at background priority after Opened, so the stored width
				// and height apply first and remain the size the window returns to when restored.
				Dispatcher.UIThread.Post(() => w.WindowState = p.Etat, DispatcherPriority.Background);
			}
		}

		// Closing always saves, even when the one-second wait has not ended.
		w.Closing += (_, _) => Retenir(w, cle);

		// On retient une seconde après le dernier déplacement ou redimensionnement,
		// plutôt qu'à chaque changement.
		DispatcherTimer attente = new() { Interval = TimeSpan.FromSeconds(1) };
		attente.Tick += (_, _) =>
		{
			attente.Stop();
			// La fenêtre peut s'être refermée pendant l'attente : son état final a alors
			// déjà été retenu à la fermeture.
			if (w.IsVisible)
				Retenir(w, cle);
		};
		void Repousser()
		{
			attente.Stop();
			attente.Start();
		}
		w.Resized += (_, _) => Repousser();
		w.PositionChanged += (_, _) => Repousser();
		w.PropertyChanged += (_, e) =>
		{
			if (e.Property == Window.WindowStateProperty)
				Repousser();
		};
		// Stopping the timer keeps a pending tick from saving after the window has closed.
		w.Closed += (_, _) => attente.Stop();
	}

	/// <summary>
	/// Les grilles utiles d'un arbre logique. Les grilles des sous-lignes sont retirées :
	/// elles sont suivies à part.
	/// </summary>
	private static IEnumerable<Avalonia.Controls.DataGrid> Grilles(Control c) =>
		SansDetails(c.GetLogicalDescendants().OfType<Avalonia.Controls.DataGrid>());

	/// <summary>
	/// Comme <see cref="PositionsFenetres.Suivre"/>, pour une vue incrustée dans une fenêtre :
	/// seules les colonnes de ses grilles sont réappliquées, sous une clé propre à la vue.
	/// </summary>
	public static void SuivreVue(Control vue, string nom)
	{
		if (Places.TryGetValue("vue:" + nom, out Place? p) && p.Colonnes is { } colonnes)
			Appliquer(Grilles(vue), colonnes);
	}

	public static void RetenirVue(Control vue, string nom)
	{
		// The prefixes "vue:", "detail:" and "rangees:" keep these entries apart from window keys.
		// Their geometry is zero and is never read.
		Places["vue:" + nom] = new(0, 0, 0, 0, Mesurer(Grilles(vue)));
		Ecrire();
	}

	/// <summary>
	/// Les grilles, sans celles des sous-lignes (classe « detail »), suivies à part.
	/// </summary>
	public static IEnumerable<Avalonia.Controls.DataGrid> SansDetails(IEnumerable<Avalonia.Controls.DataGrid> grilles) =>
		grilles.Where(g => !g.Classes.Contains("detail"));

	/// <summary>
	/// Les hauteurs des lignes d'une liste, s'il y en a eu.
	/// </summary>
	public static List<double>? Hauteurs(string nom) =>
		Places.TryGetValue("rangees:" + nom, out Place? p) ? p.Hauteurs : null;

	public static void RetenirHauteurs(string nom, List<double> hauteurs)
	{
		Places["rangees:" + nom] = new(0, 0, 0, 0, Hauteurs: hauteurs);
		Ecrire();
	}

	/// <summary>Comme <see cref="PositionsFenetres.SuivreVue"/> pour la grille des sous-lignes.</summary>
	public static void SuivreDetail(Avalonia.Controls.DataGrid g, string nom)
	{
		if (Places.TryGetValue("detail:" + nom, out Place? p) && p.Colonnes is { } colonnes)
			Appliquer([g], colonnes);
	}

	public static void RetenirDetail(Avalonia.Controls.DataGrid g, string nom)
	{
		Places["detail:" + nom] = new(0, 0, 0, 0, Mesurer([g]));
		Ecrire();
	}

	/// <summary>
	/// La largeur, l'unité et la position affichée de chacune des colonnes,
	/// grille par grille.
	/// </summary>
	public static List<List<Colonne>> Mesurer(IEnumerable<Avalonia.Controls.DataGrid> grilles) =>
		[.. grilles.Select(g => g.Columns.Select(c => new Colonne(c.Width.Value, c.Width.UnitType, c.DisplayIndex)).ToList())];

	public static void Appliquer(IEnumerable<Avalonia.Controls.DataGrid> grilles, List<List<Colonne>> retenues)
	{
		// Grids and saved lists are paired by order. Extra grids or extra saved lists on either
		// side are ignored.
		foreach ((Avalonia.Controls.DataGrid g, List<Colonne> colonnes) in grilles.Zip(retenues))
		// Une liste retenue dont le nombre de colonnes diffère est ignorée :
		// une grille à moitié rétablie serait pire.
		if (g.Columns.Count == colonnes.Count)
		{
			for (int i = 0; i < colonnes.Count; i++)
			{
				// Only pixel widths are restored. Star and auto columns keep the width they were
				// declared with.
				if (colonnes[i].Type == Avalonia.Controls.DataGridLengthUnitType.Pixel)
					g.Columns[i].Width = new(colonnes[i].Valeur);
			}
			// L'ordre d'affichage n'est réappliqué que s'il couvre exactement toutes les colonnes.
			if (colonnes.Select(l => l.Position).Order().SequenceEqual(Enumerable.Range(0, colonnes.Count)))
				foreach ((Avalonia.Controls.DataGridColumn colonne, int position) in g.Columns.Zip(colonnes.Select(l => l.Position))
							.OrderBy(x => x.Second).ToList())
					colonne.DisplayIndex = position;
		}
	}

	/// <summary>
	/// Les grilles partagées par une séparation de classe « partage », et si cette séparation
	/// sépare des rangées (classe « dessus ») plutôt que des colonnes.
	/// </summary>
	private static IEnumerable<(Avalonia.Controls.Grid grille, bool dessus)> Partagees(Window w) =>
		w.GetLogicalDescendants().OfType<Avalonia.Controls.GridSplitter>()
			.Where(s => s.Classes.Contains("partage") && s.Parent is Avalonia.Controls.Grid)
			.Select(s => ((Avalonia.Controls.Grid)s.Parent!, s.Classes.Contains("dessus")));

	/// <summary>
	/// Les tailles des deux parts de chaque grille partagée, dans l'ordre de l'arbre :
	/// celle de dessus (ou de gauche) puis l'autre.
	/// </summary>
	private static List<double> MesurerPartages(Window w) =>
		Partagees(w).SelectMany(p => p.dessus
			? new[] { Taille(p.grille.RowDefinitions[0]), Taille(p.grille.RowDefinitions[2]) }
			: new[] { Taille(p.grille.ColumnDefinitions[0]), Taille(p.grille.ColumnDefinitions[2]) }).ToList();

	// Une part jamais affichée (sa page ne l'a pas été) mesure 0 : elle donne la taille qu'elle porte.
	private static double Taille(Avalonia.Controls.RowDefinition r) => r.ActualHeight > 0 ? r.ActualHeight : r.Height.Value;
	private static double Taille(Avalonia.Controls.ColumnDefinition c) => c.ActualWidth > 0 ? c.ActualWidth : c.Width.Value;

	/// <summary>
	/// Repose les tailles retenues des parts d'une fenêtre, une fois son contenu en place.
	/// </summary>
	public static void SuivrePartages(Window w, string cle)
	{
		if (Places.TryGetValue(cle, out Place? p) && p.Partages is { } partages)
			AppliquerPartages(w, partages);
	}

	public static void AppliquerPartages(Window w, List<double> tailles)
	{
		List<(Avalonia.Controls.Grid grille, bool dessus)> partagees = Partagees(w).ToList();

		// Un différend de structure (autre nombre, taille nulle) ne se soigne pas à moitié.
		if (tailles.Count != 2 * partagees.Count || tailles.Any(x => x <= 0))
			return;
		// Chaque taille garde son unité : fixe si elle l'était, pondérée sinon.
		GridLength Taille(GridLength avant, double valeur) =>
			new(valeur, avant.IsAbsolute ? GridUnitType.Pixel : GridUnitType.Star);
		foreach (((Avalonia.Controls.Grid grille, bool dessus) p, int i) in partagees.Select((p, i) => (p, i)))
		{
			if (p.dessus)
			{
				Avalonia.Controls.RowDefinition haut = p.grille.RowDefinitions[0],
					bas = p.grille.RowDefinitions[2];
				haut.Height = Taille(haut.Height, tailles[2 * i]);
				bas.Height = Taille(bas.Height, tailles[2 * i + 1]);
			}
			else
			{
				Avalonia.Controls.ColumnDefinition gauche = p.grille.ColumnDefinitions[0],
					droite = p.grille.ColumnDefinitions[2];
				gauche.Width = Taille(gauche.Width, tailles[2 * i]);
				droite.Width = Taille(droite.Width, tailles[2 * i + 1]);
			}
		}
	}

	private static void Retenir(Window w, string cle)
	{
		Places.TryGetValue(cle, out Place? p);
		List<double>? partages = MesurerPartages(w);
		// Sans ses pages (à l'écran de connexion), la fenêtre garde les parts retenues avant.
		if (partages.Count == 0 && p is not null)
			partages = p.Partages;
		// Une fenêtre refermée agrandie ne retient pas sa nouvelle taille : on garde la place
		// d'avant, et l'état à part, pour la rétablir agrandie à l'identique. Les colonnes,
		// elles, se retiennent.
		Places[cle] = w.WindowState != WindowState.Normal && p is not null
			? p with { Colonnes = Mesurer(Grilles(w)), Partages = partages }
			: new(w.Position.X, w.Position.Y, w.ClientSize.Width, w.ClientSize.Height, Mesurer(Grilles(w)),
				Partages: partages);
		// A minimized window is stored as normal, so it never reopens minimized.
		Places[cle] = Places[cle] with
		{
			Etat = w.WindowState == WindowState.Minimized ? WindowState.Normal : w.WindowState,
		};
		Ecrire();
	}

	private static void Ecrire()
	{
		try
		{
			// Rien n'est écrit si le contenu n'a pas changé depuis la dernière écriture.
			string json = JsonSerializer.Serialize(Places);
			// dernierEcrit is cleared when Fichier changes, so the first write to a new file
			// always happens.
			if (json == dernierEcrit)
				return;
			// The settings folder may not exist yet on the first save.
			Directory.CreateDirectory(Path.GetDirectoryName(Fichier!)!);
			File.WriteAllText(Fichier!, json);
			dernierEcrit = json;
		}
		catch (Exception) {}
	}

	/// <summary>
	/// Fields left out of older entries take their defaults: no columns, no split sizes, normal
	/// state.
	/// </summary>
	public record Place(int X, int Y, double Largeur, double Hauteur,
		List<List<Colonne>>? Colonnes = null, List<double>? Hauteurs = null, List<double>? Partages = null,
		WindowState Etat = WindowState.Normal);

	/// <summary>
	/// A Position of -1 never passes the full-order check, so only the widths are restored.
	/// </summary>
	public record Colonne(double Valeur, Avalonia.Controls.DataGridLengthUnitType Type, int Position = -1);
}
