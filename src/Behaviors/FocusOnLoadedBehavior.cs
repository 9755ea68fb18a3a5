using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;

namespace BookDB.Desktop.Behaviors;

public class FocusOnLoadedBehavior : Behavior<Control>
{
    protected override void OnLoaded() => AssociatedObject?.Focus();
}
