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
        // création ; un changement de langue s'applique aussitôt (les pages sont reconstruites).
        Langues.Appliquer(PreferencesLangue.Lire());
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
