/*
 * Code-behind for a dialog window whose controls are declared in markup.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class BackupFormatDialog : Window
{
    public BackupFormatDialog ()
    {
        // Builds the controls declared in the paired markup, so call it first.
        InitializeComponent ();
    }
}
