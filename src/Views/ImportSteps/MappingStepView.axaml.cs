/*
 * Code-behind for an import step view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views.ImportSteps;

public partial class MappingStepView : UserControl
{
    public MappingStepView() => InitializeComponent();
}
