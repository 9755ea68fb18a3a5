/*
 * Runs the main menu's commands, each opening a modal window with a fresh view model through
 * Dialogs.ShowDialog and awaiting it. The imports and person management reload the shared book
 * list once their window closes, since they can change books or their authors.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>The main window: its book list and the menu's jobs that have no other start.</summary>
public partial class MainWindowViewModel : ObservableObject
{
    public BookListViewModel BookList { get; } = new();

    [RelayCommand]
    private async Task Import()
    {
        // The reload runs after the wizard closes, whether or not anything was imported.
        await Dialogs.ShowDialog(new ImportWizardWindow(), new ImportWizardViewModel());
        await BookList.ReloadAsync();
    }

    [RelayCommand]
    private async Task ImportReaderware()
    {
        await Dialogs.ShowDialog(new ReaderwareDbImportDialog(), new ReaderwareDbImportViewModel());
        await BookList.ReloadAsync();
    }

    /// <summary>
    /// The backup format dialog is paired with a new SettingsViewModel.
    /// </summary>
    [RelayCommand]
    private Task Backup() => Dialogs.ShowDialog(new BackupFormatDialog(), new SettingsViewModel());

    [RelayCommand]
    private Task MoveLibrary() =>
        Dialogs.ShowDialog(Dialogs.Host(Localization.Resources.MoveLibrary_WindowTitle, new MoveLibraryView(), 620, 680), new MoveLibraryViewModel());

    [RelayCommand]
    private async Task ManagePersons()
    {
        await Dialogs.ShowDialog(Dialogs.Host(Localization.Resources.Persons_WindowTitle, new PersonTabView(), 900, 620), new PersonTabViewModel());
        await BookList.ReloadAsync();
    }

    [RelayCommand]
    private Task Settings() => Dialogs.ShowDialog(new SettingsWindow(), new SettingsViewModel());

    [RelayCommand]
    private Task Help() => Dialogs.ShowDialog(new HelpWindow(), new HelpViewModel());

    [RelayCommand]
    private Task About() => Dialogs.ShowDialog(new AboutWindow(), new AboutViewModel());

    /// <summary>
    /// Shuts down only under the classic desktop lifetime; with any other lifetime, or none, the
    /// command does nothing.
    /// </summary>
    [RelayCommand]
    private void Exit() => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
}
