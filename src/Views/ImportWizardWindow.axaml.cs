using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using BookDB.Desktop.Localization;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Views;

/// <summary>Import wizard — hosts the current step view with cancel, back, next, import and close navigation.</summary>
public partial class ImportWizardWindow : Window
{
    /// <summary>
    /// Compiled bindings expect an ImportWizardViewModel DataContext, which this constructor does
    /// not set.
    /// </summary>
    public ImportWizardWindow()
    {
        InitializeComponent();
    }
}
