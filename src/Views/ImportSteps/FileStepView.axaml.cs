/*
 * Code-behind for an import step view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views.ImportSteps;

public partial class FileStepView : UserControl
{
    public FileStepView() => InitializeComponent();
}
