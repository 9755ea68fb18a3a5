/*
 * Code-behind for the main window; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
