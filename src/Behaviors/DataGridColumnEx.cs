using Avalonia;
using Avalonia.Controls;

namespace BookDB.Desktop.Behaviors;

/// <summary>The attached name that identifies a grid column, for saving its order and width.</summary>
public sealed class DataGridColumnEx
{
    public static readonly AttachedProperty<string?> NameProperty =
        AvaloniaProperty.RegisterAttached<DataGridColumnEx, DataGridColumn, string?>("Name");

    public static string? GetName(DataGridColumn column) => column.GetValue(NameProperty);

    public static void SetName(DataGridColumn column, string? value) => column.SetValue(NameProperty, value);
}
