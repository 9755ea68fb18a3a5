using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

// The empty state's buttons and the advanced search.
public partial class BookListViewModel
{
    [RelayCommand]
    private async Task Import()
    {
        await Dialogs.ShowDialog(new ImportWizardWindow(), new ImportWizardViewModel());
        await ReloadAsync();
    }

    [RelayCommand]
    private Task OpenDatabaseConfig() =>
        Dialogs.ShowDialog(new SettingsWindow(), new SettingsViewModel { SelectedTabIndex = SettingsViewModel.DatabaseTabIndex });

    [RelayCommand]
    private Task ShowHelp() => Dialogs.ShowDialog(new HelpWindow(), new HelpViewModel());

    [RelayCommand]
    private void AdvancedSearch() { }
}
