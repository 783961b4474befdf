/*
 * Starts the desktop app by building the HTTP API client and the connection view model and showing
 * the main window bound to them. The shared view model receives API errors from the UI-thread
 * handler, protocol activations and command-line links. Closing the window closes the view model,
 * then shuts the app down. When api.Reprendre() returns true, an accounts call runs in the
 * background to mark the view model connected.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using DravoVik.Services;
using DravoVik.ViewModels;
using DravoVik.Views;
using System;
using System.Threading.Tasks;

namespace DravoVik;

public class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Nullable because the error handler is registered before it is assigned, and it stays null
    /// when the lifetime is not classic desktop.
    /// </summary>
    private ConnexionViewModel? vm;

    public override void OnFrameworkInitializationCompleted()
    {
        // Only ApiException is marked handled here; any other exception stays unhandled and still
        // reaches the default crash path. A lost session sends the view model back to the form;
        // any other API error is announced.
        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            if (e.Exception is not ApiException) return;
            e.Handled = true;
            if (e.Exception is ApiSessionException) vm?.SessionPerdue(e.Exception.Message);
            else if (vm is not null) (vm.Annonce, vm.AnnonceErreur) = (e.Exception.Message, true);
        };
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Exit happens only through the Shutdown call in the Closed handler below, after
            // vm.Fermer() has run.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var api = new ApiHttp();
            vm = new ConnexionViewModel(api);
            var fenetre = new FenetrePrincipale { DataContext = vm };
            PositionsFenetres.Suivre(fenetre, "Principale", retenirEtat: false);
            fenetre.Closed += (_, _) =>
            {
                vm.Fermer();
                desktop.Shutdown();
            };
            fenetre.Show();
            if (NativeMenu.GetMenu(this) is { } menu)
            {
                var majItem = new NativeMenuItem(T.Menu_MiseAJour);
                majItem.Click += (_, _) => _ = MiseAJour.Verifier();
                menu.Items.Add(majItem);
            }
            // Update tasks are discarded so startup does not wait on them.
            _ = MiseAJour.AuLancement();
            MiseAJour.Surveiller();
            if (TryGetFeature(typeof(IActivatableLifetime)) is IActivatableLifetime activable)
                activable.Activated += (_, e) =>
                {
                    if (e is ProtocolActivatedEventArgs lien)
                        _ = vm.OuvrirLien(lien.Uri.ToString());
                };
            // A null Args is treated as empty, and matching is case-insensitive.
            foreach (var arg in desktop.Args ?? [])
                if (arg.StartsWith("caselia:", StringComparison.OrdinalIgnoreCase))
                    _ = vm.OuvrirLien(arg);
            if (api.Reprendre()) _ = Reprendre(api);
        }
        base.OnFrameworkInitializationCompleted();
    }

    private async Task Reprendre(ApiHttp api)
    {
        // vm is always assigned here, since Reprendre is only started inside the desktop branch;
        // on ApiException, Connecte is left unchanged.
        try { await api.Comptes(); vm!.Connecte = true; }
        catch (ApiException) { }
    }
}
