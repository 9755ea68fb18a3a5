/*
 * Start-up failure dialog. The user can retry the start delegate up to MaxRetries times, or edit
 * the settings on the Database tab and then try once more. Each failure's message replaces the one
 * shown. A successful start stores the main window's view model in Result and closes the dialog.
 */
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>Shown when the library cannot be opened at start: retry, fix the settings, or quit.</summary>
public partial class StartupFailureViewModel(string message, Func<Task<MainWindowViewModel>> start) : DialogViewModel
{
    public const int MaxRetries = 3;

    private int _retries;

    [ObservableProperty] private string _message = message;
    [ObservableProperty] private bool _retriesExhausted;

    /// <summary>The started main window's view model; null when the user quit.</summary>
    public MainWindowViewModel? Result { get; private set; }

    [RelayCommand]
    private async Task Retry()
    {
        if (RetriesExhausted)
            return;
        _retries++;
        await TryStartAsync();
        // Exhausted only after a failed third retry: with _retries at 3 and Result still null,
        // this becomes true. Attempts made through OpenSettings neither count toward nor check the
        // limit.
        RetriesExhausted = Result == null && _retries >= MaxRetries;
    }

    [RelayCommand]
    private async Task OpenSettings()
    {
        var settings = new SettingsViewModel { SelectedTabIndex = SettingsViewModel.DatabaseTabIndex };
        await Dialogs.ShowDialog(new SettingsWindow(), settings);
        // The settings dialog is awaited first, so the start uses whatever the user saved there.
        await TryStartAsync();
    }

    [RelayCommand]
    private void Quit() => RequestClose();

    private async Task TryStartAsync()
    {
        try
        {
            Result = await start();
            RequestClose();
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
    }
}
