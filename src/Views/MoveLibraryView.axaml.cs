/*
 * Avalonia user control that only loads its markup-defined layout when constructed.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class MoveLibraryView : UserControl
{
    public MoveLibraryView()
    {
        InitializeComponent();
    }
}
