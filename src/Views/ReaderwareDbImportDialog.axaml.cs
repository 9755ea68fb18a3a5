/*
 * Avalonia dialog window whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class ReaderwareDbImportDialog : Window
{
    public ReaderwareDbImportDialog()
    {
        // Builds the controls declared in the paired AXAML file.
        InitializeComponent();
    }
}
