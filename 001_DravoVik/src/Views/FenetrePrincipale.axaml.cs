/*
 * Main window that sets platform-specific keyboard shortcuts, shows its menu bar only on Windows
 * and follows its DataContext as a ConnexionViewModel. On each context change it unhooks the
 * previous view model before hooking the new one, so fiche open and close events drive Fenetres
 * and language changes rebuild the menus. Shortcuts run only while the view model reports
 * Connecte.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using DravoVik.Services;
using DravoVik.ViewModels;

namespace DravoVik.Views;

public partial class FenetrePrincipale : Window
{
    /// <summary>
    /// View model whose events are subscribed; null when the DataContext is not a
    /// ConnexionViewModel.
    /// </summary>
    private ConnexionViewModel? branche;
    public FenetrePrincipale()
    {
        InitializeComponent();
        Fenetres.AttacherMenus(this);
        # pragma warning disable CA1416 // platform OS détectée à l'exécution
        var menu = OperatingSystem.IsMacOS() ? "Meta+Alt+S" : "Ctrl+Shift+S";
        var recherche = OperatingSystem.IsMacOS() ? "Meta+K" : "Ctrl+K";
        # pragma warning restore CA1416
        // The null-forgiving operator relies on Raccourci checking branche before it calls the
        // action.
        Raccourci(menu, () => branche!.BasculerMenuCommand.Execute(null));
        Raccourci(recherche, () => branche!.AllerRechercheCommand.Execute(null));
        BarreMenus.IsVisible = OperatingSystem.IsWindows();
        DataContextChanged += (_, _) =>
        {
            // Detach from the old view model first, or its events would still reach this window
            // and fire twice.
            if (branche is not null)
            {
                branche.FicheOuverte -= Ouvrir;
                branche.FicheFermee -= Fenetres.Fermer;
                branche.PropertyChanged -= Langue;
            }
            branche = DataContext as ConnexionViewModel;
            if (branche is null)
            {
                return;
            }
            branche.FicheOuverte += Ouvrir;
            branche.FicheFermee += Fenetres.Fermer;
            branche.PropertyChanged += Langue;
        };
    }

    private void Langue(object? sender, PropertyChangedEventArgs e)
    {
        // An empty or null name means every property changed, so the menus are rebuilt in that
        // case too.
        if (e.PropertyName is "LangueIndex" or "" or null)
        {
            Fenetres.AttacherMenus(this);
        }
    }

    private void Ouvrir(DocumentFicheViewModel f)
    {
        var fenetre = Fenetres.Ouvrir(f, this);
        if (branche?.EnDemo == true)
        {
            // In demo mode the child window's title follows Titre with the demo suffix appended.
            fenetre.Bind(Window.TitleProperty,
                new Avalonia.Data.Binding("Titre") { StringFormat = "{0}" + T.Demo_SuffixeTitre });
        }
    }

    private void Raccourci(string geste, System.Action action) =>
        KeyBindings.Add(new KeyBinding
        {
            Gesture = KeyGesture.Parse(geste),
            Command = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
            {
                if (branche?.Connecte == true)
                {
                    action();
                }
            })
        });
}
