using Avalonia.Controls;

namespace BookDB.Desktop.Views;

public partial class BookListView : UserControl
{
    public BookListView() => InitializeComponent();
}
