using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class ReaderwareDbImportViewModel : DialogViewModel
{
    [ObservableProperty] private string _databasePath = "";
    [ObservableProperty] private string _toolPath = "";
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private bool _isComplete;
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private string _errorMessage = "";
    [ObservableProperty] private int _exportedTableCount;
    [ObservableProperty] private string _logText = "";

    [RelayCommand]
    private void Convert() { }

    [RelayCommand]
    private void Cancel() { }

    [RelayCommand]
    private void Continue() { }

    [RelayCommand]
    private void Close() { }

    [RelayCommand]
    private void PickDatabaseFolder() { }
}
