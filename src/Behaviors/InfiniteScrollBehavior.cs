using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;

namespace BookDB.Desktop.Behaviors;

public class InfiniteScrollBehavior : Behavior<DataGrid>
{
    public static readonly StyledProperty<int> NearBottomThresholdProperty =
        AvaloniaProperty.Register<InfiniteScrollBehavior, int>(nameof(NearBottomThreshold), 20);

    public int NearBottomThreshold
    {
        get => GetValue(NearBottomThresholdProperty);
        set => SetValue(NearBottomThresholdProperty, value);
    }
}
