using Avalonia.Controls;

namespace BookDB.Desktop.Views;

/// <summary>The advanced search dialog; the caller sets an AdvancedSearchViewModel as DataContext.</summary>
public partial class AdvancedSearchDialog : Window
{
    public AdvancedSearchDialog() => InitializeComponent();
}
