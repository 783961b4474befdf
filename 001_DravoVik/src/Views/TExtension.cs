using System;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
using DravoVik.Services;

// {T …} sans préfixe se lit aussi dans l'espace de noms d'Avalonia.
[assembly: XmlnsDefinition("https://github.com/avaloniaui", "DravoVik.Views")]

namespace DravoVik.Views;

/// <summary>Un texte de l'application, par son nom : <c>{local:T Comptes_Titre}</c>. Lu une fois,
/// dans la langue de l'écran ; son nom s'il manque. Un changement de langue reconstruit les pages.</summary>
public sealed class TExtension(string cle) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        Langues.Texte(cle, Langues.Courante);
}
