using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>Hands the grid's selected rows to the book list, so its commands act on the selection.</summary>
public class DataGridSelectionBehavior : Behavior<DataGrid>
{
    protected override void OnAttached() => AssociatedObject!.SelectionChanged += OnSelectionChanged;

    protected override void OnDetaching() => AssociatedObject!.SelectionChanged -= OnSelectionChanged;

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (AssociatedObject!.DataContext is BookListViewModel vm)
            vm.SelectedRows = AssociatedObject.SelectedItems.OfType<BookRowViewModel>().ToList();
    }
}
