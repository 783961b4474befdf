/*
 * Shows a confirmation sheet with a wrapping message above three buttons, each reporting a
 * different answer through Terminer: Ok gives true, Non gives false and Annuler gives null. Ok is
 * the default button, so Enter triggers it, and Annuler is the cancel button, so Escape triggers
 * it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Layout;
using Avalonia.Styling;
using DravoVik;

namespace DravoVik.Views
{
    public sealed class FeuilleConfirmation : FeuilleVue
    {
        public Button Ok { get; }
        public Button Annuler { get; }
        public Button Non { get; }

        public FeuilleConfirmation(string message, string bouton, string non)
        {
            // Button width is capped at 640 and button text wraps, so a long label grows taller
            // instead of pushing the sheet past its MaxWidth of 672.
            Styles.Add(new Style(x => x.OfType<Button>()) { Setters = { new Setter(MaxWidthProperty, 640.0) } });
            Styles.Add(new Style(x => x.OfType<Button>().Template().OfType<ContentPresenter>())
            {
                Setters = { new Setter(ContentPresenter.TextWrappingProperty, global::Avalonia.Media.TextWrapping.Wrap) }
            });
            MinWidth = 360;
            MaxWidth = 672;

            Ok = new Button { Content = bouton };
            Annuler = new Button { Content = T.Commun_Annuler };
            // The right margin of 24 sets Non apart from the Annuler and Ok pair.
            Non = new Button { Content = non, Margin = new Thickness(0, 0, 24, 0) };
            Ok.IsDefault = true;
            Annuler.IsCancel = true;

            Ok.Click += (_, _) => Terminer(true);
            Non.Click += (_, _) => Terminer(false);
            Annuler.Click += (_, _) => Terminer(null);

            // The buttons are right-aligned and move onto extra lines when the sheet is narrow,
            // with the order Non, Annuler, Ok.
            var boutons = new WrapPanel() { ItemSpacing = 8, LineSpacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            boutons.Children.Add(Non);
            boutons.Children.Add(Annuler);
            boutons.Children.Add(Ok);

            Content = new StackPanel
            {
                Spacing = 16,
                Children = { new TextBlock { Text = message, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap }, boutons }
            };
        }
    }
}
