using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;

namespace DravoVik.Views;

/// <summary>Fenêtre détachable : héberge un UserControl et affiche son <c>Titre</c> dans la barre de la fenêtre.</summary>
public sealed class FenetreEcran : Window
{
    /// <summary>
    /// Reuses the Window style key so this subclass gets the default Window theme.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Window);

    /// <summary>Clé (stable entre sessions) de la fenêtre et de sa position.</summary>
    public string Cle { get; }

    public FenetreEcran(UserControl vue)
    {
        Cle = vue.GetType().Name + "Window";
        vue.ClearValue(StyledElement.DataContextProperty);
        Content = vue;
        // "Titre" resolves against the window's DataContext.
        Bind(TitleProperty, new Avalonia.Data.Binding("Titre"));
        Width = 860;
        Height = 620;
        // Raccourci universel : ⌘W sous macOS, Ctrl+W ailleurs.
        KeyBindings.Add(new KeyBinding
        {
            Gesture = new KeyGesture(Key.W, OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control),
            Command = new RelayCommand(Close)
        });
    }

    /// <summary>
    /// Demande de fermeture « protégée » : retourne vrai pour autoriser la fermeture
    /// (la confirmation éventuelle a déjà eu lieu dans la vue).
    /// </summary>
    public Func<Task<bool>>? PeutFermer { get; set; }

    public bool FermetureAcceptee { get; set; }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        // FermetureAcceptee lets the second Close() skip the check, so an answer that has already
        // been given does not ask again or loop.
        if (FermetureAcceptee || PeutFermer == null) return;
        var reponse = PeutFermer();
        // Only an answer that is already finished and true lets the window close right away. A
        // pending or false answer cancels this close.
        if (reponse.IsCompletedSuccessfully && reponse.Result) return;
        e.Cancel = true;
        _ = FermerApres(reponse);
    }

    private async Task FermerApres(Task<bool> reponse)
    {
        // When the deferred answer is false, the window stays open.
        if (!await reponse) return;
        FermetureAcceptee = true;
        Close();
    }
}
