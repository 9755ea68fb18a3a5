using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>The settings window's view model: the sections are edited on a copy of the settings until Save.</summary>
public partial class SettingsViewModel : DialogViewModel
{
    /// <summary>The Database tab comes last, after the seven templated tabs.</summary>
    public const int DatabaseTabIndex = 7;

    private readonly AppSettings _edited = AppServices.Settings.Clone();

    public SettingsViewModel() => LoadDatabase();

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

    // The Application access checkbox writes a plain settings object, so the Database tab reads it again when shown.
    partial void OnSelectedTabIndexChanged(int value) => UpdateServerAvailability();

    [RelayCommand]
    private void Save()
    {
        if (HasDatabaseSettingsError)
        {
            SelectedTabIndex = DatabaseTabIndex;
            return;
        }
        _edited.Database = EnteredDatabase();
        _edited.Save();
        AppServices.Settings = _edited;
        App.ApplyTheme(_edited.Appearance.Theme);
        AppServices.Main?.BookList.ApplyBrowseSettings();
        RequestClose();
    }

    [RelayCommand]
    private void Cancel() => RequestClose();

    [RelayCommand]
    private Task OpenBackup() => Dialogs.ShowDialog(new BackupFormatDialog(), this);

    [RelayCommand]
    private async Task OpenMoveLibrary()
    {
        // After a failed start no library is open, so there is nothing to move.
        if (AppServices.Library == null)
            return;
        var active = AppServices.Settings.Database;
        await Dialogs.ShowDialog(Dialogs.Host(Strings.MoveLibrary_WindowTitle, new MoveLibraryView(), 620, 680), new MoveLibraryViewModel());
        // A move that switched the active database stored it in the live settings; Save must keep it.
        if (AppServices.Settings.Database != active)
        {
            (_edited.Database, DatabasePassword) = (AppServices.Settings.Database, "");
            LoadDatabase();
        }
    }
}
