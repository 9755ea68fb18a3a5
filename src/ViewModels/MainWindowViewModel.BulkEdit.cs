using BookDB.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

public partial class MainWindowViewModel
{
    [ObservableProperty] private int _bulkEditBookCount;
    [ObservableProperty] private string? _selectedField;
    [ObservableProperty] private IReadOnlyList<LookupItem> _bulkEditValues = [];
    [ObservableProperty] private LookupItem? _selectedValue;
    [ObservableProperty] private string _selectedValueName = "";
    [ObservableProperty] private string _applyButtonLabel = "";

    public IReadOnlyList<string> EditableFields { get; } = [];

    [RelayCommand]
    private void Apply() { }

    [RelayCommand]
    private void BulkEditCancel() { }
}
