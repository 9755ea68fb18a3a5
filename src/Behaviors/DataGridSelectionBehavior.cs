using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;

namespace BookDB.Desktop.Behaviors;

public class DataGridSelectionBehavior : Behavior<DataGrid>
{
}
