/*
 * A user control whose visual layout is defined in its paired markup file.
 */
using Avalonia.Controls;

namespace DravoVik.Views;

public partial class DocumentFiche : UserControl
{
    public DocumentFiche()
    {
        // Builds the control's elements from that markup when it is constructed.
        InitializeComponent(true);
    }
}
