using System;
using Avalonia;
using DravoVik.Services;

namespace DravoVik;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // La langue enregistrée s'applique avant toute fenêtre : les textes se lisent à leur
        // création, et un changement de langue n'est retenu que pour le démarrage suivant.
        Langues.Appliquer(PreferencesLangue.Lire());
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
