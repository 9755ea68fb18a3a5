using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>Puts sort-asc or sort-desc on the sorted column's header, whose styled template draws the arrow.</summary>
public class DataGridSortIndicatorBehavior : Behavior<DataGrid>
{
    private BookListViewModel? _vm;

    protected override void OnLoaded()
    {
        _vm = AssociatedObject!.DataContext as BookListViewModel;
        _vm?.PropertyChanged += OnChanged;
        Update();
    }

    protected override void OnUnloaded() => _vm?.PropertyChanged -= OnChanged;

    private void OnChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(BookListViewModel.SortDescending))
            Update();
    }

    private void Update()
    {
        foreach (var header in AssociatedObject!.GetVisualDescendants().OfType<DataGridColumnHeader>())
        {
            var sorted = _vm?.SortMember is { } m && DataGridColumn.GetColumnContainingElement(header)?.SortMemberPath == m;
            header.Classes.Set("sort-asc", sorted && !_vm!.SortDescending);
            header.Classes.Set("sort-desc", sorted && _vm!.SortDescending);
        }
    }
}
