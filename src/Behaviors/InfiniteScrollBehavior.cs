using Avalonia;
using Avalonia.Controls;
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
        if (AssociatedObject!.DataContext is BookListViewModel vm && e.Row.Index >= vm.BookRows.Count - NearBottomThreshold)
            _ = vm.LoadMoreAsync();
    }
}
