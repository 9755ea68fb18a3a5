using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.Behaviors;

/// <summary>Keeps the named columns' order and widths in the Browse settings: restored when the grid opens,
/// saved when a header is let go (after a reorder or resize drag).</summary>
public class DataGridColumnStateBehavior : Behavior<DataGrid>
{
    private static Dictionary<string, ColumnState> Saved => AppServices.Settings.Browse.Columns;

    // The columns' order and widths when the pointer went down: a release that leaves them so was a click (a sort).
    private string _pressedLayout = "";

    protected override void OnAttached()
    {
        AssociatedObject!.AddHandler(InputElement.PointerPressedEvent, OnPressed, RoutingStrategies.Bubble, true);
        AssociatedObject!.AddHandler(InputElement.PointerReleasedEvent, OnReleased, RoutingStrategies.Bubble, true);
    }

    protected override void OnDetaching()
    {
        AssociatedObject!.RemoveHandler(InputElement.PointerPressedEvent, OnPressed);
        AssociatedObject!.RemoveHandler(InputElement.PointerReleasedEvent, OnReleased);
    }

    protected override void OnLoaded()
    {
        foreach (var (column, name) in Named().Where(n => Saved.ContainsKey(n.Name)).OrderBy(n => Saved[n.Name].Index))
        {
            column.DisplayIndex = Math.Min(Saved[name].Index, AssociatedObject!.Columns.Count - 1);
            if (Saved[name].Width > 0)
                column.Width = new DataGridLength(Saved[name].Width);
        }
    }

    private void OnReleased(object? sender, PointerReleasedEventArgs e)
    {
        if ((e.Source as Control)?.FindAncestorOfType<DataGridColumnHeader>(true) == null || Layout() == _pressedLayout)
            return;
        // A hidden column keeps the width it last showed with.
        foreach (var (column, name) in Named())
            Saved[name] = new() { Index = column.DisplayIndex, Width = column.IsVisible ? column.ActualWidth : Saved.GetValueOrDefault(name)?.Width ?? 0 };
        AppServices.Settings.Save();
    }

    private void OnPressed(object? sender, PointerPressedEventArgs e) => _pressedLayout = Layout();

    private string Layout() => string.Join(" ", Named().Select(n => $"{n.Column.DisplayIndex}:{n.Column.ActualWidth}"));

    private IEnumerable<(DataGridColumn Column, string Name)> Named() =>
        AssociatedObject!.Columns.Select(c => (c, DataGridColumnEx.GetName(c)!)).Where(n => n.Item2 != null);
}
