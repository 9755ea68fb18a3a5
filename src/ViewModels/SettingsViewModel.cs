using BookDB.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>The settings window's view model: the sections are edited on a copy of the settings until Save.</summary>
public partial class SettingsViewModel : DialogViewModel
{
    /// <summary>The Database tab comes last, after the seven templated tabs.</summary>
    public const int DatabaseTabIndex = 7;

    private readonly AppSettings _edited = AppServices.Settings.Clone();

    [ObservableProperty] private int _selectedTabIndex;

    public GeneralSettings General => _edited.General;
    public AppearanceSettings Appearance => _edited.Appearance;
    public BrowseSettings Browse => _edited.Browse;
    public LookupSettings Lookup => _edited.Lookup;
    public ImportSettings Import => _edited.Import;
    public AdvancedSettings Advanced => _edited.Advanced;
    public ApplicationAccessSettings ApplicationAccess => _edited.ApplicationAccess;

    /// <summary>DatabaseSettingsView binds to this view model itself.</summary>
    public SettingsViewModel Database => this;

    [RelayCommand]
    private void Save() { }

    [RelayCommand]
    private void Cancel() => RequestClose();
}
