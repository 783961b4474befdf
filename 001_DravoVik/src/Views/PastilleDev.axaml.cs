/*
 * Border control whose Texte styled property is mirrored into the Etiquette text block, once after
 * construction and again on each later change.
 */
using Avalonia;
using Avalonia.Controls;

namespace DravoVik.Views;

public partial class PastilleDev : Border
{
    public static readonly StyledProperty<string> TexteProperty =
        AvaloniaProperty.Register<PastilleDev, string>(nameof(Texte), defaultValue: T.Dev_Bandeau);

    public string Texte
    {
        get => GetValue(TexteProperty);
        set => SetValue(TexteProperty, value);
    }

    public PastilleDev()
    {
        InitializeComponent();
        // Shows the default before any value is set.
        Etiquette!.Text = Texte;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // The null check skips changes arriving before InitializeComponent creates Etiquette.
        if (e.Property == TexteProperty && Etiquette is not null)
            Etiquette.Text = Texte;
    }
}
