/*
 * Avalonia window whose constructor loads its controls from the paired markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BookDB.Desktop.Views;

public partial class AddBookIdentifyDialog : Window
{
    public AddBookIdentifyDialog()
    {
        InitializeComponent();
    }
}
