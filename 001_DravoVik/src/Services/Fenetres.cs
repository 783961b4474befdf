using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using DravoVik.Views;
using DravoVik.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.Services;

/// <summary>Les écrans flottants : un document ouvert, les dialogues, et la progression d'une longue opération.</summary>
public static class Fenetres
{
    /// <summary>Les documents déjà ouverts : le même document s'y remontre au lieu de doubler.</summary>
    static readonly Dictionary<ViewModelBase, Window> ouvertes = [];

    /// <summary>La fenêtre ouverte d'un document donné, s'il en est une.</summary>
    public static Window? De(ViewModelBase vm) => ouvertes.GetValueOrDefault(vm);

    /// <summary>
    /// Keyed weakly by window, so a closed window's list of shortcut bindings is not kept alive; it
    /// remembers which bindings came from the menu so they can be removed before a menu is bound
    /// again.
    /// </summary>
    static readonly ConditionalWeakTable<Window, List<KeyBinding>> liensMenus = [];

    /// <summary>La réponse d'un test à <see cref="Demander"/>, sans afficher de dialogue.</summary>
    internal static Func<bool?>? ReponseDemander { get; set; }

    /// <summary>La question affichée, pour qu'un test puisse y répondre : le dialogue, et sa feuille.</summary>
    internal static FenetreDialogue? Question { get; private set; }

    /// <summary>
    /// Set only while a question from Demander is on screen, and cleared in its finally block even
    /// if the dialog throws.
    /// </summary>
    internal static FeuilleConfirmation? FeuilleQuestion { get; private set; }

    /// <summary>Pose une question, Oui ou Non ; <c>null</c> si le dialogue est fermé sans réponse.</summary>
    public static async Task<bool?> Demander(string message, string oui, string non, Window parent)
    {
        // A test answer short-circuits the dialog entirely, so Question and FeuilleQuestion stay
        // null on that path.
        if (ReponseDemander is { } reponse) return reponse();
        var vue = new FeuilleConfirmation(message, oui, non);
        var dialogue = new FenetreDialogue(vue, T.Commun_NomApp);
        (Question, FeuilleQuestion) = (dialogue, vue);
        try { return await dialogue.ShowDialog<bool?>(parent); }
        finally { Question = null; FeuilleQuestion = null; }
    }

    /// <summary>Le document dans sa propre fenêtre, ou ramène une déjà ouverte ; rattachée au menu s'il y en a un.</summary>
    public static Window Ouvrir(DocumentFicheViewModel vm, Window? porte)
    {
        // The same view model object gives back the same window, so a document is never shown
        // twice.
        if (ouvertes.TryGetValue(vm, out var déjà))
        {
            déjà.Activate();
            return déjà;
        }
        var w = new FenetreEcran(new DocumentFiche()) { DataContext = vm };
        // Placement tracking is attached before Show, so the window opens at the stored size and
        // position.
        PositionsFenetres.Suivre(w, w.Cle); // dimensionnée et placée comme les autres
        w.PeutFermer = () => vm.PeutFermer(w); // la fenêtre demande au document si elle peut se fermer
        ouvertes[vm] = w;
        if (porte is not null && NativeMenu.GetMenu(porte) is { } menu) LierRaccourcis(w, menu);
        // Closing by any route drops the entry and closes the document without asking again;
        // Fermer has already removed it, so this second removal does nothing.
        w.Closed += (_, _) => { ouvertes.Remove(vm); vm.FermerSansQuestion(); };
        // With an owner window the document stays above it; without one it opens as a
        // free-standing window.
        if (porte is not null) w.Show(porte); else w.Show();
        return w;
    }

    /// <summary>Ferme la fenêtre d'un document ouvert ; sans effet s'il n'en a pas.</summary>
    public static void Fermer(ViewModelBase vm)
    {
        if (!ouvertes.Remove(vm, out var w)) return;
        // Other window types have no such flag and close directly.
        if (w is FenetreEcran l) l.FermetureAcceptee = true; // la fermeture est déjà décidée : la fenêtre ne redemande pas
        w.Close();
    }

    /// <summary>Une entrée du menu de la barre, dont l'action est aussi liée au raccourci de la fenêtre.</summary>
    public sealed class EntreeMenu(string titre, Action action) : NativeMenuItem(titre)
    {
        /// <summary>L'action déclenchée au clic sur l'entrée du menu ou par son raccourci.</summary>
        public Action Action { get; } = action;
    }

    static EntreeMenu Item(string titre, string? raccourci, Action action)
    {
        var entrée = new EntreeMenu(titre, action);
        // A shortcut the platform maps to nothing leaves the entry without a gesture, so it works
        // by click only.
        var geste = raccourci is null ? null : Plateforme.Geste(raccourci);
        if (geste is not null) entrée.Gesture = KeyGesture.Parse(geste);
        entrée.Click += (_, _) => action();
        return entrée;
    }

    static NativeMenu Sous(params NativeMenuItemBase[] items)
    {
        var menu = new NativeMenu();
        foreach (var item in items) menu.Items.Add(item);
        return menu;
    }

    // Les menus de l'application sous Windows : Fichier et Aide.
    internal static NativeMenuItemBase[] MenusWindows(Window principale) =>
    [
        new NativeMenuItem(T.Menu_Fichier) { Menu = Sous(Item(T.Menu_Quitter, "Meta+Q", principale.Close)) },
        new NativeMenuItem(T.Menu_Aide) { Menu = Sous(
            Item(T.Menu_APropos, null, () => Informer(Langues.F(T.APropos_Texte, MiseAJour.Actuelle))),
            Item(T.Menu_MiseAJour, null, () => MiseAJour.Verifier()),
            Item(T.Menu_SiteApp, null, () => Plateforme.OuvrirUrl(Plateforme.SiteApp))) },
    ];

    /// <summary>
    /// Puts the Windows menu bar on the main window and binds its shortcuts to that window.
    /// </summary>
    public static void AttacherMenus(Window principale)
    {
        // Les menus ne se posent que sur Windows.
        if (!OperatingSystem.IsWindows()) return;
        NativeMenu.SetMenu(principale, Sous(MenusWindows(principale)));
        LierRaccourcis(principale, NativeMenu.GetMenu(principale)!);
    }

    internal static void LierRaccourcis(Window w, NativeMenu menu)
    {
        // Menu bindings from an earlier call are removed first, so binding the same window twice
        // does not stack duplicate shortcuts.
        var liens = liensMenus.GetOrCreateValue(w);
        foreach (var lien in liens) w.KeyBindings.Remove(lien);
        liens.Clear();
        // Gestures already bound on the window that did not come from a menu count as taken, so a
        // menu entry cannot override them.
        var pris = new HashSet<(Key, KeyModifiers)>(w.KeyBindings.Select(k => k.Gesture).OfType<KeyGesture>().Select(g => (g.Key, g.KeyModifiers)));
        Parcourir(menu);

        // lie à la fenêtre le raccourci de chaque entrée du menu, sous-menus compris ; un geste déjà pris est retiré de l'entrée
        void Parcourir(NativeMenu? m)
        {
            foreach (var item in m?.Items.OfType<NativeMenuItem>() ?? [])
            {
                if (item is EntreeMenu entrée && item.Gesture is { } geste)
                {
                    // The first entry met with a given gesture, in menu order and depth first,
                    // keeps it; a later duplicate loses its gesture so the menu does not show a
                    // shortcut that would fire another action.
                    if (!pris.Add((geste.Key, geste.KeyModifiers))) item.Gesture = null; // déjà lié sur cette fenêtre
                    else
                    {
                        var lien = new KeyBinding { Gesture = geste, Command = new RelayCommand(entrée.Action) };
                        liens.Add(lien);
                        w.KeyBindings.Add(lien);
                    }
                }
                // Goes into every submenu; a plain entry with no submenu gives null, which
                // Parcourir treats as empty.
                Parcourir(item.Menu);
            }
        }
    }

    /// <summary>La réponse d'un test à <see cref="Confirmer"/> et <see cref="MontrerNouveautes"/>, sans afficher de dialogue.</summary>
    internal static bool? ReponseConfirmer { get; set; }

    /// <summary>Pendant un test, les messages affichés par <see cref="Informer"/>.</summary>
    internal static List<string>? MessagesInformes { get; set; }

    static Window? Active()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime bureau) return null;
        // Falls back to the first open window when none is active, for example while the app is in
        // the background.
        return bureau.Windows.FirstOrDefault(w => w.IsActive) ?? bureau.Windows.FirstOrDefault();
    }

    /// <summary>Affiche une feuille de dialogue sur la fenêtre active (modale) ; <c>null</c> sans fenêtre.</summary>
    static async Task<bool?> Dialoguer(FeuilleVue vue, string titre)
    {
        // With no desktop lifetime or no window open, nothing is shown and the answer is null.
        return Active() is { } fenetre
            ? await new FenetreDialogue(vue, titre).ShowDialog<bool?>(fenetre)
            : null;
    }

    /// <summary>Un message avec un bouton OK ; un test de bout en bout le lit (<see cref="MessagesInformes"/>).</summary>
    public static Task Informer(string message)
    {
        // The empty No label is harmless because the No and Cancel buttons are hidden below.
        if (MessagesInformes is { } notes) { notes.Add(message); return Task.CompletedTask; }
        var vue = new FeuilleConfirmation(message, T.Commun_OK, "");
        vue.Non.IsVisible = vue.Annuler.IsVisible = false;
        return Dialoguer(vue, T.Commun_NomApp);
    }

    /// <summary>Une confirmation : un bouton d'action et Annuler ; vrai sur l'action.</summary>
    public static async Task<bool> Confirmer(string message, string bouton, string? annuler = null)
    {
        // Un test de bout en bout décide sans afficher de dialogue.
        if (ReponseConfirmer is { } réponse) return réponse;
        var vue = new FeuilleConfirmation(message, bouton, "");
        vue.Non.IsVisible = false;
        if (annuler is not null) vue.Annuler.Content = annuler;
        // A closed dialog with no answer (null), or having no window at all, counts as not
        // confirmed.
        return await Dialoguer(vue, T.Commun_NomApp) == true;
    }

    /// <summary>Présente les nouveautés ; vrai si le dialogue a été validé.</summary>
    public static async Task<bool> MontrerNouveautes(NouveautesViewModel vm)
    {
        if (ReponseConfirmer is { } réponse) return réponse; // un test de bout en bout
        return await Dialoguer(new NouveautesVue { DataContext = vm }, T.Commun_NomApp) == true;
    }

    /// <summary>Une feuille de progression dans sa propre fenêtre ; à fermer avec <see cref="EcranProgression.Terminer"/>.</summary>
    public sealed class EcranProgression(Action fin)
    {
        /// <summary>Referme la fenêtre de progression une fois l'opération terminée.</summary>
        public void Terminer() => fin();
    }

    /// <summary>
    /// Shows a non-modal progress window over the active window.
    /// </summary>
    public static EcranProgression Progresser(ProgressionViewModel avancement)
    {
        // With no window to attach to, Terminer does nothing, so callers can call it without
        // checking.
        if (Active() is not { } fenetre) return new EcranProgression(() => { });
        var vue = new ProgressionVue { DataContext = avancement };
        // non modale : `Show` rend la main tout de suite, Terminer referme la fenêtre.
        var dialogue = new FenetreDialogue(vue, T.Commun_NomApp);
        dialogue.Show(fenetre);
        return new EcranProgression(dialogue.Close);
    }
}
