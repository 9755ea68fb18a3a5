using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>A double-tap on a row (not on a header) edits the selected book.</summary>
public class DataGridDoubleTapBehavior : Behavior<DataGrid>
{
    protected override void OnAttached() => AssociatedObject!.DoubleTapped += OnDoubleTapped;

    protected override void OnDetaching() => AssociatedObject!.DoubleTapped -= OnDoubleTapped;

    private void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (e.Source is Control c && DataGridRow.GetRowContainingElement(c) != null && AssociatedObject!.DataContext is BookListViewModel vm)
            vm.EditSelectedCommand.Execute(null);
    }
}
