using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Behaviors;

/// <summary>Loads the next page when a row within NearBottomThreshold of the end scrolls in (by wheel, keys or scroll bar).</summary>
public class InfiniteScrollBehavior : Behavior<DataGrid>
{
    public static readonly StyledProperty<int> NearBottomThresholdProperty =
        AvaloniaProperty.Register<InfiniteScrollBehavior, int>(nameof(NearBottomThreshold), 20);

    public int NearBottomThreshold
    {
        get => GetValue(NearBottomThresholdProperty);
        set => SetValue(NearBottomThresholdProperty, value);
    }

    protected override void OnAttached() => AssociatedObject!.LoadingRow += OnLoadingRow;

    protected override void OnDetaching() => AssociatedObject!.LoadingRow -= OnLoadingRow;

    private void OnLoadingRow(object? sender, DataGridRowEventArgs e)
    {
        // Checked and loaded after the event: rows added while the grid loads rows make it throw, and a first page
        // still being added is not the end of the list.
        var index = e.Row.Index;
        if (AssociatedObject!.DataContext is BookListViewModel vm)
            Dispatcher.UIThread.Post(() => { if (index >= vm.BookRows.Count - NearBottomThreshold) _ = vm.LoadMoreAsync(); });
    }
}
