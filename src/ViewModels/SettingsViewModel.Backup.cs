using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

public partial class SettingsViewModel
{
    [ObservableProperty] private bool _backupAsSqliteFile = true;
    [ObservableProperty] private bool _backupAsCsvFile;
    [ObservableProperty] private string _backupFolderPath = "";
    [ObservableProperty] private bool _showBackupRemoteFallbackNote;

    [RelayCommand]
    private void BrowseBackupFolder() { }

    [RelayCommand]
    private void ConfirmBackupDialog() { }

    [RelayCommand]
    private void CancelBackupDialog() => RequestClose();
}
