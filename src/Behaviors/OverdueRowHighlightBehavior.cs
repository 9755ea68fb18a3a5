using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>Gives an overdue book's row the overdue class; rows are recycled, so every loaded row sets or clears it.</summary>
public class OverdueRowHighlightBehavior : Behavior<DataGrid>
{
    protected override void OnAttached() => AssociatedObject!.LoadingRow += OnLoadingRow;

    protected override void OnDetaching() => AssociatedObject!.LoadingRow -= OnLoadingRow;

    private static void OnLoadingRow(object? sender, DataGridRowEventArgs e) =>
        e.Row.Classes.Set("overdue", e.Row.DataContext is BookRowViewModel { IsOverdue: true });
}
