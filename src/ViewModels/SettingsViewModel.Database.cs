using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>A TLS choice as the combo box shows it.</summary>
public sealed record TlsModeOption(BookDB.Desktop.Data.TlsMode Mode, string DisplayName);

public partial class SettingsViewModel
{
    [ObservableProperty] private bool _isSqliteSelected;
    [ObservableProperty] private bool _isPostgreSqlSelected;
    [ObservableProperty] private bool _isMySqlSelected;
    [ObservableProperty] private bool _isServerBackendSelected;
    [ObservableProperty] private bool _serverBackendsAvailable;
    [ObservableProperty] private string _serverBackendsUnavailableMessage = "";
    [ObservableProperty] private string _databaseHost = "";
    [ObservableProperty] private string _databasePort = "";
    [ObservableProperty] private string _databaseName = "";
    [ObservableProperty] private string _databaseUsername = "";
    [ObservableProperty] private string _databasePassword = "";
    [ObservableProperty] private bool _hasSavedDatabasePassword;
    [ObservableProperty] private TlsModeOption? _selectedTlsMode;
    [ObservableProperty] private bool _isTlsDisabled;
    [ObservableProperty] private bool _isTestingConnection;
    [ObservableProperty] private string _connectionTestResult = "";
    [ObservableProperty] private bool _hasConnectionTestResult;
    [ObservableProperty] private bool _isConnectionTestError;
    [ObservableProperty] private string _databaseSettingsError = "";
    [ObservableProperty] private bool _hasDatabaseSettingsError;

    public IReadOnlyList<TlsModeOption> TlsModes { get; } = [];

    [RelayCommand]
    private void TestConnection() { }

    [RelayCommand]
    private void OpenRemoteDatabasesHelp() { }
}
