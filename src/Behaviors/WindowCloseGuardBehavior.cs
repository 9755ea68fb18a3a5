using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace BookDB.Desktop.Behaviors;

/// <summary>Sends a close by the title bar through the DataContext's CancelCommand, so the view model can stop its work first.</summary>
public class WindowCloseGuardBehavior : Behavior<Window>
{
    protected override void OnAttached() => AssociatedObject!.Closing += OnClosing;

    protected override void OnDetaching() => AssociatedObject!.Closing -= OnClosing;

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // The command's own close (RequestClose -> Window.Close) is programmatic and passes; so do shutdowns.
        if (e.IsProgrammatic || e.CloseReason != WindowCloseReason.WindowClosing ||
            AssociatedObject?.DataContext?.GetType().GetProperty("CancelCommand")?.GetValue(AssociatedObject.DataContext) is not ICommand cancel)
            return;
        e.Cancel = true;
        Dispatcher.UIThread.Post(() => cancel.Execute(null));
    }
}
