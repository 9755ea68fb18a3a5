/*
 * Database tab of the settings view model. It copies the edited database settings into string and
 * bool fields, keeps the backend flags, default port and validation error in step as the user
 * edits, and builds a DatabaseSettings back from the fields. Changes to host, port, name or server
 * backend rerun Validate, and TestConnection shows the current error instead of connecting when
 * one is set. The stored password is never loaded into the box: an empty box keeps it.
 */
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>A TLS choice as the combo box shows it.</summary>
public sealed record TlsModeOption(TlsMode Mode, string DisplayName);

public partial class SettingsViewModel
{
    /// <summary>
    /// The three selection flags act as a radio group; IsServerBackendSelected is derived from the
    /// two server flags in BackendChanged.
    /// </summary>
    [ObservableProperty] private bool _isSqliteSelected;
    [ObservableProperty] private bool _isPostgreSqlSelected;
    [ObservableProperty] private bool _isMySqlSelected;
    [ObservableProperty] private bool _isServerBackendSelected;
    /// <summary>
    /// Server backends are offered only when the edited Application access settings allow network
    /// use.
    /// </summary>
    [ObservableProperty] private bool _serverBackendsAvailable;
    [ObservableProperty] private string _serverBackendsUnavailableMessage = "";
    [ObservableProperty] private string _databaseHost = "";
    [ObservableProperty] private string _databasePort = "";
    [ObservableProperty] private string _databaseName = "";
    [ObservableProperty] private string _databaseUsername = "";
    [ObservableProperty] private string _databasePassword = "";
    /// <summary>
    /// True when a password is stored and the box is empty, so the view can show that the stored
    /// one will be kept.
    /// </summary>
    [ObservableProperty] private bool _hasSavedDatabasePassword;
    [ObservableProperty] private TlsModeOption? _selectedTlsMode;
    [ObservableProperty] private bool _isTlsDisabled;
    [ObservableProperty] private bool _isTestingConnection;
    [ObservableProperty] private string _connectionTestResult = "";
    [ObservableProperty] private bool _hasConnectionTestResult;
    [ObservableProperty] private bool _isConnectionTestError;
    [ObservableProperty] private string _databaseSettingsError = "";
    [ObservableProperty] private bool _hasDatabaseSettingsError;

    /// <summary>
    /// The order matters: LoadDatabase falls back to index 1, Prefer, when the stored mode is
    /// unknown.
    /// </summary>
    public IReadOnlyList<TlsModeOption> TlsModes { get; } =
    [
        new(TlsMode.Disable, Strings.Settings_Database_Tls_Disable),
        new(TlsMode.Prefer, Strings.Settings_Database_Tls_Prefer),
        new(TlsMode.Require, Strings.Settings_Database_Tls_Require),
        new(TlsMode.VerifyFull, Strings.Settings_Database_Tls_VerifyFull)
    ];

    private void LoadDatabase()
    {
        var d = _edited.Database;
        (DatabaseHost, DatabasePort, DatabaseName, DatabaseUsername) = (d.Host, d.Port > 0 ? d.Port.ToString() : "", d.Name, d.Username);
        HasSavedDatabasePassword = d.Password != "";
        // The TLS mode is stored as the enum name; an empty or unrecognised name selects Prefer.
        SelectedTlsMode = TlsModes.FirstOrDefault(t => t.Mode.ToString() == d.TlsMode) ?? TlsModes[1];
        IsSqliteSelected = d.Backend == DatabaseBackend.Sqlite;
        IsPostgreSqlSelected = d.Backend == DatabaseBackend.PostgreSql;
        IsMySqlSelected = d.Backend == DatabaseBackend.MySql;
        // Setting the server flags above has already run BackendChanged, which may fill in a
        // default port and validate.
        UpdateServerAvailability();
    }

    private void UpdateServerAvailability()
    {
        // Read from the edited Application access section, which the Application access tab's
        // checkbox changes.
        ServerBackendsAvailable = ApplicationAccess.AllowNetwork;
        ServerBackendsUnavailableMessage = ServerBackendsAvailable ? "" : Strings.Settings_ApplicationAccess_NetworkDisabled;
    }

    partial void OnIsPostgreSqlSelectedChanged(bool value) => BackendChanged(value, "5432");
    partial void OnIsMySqlSelectedChanged(bool value) => BackendChanged(value, "3306");

    private void BackendChanged(bool selected, string defaultPort)
    {
        IsServerBackendSelected = IsPostgreSqlSelected || IsMySqlSelected;
        // A server choice proposes its usual port unless the user typed another.
        if (selected && DatabasePort is "" or "5432" or "3306")
            DatabasePort = defaultPort;
        Validate();
    }

    partial void OnDatabaseHostChanged(string value) => Validate();
    partial void OnDatabasePortChanged(string value) => Validate();
    partial void OnDatabaseNameChanged(string value) => Validate();
    /// <summary>
    /// Typing a password hides the saved-password note, and clearing the box shows it again when a
    /// password is stored.
    /// </summary>
    partial void OnDatabasePasswordChanged(string value) => HasSavedDatabasePassword = value == "" && _edited.Database.Password != "";
    partial void OnSelectedTlsModeChanged(TlsModeOption? value) => IsTlsDisabled = value?.Mode == TlsMode.Disable;
    partial void OnDatabaseSettingsErrorChanged(string value) => HasDatabaseSettingsError = value != "";

    /// <summary>
    /// The first failing check wins, in this order. For example, host "db" and port "70000" gives
    /// PortInvalid. SQLite always gives no error.
    /// </summary>
    private void Validate() => DatabaseSettingsError =
        !IsServerBackendSelected ? ""
        : string.IsNullOrWhiteSpace(DatabaseHost) ? Strings.Settings_Database_HostRequired
        : !int.TryParse(DatabasePort, out var port) || port is < 1 or > 65535 ? Strings.Settings_Database_PortInvalid
        : string.IsNullOrWhiteSpace(DatabaseName) ? Strings.Settings_Database_NameRequired
        : "";

    /// <summary>The Database section as entered; an empty password box keeps the stored password.</summary>
    private DatabaseSettings EnteredDatabase() => new()
    {
        Backend = IsPostgreSqlSelected ? DatabaseBackend.PostgreSql : IsMySqlSelected ? DatabaseBackend.MySql : DatabaseBackend.Sqlite,
        SqlitePath = _edited.Database.SqlitePath,
        Host = DatabaseHost.Trim(),
        Port = int.TryParse(DatabasePort, out var port) ? port : 0,
        Name = DatabaseName.Trim(),
        Username = DatabaseUsername,
        Password = DatabasePassword == "" ? _edited.Database.Password : DatabasePassword,
        TlsMode = (SelectedTlsMode?.Mode ?? TlsMode.Prefer).ToString()
    };

    /// <summary>
    /// The result is hidden while a test runs. A validation error is shown as the result without
    /// connecting; otherwise a Database built from the entered fields reports a message and whether
    /// it is an error.
    /// </summary>
    [RelayCommand]
    private async Task TestConnection()
    {
        (IsTestingConnection, HasConnectionTestResult) = (true, false);
        (ConnectionTestResult, IsConnectionTestError) = HasDatabaseSettingsError
            ? (DatabaseSettingsError, true)
            : await Data.Database.FromSettings(EnteredDatabase(), _edited.SqlitePath).TestConnectionAsync();
        (IsTestingConnection, HasConnectionTestResult) = (false, true);
    }

    /// <summary>
    /// Opens the help window directly on its remote-databases tab.
    /// </summary>
    [RelayCommand]
    private Task OpenRemoteDatabasesHelp() =>
        Dialogs.ShowDialog(new HelpWindow(), new HelpViewModel { SelectedTabIndex = HelpViewModel.RemoteDatabasesTab });
}
