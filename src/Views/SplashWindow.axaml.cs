using Avalonia.Controls;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Views;

/// <summary>
/// Lightweight splash window displayed during application startup.
/// Shows startup messages and progress while services initialize.
/// </summary>
public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chaining to this() builds the XAML tree first; compiled bindings expect a SplashViewModel.
    /// </summary>
    public SplashWindow(SplashViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }
}
