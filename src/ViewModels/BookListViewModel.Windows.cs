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

    // One dialog view model for the list, so reopening it shows the last conditions to change.
    [RelayCommand]
    private Task AdvancedSearch() => Dialogs.ShowDialog(new AdvancedSearchDialog(), _advancedSearch ??= new AdvancedSearchViewModel(this));
}
