using Avalonia.Controls;

namespace BookDB.Desktop.Views;

/// <summary>Asks for the borrower and due date of a check-out; its DataContext is a CheckOutViewModel.</summary>
public partial class CheckOutDialog : Window
{
    public CheckOutDialog() => InitializeComponent();
}
