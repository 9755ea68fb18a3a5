using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>A header click sorts the whole library in the database (ascending, then descending) instead of the loaded rows.</summary>
public class DataGridSortBehavior : Behavior<DataGrid>
{
    protected override void OnAttached() => AssociatedObject!.Sorting += OnSorting;

    protected override void OnDetaching() => AssociatedObject!.Sorting -= OnSorting;

    private void OnSorting(object? sender, DataGridColumnEventArgs e)
    {
        e.Handled = true;
        if (AssociatedObject!.DataContext is BookListViewModel vm && e.Column.SortMemberPath is { } member)
            _ = vm.SortAsync(member, vm.SortMember == member && !vm.SortDescending);
    }
}
