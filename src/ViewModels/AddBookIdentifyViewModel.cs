using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class AddBookIdentifyViewModel : DialogViewModel
{
    [ObservableProperty] private string _isbnText = "";
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _failureText = "";
    [ObservableProperty] private bool _hasFailure;

    [RelayCommand]
    private void LookUp() { }

    [RelayCommand]
    private void ManualEntry() { }

    [RelayCommand]
    private void OpenWizard() { }

    [RelayCommand]
    private void Cancel() { }
}
