using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class ImportWizardViewModel : DialogViewModel
{
    [ObservableProperty] private string _stepTitle = "";
    [ObservableProperty] private string _stepIndicator = "";
    [ObservableProperty] private object? _currentStepView;
    [ObservableProperty] private bool _showCancelButton;
    [ObservableProperty] private bool _showBackButton;
    [ObservableProperty] private bool _canGoBack;
    [ObservableProperty] private bool _showNextButton;
    [ObservableProperty] private bool _canGoNext;
    [ObservableProperty] private bool _showImportButton;
    [ObservableProperty] private bool _showCloseButton;

    [RelayCommand]
    private void Cancel() { }

    [RelayCommand]
    private void Back() { }

    [RelayCommand]
    private void Next() { }

    [RelayCommand]
    private void StartImport() { }

    [RelayCommand]
    private void Close() { }
}
