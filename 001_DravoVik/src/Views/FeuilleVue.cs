/*
 * Defines the base for dialog content and the window that hosts it. A sheet reports its answer
 * through Terminee, and FenetreDialogue subscribes to that event in its constructor so that the
 * answer closes the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;

namespace DravoVik.Views
{
    // Une "feuille" est la partie propre d'une boîte de dialogue, sans sa fenêtre.
    public class FeuilleVue : UserControl
    {
        /// <summary>
        /// Subclasses are styled with the UserControl theme rather than looking for a style of
        /// their own.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(UserControl);

        protected FeuilleVue()
        {
            Focusable = true;
        }

        // null signifie que l'utilisateur a annulé.
        public event Action<bool?>? Terminee;

        protected void Terminer(bool? reponse) => Terminee?.Invoke(reponse);

        protected void Accepter(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Terminer(true);
        /// <summary>
        /// Refuser reports null, which means cancel, not false.
        /// </summary>
        protected void Refuser(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Terminer(null);
    }

    public sealed class FenetreDialogue : Window
    {
        public FenetreDialogue(FeuilleVue vue, string titre)
        {
            Title = titre;
            Content = new global::Avalonia.Controls.Border { Padding = new Thickness(24), Child = vue };
            // The window takes the sheet's size plus 24 of padding on each side.
            SizeToContent = SizeToContent.WidthAndHeight;
            CanResize = false;
            WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner;
            // Close passes the bool? answer on as the dialog result.
            vue.Terminee += reponse => Close(reponse);
        }
    }
}
