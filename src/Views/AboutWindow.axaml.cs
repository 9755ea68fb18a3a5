/*
 * Avalonia window code-behind; its constructor only loads the XAML-defined layout via
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace BookDB.Desktop.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
