using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;

namespace BookDB.Desktop.Behaviors;

/// <summary>Tab and Shift+Tab move through the window's controls in their order on screen
/// (top to bottom, then left to right) rather than the order the layout code added them in.</summary>
public class LinearTabOrderBehavior : Behavior<Window>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject?.AddHandler(InputElement.KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    protected override void OnDetaching()
    {
        AssociatedObject?.RemoveHandler(InputElement.KeyDownEvent, OnKeyDown);
        base.OnDetaching();
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Tab || (e.KeyModifiers & ~KeyModifiers.Shift) != 0 || AssociatedObject is not { } window)
            return;
        var all = new List<InputElement>();
        Collect(window, all);
        // A control whose template holds a stop of its own (a spinner's text box) is reached through that stop.
        var stops = all.Where((c, i) => i + 1 == all.Count || !c.IsVisualAncestorOf(all[i + 1])).ToList();
        if (stops.Count == 0)
            return;
        var current = stops.FindIndex(s => s == e.Source || s.IsVisualAncestorOf(e.Source as Visual));
        var step = e.KeyModifiers == KeyModifiers.Shift ? -1 : 1;
        var next = current < 0 ? (step > 0 ? 0 : stops.Count - 1) : (current + step + stops.Count) % stops.Count;
        stops[next].Focus(NavigationMethod.Tab, e.KeyModifiers);
        e.Handled = true;
    }

    // Siblings in reading order: one wholly above the other comes first, side by side the left one.
    private static readonly Comparer<Visual> ReadingOrder = Comparer<Visual>.Create((a, b) =>
        a.Bounds.Bottom <= b.Bounds.Top ? -1 : b.Bounds.Bottom <= a.Bounds.Top ? 1 : a.Bounds.X.CompareTo(b.Bounds.X));

    /// <summary>Adds the visible, enabled tab stops, each container's in turn; of the tab headers only the selected one.</summary>
    private static void Collect(Visual visual, List<InputElement> stops)
    {
        if (!visual.IsVisible)
            return;
        if (visual is InputElement { Focusable: true, IsEffectivelyEnabled: true } c && KeyboardNavigation.GetIsTabStop(c)
            && c is not TabItem { IsSelected: false })
            stops.Add(c);
        foreach (var child in visual.GetVisualChildren().Order(ReadingOrder))
            Collect(child, stops);
    }
}
