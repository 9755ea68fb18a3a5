using Avalonia.Controls;

namespace BookDB.Desktop.Views;

/// <summary>The book editor; its DataContext is a BookEditViewModel.</summary>
public partial class BookEditWindow : Window
{
    public BookEditWindow()
    {
        InitializeComponent();
    }
}
