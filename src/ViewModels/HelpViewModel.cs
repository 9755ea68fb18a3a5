using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class HelpViewModel : DialogViewModel
{
    [ObservableProperty] private int _selectedTabIndex;
    [ObservableProperty] private string _gettingStartedContent = "";
    [ObservableProperty] private string _keyboardShortcutsContent = "";
    [ObservableProperty] private string _fieldGlossaryContent = "";
    [ObservableProperty] private string _importGuideContent = "";
    [ObservableProperty] private string _dataSourcesContent = "";
    [ObservableProperty] private string _remoteDatabasesContent = "";
}
