using Avalonia.Controls;
using BookDB.Desktop.Localization;

namespace BookDB.Desktop.Views;

/// <summary>
/// Compact dialog for bulk-editing one field across a set of books:
/// the user picks the field, picks a value for it, reviews a summary
/// of the change and applies or cancels it.
/// </summary>
public partial class BulkEditDialog : Window
{
    /// <summary>
    /// Sets no DataContext; the caller must supply a MainWindowViewModel, which the compiled
    /// bindings expect.
    /// </summary>
    public BulkEditDialog()
    {
        InitializeComponent();
    }
}
