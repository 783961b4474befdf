using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DravoVik.ViewModels;
using System.ComponentModel;

namespace DravoVik.Views;

public partial class RechercheVue : UserControl
    {
        public RechercheVue()
        {
            InitializeComponent();

            // Each attach restores the saved layout; column changes are recorded from the start,
            // hooked once with the view.
            AttachedToVisualTree += (_, _) =>
            {
                Services.PositionsFenetres.SuivreVue(this, "RechercheVue");
            };

            // Retenir les changements de largeur ou d'ordre des colonnes du tableau.
            // La finalisation d'un redimensionnement arrive en Released (l'en-tete suit le
            // pointeur pile), tandis que ColumnReordered ne part qu'apres l'actualisation de
            // la grille : les deux sont branches.
            TableauRecherche.ColumnReordered += ColonneModifiee;
            // handledEventsToo is needed because the column header may already have marked the
            // release as handled, and the width would then never be saved.
            TableauRecherche.AddHandler(PointerReleasedEvent, (s, e) => ColonneModifiee(s, e), RoutingStrategies.Bubble, handledEventsToo: true);

            DetachedFromVisualTree += (_, _) =>
            {
                Services.PositionsFenetres.RetenirVue(this, "RechercheVue");
            };

            // Keeps the previous view model so its handlers can be removed; otherwise an old view
            // model would keep focusing and regrouping this view.
            ViewModels.RechercheViewModel ancienVM = null;
            DataContextChanged += (_, _) =>
            {
                if (ancienVM != null)
                {
                    ancienVM.Affichee -= Focaliser;
                    ancienVM.PropertyChanged -= Changement;
                }
                ancienVM = DataContext as ViewModels.RechercheViewModel;
                if (ancienVM != null)
                {
                    ancienVM.Affichee += Focaliser;
                    ancienVM.PropertyChanged += Changement;
                    // Groups the results straight away, because Trouves may already be filled
                    // before any change notice arrives.
                    Ranger();
                }
            };

            // Touches au niveau de la vue : ca marche quel que soit l'element qui a le focus
            AddHandler(KeyDownEvent, Touche, RoutingStrategies.Tunnel, handledEventsToo: false);
        }

        private void Changement(object sender, PropertyChangedEventArgs e)
        {
            // Only a new Trouves list needs regrouping; other properties reach the view through
            // bindings.
            if (e.PropertyName == "Trouves") Ranger();
        }

        private void Ranger()
        {
            // A fresh grouped view is built from each new list, with rows grouped by Genre.
            DataGridCollectionView vue = new DataGridCollectionView(((RechercheViewModel)DataContext).Trouves);
            vue.GroupDescriptions.Add(new DataGridPathGroupDescription("Genre"));
            TableauRecherche.ItemsSource = vue;

        }

        /// <summary>
        /// Place le curseur dans le champ et selectionne tout, pour pouvoir retaper tout de suite.
        /// Appele a chaque affichage de la fenetre.
        /// </summary>
        public void Focaliser()
        {
            // Deferred through the dispatcher so the focus and the selection happen once the
            // window is shown; an immediate call can be lost.
            Dispatcher.UIThread.Post(() =>
            {
                ChampRecherche.Focus();
                ChampRecherche.SelectAll();
            });
        }

        private void Touche(object sender, KeyEventArgs e)
        {
            RechercheViewModel vm = DataContext as RechercheViewModel;
            // Tunnel routing lets Enter and Down be caught before the text box uses them; any
            // modifier key leaves the key alone.
            if (vm == null || !vm.AvecResultats || e.KeyModifiers != KeyModifiers.None) return;

            if (e.Key == Key.Enter && (ChampRecherche.IsFocused || e.Source is DataGridCell or DataGridRow or DataGrid))
            {
                vm.OuvrirLigne(vm.Selection);
                e.Handled = true;
            }
            else if (e.Key == Key.Down && ChampRecherche.IsFocused)
            {
                // AvecResultats was checked above, so this expects Trouves to hold at least one
                // row.
                vm.Selection ??= vm.Trouves[0];
                TableauRecherche.Focus();
                e.Handled = true;
            }
        }

        /// <summary>Ouvre la ligne selectionnee lors d'un double-clic sur une ligne du tableau.</summary>
        private void OuvrirLigne(object sender, TappedEventArgs e)
        {
            // Only a double click inside a row opens it; one on a header or on empty space does
            // nothing.
            if (e.Source is Visual source && source.FindAncestorOfType<DataGridRow>() != null)
            {
                if (DataContext is RechercheViewModel vm && vm.Selection is LigneRecherche ligne)
                    vm.OuvrirLigne(ligne);
            }
        }

        /// <summary>
        /// Retient la largeur et l'ordre courants des colonnes du tableau, que l'on vienne de
        /// redimensionner une colonne (poignee de l'en-tete) ou de deplacer l'une d'elles a la souris.
        /// </summary>
        private void ColonneModifiee(object sender, object __) =>
            Services.PositionsFenetres.RetenirVue(this, "RechercheVue");
    }
