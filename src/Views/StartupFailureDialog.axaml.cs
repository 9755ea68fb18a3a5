using Avalonia.Controls;

namespace BookDB.Desktop.Views;

/// <summary>
/// Fenêtre affichée en cas d'échec au démarrage.
/// Code-behind volontairement minimal : tout le travail est côté ViewModel.
/// </summary>
public partial class StartupFailureDialog : Window
{
    /// <summary>
    /// Caller must set DataContext to a StartupFailureViewModel.
    /// </summary>
    public StartupFailureDialog()
    {
        // Loads the AXAML; without it the window stays empty.
        InitializeComponent();
    }
}
