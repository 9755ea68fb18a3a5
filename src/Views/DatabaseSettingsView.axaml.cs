using Avalonia.Controls;

namespace BookDB.Desktop.Views;

/// <summary>
/// Code-behind for the Database settings panel. The panel has no interactive
/// logic of its own, so this is a standard <c>InitializeComponent</c> view.
/// </summary>
public partial class DatabaseSettingsView : UserControl
{
    /// <summary>
    /// DataContext must be a SettingsViewModel, since the compiled bindings assume that type.
    /// </summary>
    public DatabaseSettingsView()
    {
        InitializeComponent();
    }
}
