using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BookDB.Desktop.Services;

/// <summary>A view model shown in a window of its own; it asks for the window to close through <see cref="CloseRequested"/>.</summary>
public abstract class DialogViewModel : ObservableObject
{
    public event Action? CloseRequested;

    protected void RequestClose() => CloseRequested?.Invoke();
}

/// <summary>Opens windows for view models; the one place that knows about owners and close requests.</summary>
public static class Dialogs
{
    /// <summary>Raised for every window opened here, after its DataContext is set.</summary>
    public static event Action<Window>? Opened;

    private static Window? Owner => Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
        ? desktop.Windows.LastOrDefault(w => w.IsActive) ?? desktop.Windows.LastOrDefault(w => w.IsVisible)
        : null;

    /// <summary>Shows the window modal over the active window (or on its own when there is none) and completes when it closes.</summary>
    public static Task ShowDialog(Window window, object viewModel)
    {
        var owner = Owner;
        Wire(window, viewModel);
        if (owner is { IsVisible: true } && owner != window)
            return window.ShowDialog(owner);
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        return closed.Task;
    }

    /// <summary>Shows the window without blocking any other.</summary>
    public static Window Show(Window window, object viewModel)
    {
        Wire(window, viewModel);
        window.Show();
        return window;
    }

    /// <summary>The system folder picker over the last window that shows the view model: the chosen local path, or null.</summary>
    public static async Task<string?> PickFolderAsync(object viewModel, string title)
    {
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows
            .LastOrDefault(w => w.DataContext == viewModel);
        if (window == null)
            return null;
        var picked = await window.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
        return picked.FirstOrDefault()?.TryGetLocalPath();
    }

    /// <summary>A plain window around a view that has no window of its own.</summary>
    public static Window Host(string title, Control view, double width, double height) => new()
    {
        Title = title, Width = width, Height = height, Content = view,
        WindowStartupLocation = WindowStartupLocation.CenterOwner
    };

    private static void Wire(Window window, object viewModel)
    {
        window.DataContext = viewModel;
        if (viewModel is DialogViewModel dialog)
        {
            dialog.CloseRequested += window.Close;
            window.Closed += (_, _) => dialog.CloseRequested -= window.Close;
        }
        Opened?.Invoke(window);
    }
}
