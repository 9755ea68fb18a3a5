/*
 * Avalonia window whose constructor only loads its controls from the paired AXAML markup.
 */
using Avalonia.Controls;
using BookDB.Desktop.Localization;

namespace BookDB.Desktop.Views;

public partial class HelpWindow : Window
{
    public HelpWindow()
    {
        InitializeComponent();
    }
}
