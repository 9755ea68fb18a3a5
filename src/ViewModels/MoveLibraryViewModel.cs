/*
 * Copies the active library into a database of another backend and can make that copy the active
 * library. The constructor offers only backends other than the source's, and server backends only
 * when network access is allowed. Choosing a target resets the port and any earlier verdicts.
 * TargetSettings turns the form into DatabaseSettings each time it is needed. Checking creates the
 * target's schema and counts its rows. Move reruns that check, copies on a worker thread while
 * streaming log lines to the UI, and can save the target as the active database.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using Dapper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>Copies the active library to another backend. A SQLite target is the settings' library file (AppSettings.SqlitePath).</summary>
public partial class MoveLibraryViewModel : DialogViewModel
{
    /// <summary>
    /// The source is the library that was active when the dialog opened.
    /// </summary>
    private readonly Database _source = AppServices.Library.Db;

    [ObservableProperty] private bool _canInteract;
    [ObservableProperty] private string _sourceDescription = "";
    [ObservableProperty] private bool _targetIsSqlite;
    [ObservableProperty] private bool _showSqliteTargetOption;
    [ObservableProperty] private bool _targetIsPostgres;
    [ObservableProperty] private bool _showPostgresTargetOption;
    [ObservableProperty] private bool _targetIsMySql;
    [ObservableProperty] private bool _showMySqlTargetOption;
    [ObservableProperty] private bool _isServerTarget;
    [ObservableProperty] private string _host = "";
    [ObservableProperty] private string _port = "";
    [ObservableProperty] private string _databaseName = "";
    [ObservableProperty] private string _username = "";
    [ObservableProperty] private string _password = "";
    [ObservableProperty] private System.Collections.IEnumerable? _availableSslModes;
    [ObservableProperty] private object? _selectedSslMode;
    [ObservableProperty] private bool _isTesting;
    [ObservableProperty] private string _testResultMessage = "";
    [ObservableProperty] private bool _hasTestResult;
    [ObservableProperty] private bool _testResultIsError;
    [ObservableProperty] private string _checkErrorMessage = "";
    [ObservableProperty] private bool _hasCheckError;
    [ObservableProperty] private bool _targetIsEmpty;
    [ObservableProperty] private bool _targetHasData;
    [ObservableProperty] private string _targetHasDataWarning = "";
    [ObservableProperty] private bool _acknowledgeReplace;
    [ObservableProperty] private bool _hasFailure;
    [ObservableProperty] private string _failureMessage = "";
    [ObservableProperty] private bool _switchActiveWhenDone;
    [ObservableProperty] private string _logText = "";

    public MoveLibraryViewModel()
    {
        var network = AppServices.Settings.ApplicationAccess.AllowNetwork;
        SourceDescription = _source.Description;
        ShowSqliteTargetOption = _source.Backend != DatabaseBackend.Sqlite;
        ShowPostgresTargetOption = network && _source.Backend != DatabaseBackend.PostgreSql;
        ShowMySqlTargetOption = network && _source.Backend != DatabaseBackend.MySql;
        // With no backend to offer, for example a SQLite source while network access is off, the
        // form stays disabled.
        CanInteract = ShowSqliteTargetOption || ShowPostgresTargetOption || ShowMySqlTargetOption;
        // Each TLS mode is paired with its localized label, found by Settings_Database_Tls_ plus
        // the mode name. Prefer is chosen by indexing the list with its numeric value, so list
        // positions must match the enum's values.
        var modes = Enum.GetValues<TlsMode>().Select(m => new TlsModeOption(m, Strings.ResourceManager.GetString("Settings_Database_Tls_" + m)!)).ToList();
        (AvailableSslModes, SelectedSslMode) = (modes, modes[(int)TlsMode.Prefer]);
        (Host, DatabaseName) = (AppServices.Settings.Database.Host, AppServices.Settings.Database.Name);
        // Picks the first offered target in the order SQLite, PostgreSQL, MySQL. Each assignment
        // that changes a flag runs TargetChanged.
        TargetIsSqlite = ShowSqliteTargetOption;
        TargetIsPostgres = !TargetIsSqlite && ShowPostgresTargetOption;
        TargetIsMySql = !TargetIsSqlite && !TargetIsPostgres && ShowMySqlTargetOption;
    }

    partial void OnTargetIsSqliteChanged(bool value) => TargetChanged();
    partial void OnTargetIsPostgresChanged(bool value) => TargetChanged();
    partial void OnTargetIsMySqlChanged(bool value) => TargetChanged();

    // The acknowledgement was for the database checked: another host, port or name must be checked and acknowledged anew.
    partial void OnHostChanged(string value) => AcknowledgeReplace = false;
    partial void OnPortChanged(string value) => AcknowledgeReplace = false;
    partial void OnDatabaseNameChanged(string value) => AcknowledgeReplace = false;

    private void TargetChanged()
    {
        IsServerTarget = TargetIsPostgres || TargetIsMySql;
        // Default ports are 5432 for PostgreSQL and 3306 for MySQL, with none for SQLite. This
        // overwrites any port typed before.
        Port = TargetIsPostgres ? "5432" : TargetIsMySql ? "3306" : "";
        // Test and check results described the previous target, so they are cleared along with the
        // acknowledgement.
        HasTestResult = HasCheckError = TargetIsEmpty = TargetHasData = AcknowledgeReplace = false;
    }

    /// <summary>
    /// A port that isn't a whole number becomes 0. Host and name are trimmed, but user name and
    /// password are not. The SQLite path is always the current settings' file.
    /// </summary>
    private DatabaseSettings TargetSettings() => new()
    {
        Backend = TargetIsPostgres ? DatabaseBackend.PostgreSql : TargetIsMySql ? DatabaseBackend.MySql : DatabaseBackend.Sqlite,
        SqlitePath = AppServices.Settings.Database.SqlitePath,
        Host = Host.Trim(), Port = int.TryParse(Port, out var p) ? p : 0, Name = DatabaseName.Trim(), Username = Username, Password = Password,
        TlsMode = ((TlsModeOption)SelectedSslMode!).Mode.ToString()
    };

    /// <summary>
    /// A Database is built fresh from each settings snapshot, so a test, check or move uses
    /// whatever the form holds at that moment.
    /// </summary>
    private Database Target(DatabaseSettings s) => Database.FromSettings(s, AppServices.Settings.SqlitePath);

    [RelayCommand]
    private Task OpenRemoteDatabasesHelp() =>
        Dialogs.ShowDialog(new HelpWindow(), new HelpViewModel { SelectedTabIndex = HelpViewModel.RemoteDatabasesTab });

    [RelayCommand]
    private async Task TestConnection()
    {
        (IsTesting, HasTestResult) = (true, false);
        (TestResultMessage, TestResultIsError) = await Target(TargetSettings()).TestConnectionAsync();
        (IsTesting, HasTestResult) = (false, true);
    }

    [RelayCommand]
    private Task CheckTarget() => CheckAsync(Target(TargetSettings()));

    /// <summary>Opens the target and creates its schema; true when it may be filled (empty, or its replacement acknowledged).</summary>
    private async Task<bool> CheckAsync(Database db)
    {
        (IsTesting, HasCheckError, TargetIsEmpty, TargetHasData) = (true, false, false, false);
        try
        {
            // This runs off the UI thread. EnsureSchema creates the tables if needed, so checking
            // an empty target already writes its schema.
            var counts = await Task.Run(() =>
            {
                db.EnsureSchema();
                using var c = db.Open();
                // Counts rows in every table of Database.Tables; the table names are spliced into
                // the SQL text.
                return Database.Tables.ToDictionary(t => t, t => c.ExecuteScalar<long>($"SELECT COUNT(*) FROM {t}"));
            });
            TargetHasData = counts.Values.Sum() > 0;
            TargetIsEmpty = !TargetHasData;
            // The warning needs counts for the books and persons tables. For example, 12 books and
            // 0 persons make TargetHasData true, and the check then passes only if
            // AcknowledgeReplace is set.
            TargetHasDataWarning = string.Format(Strings.MoveLibrary_TargetHasData, counts["books"], counts["persons"]);
            return TargetIsEmpty || AcknowledgeReplace;
        }
        catch (Exception e)
        {
            (HasCheckError, CheckErrorMessage) = (true, string.Format(Strings.MoveLibrary_CheckFailed, e.Message));
            // Any failure, whether connection or SQL, shows as a check error and refuses the move.
            return false;
        }
        finally { IsTesting = false; }
    }

    [RelayCommand]
    private async Task Move()
    {
        var settings = TargetSettings();
        var target = Target(settings);
        (CanInteract, HasFailure, LogText) = (false, false, "");
        try
        {
            // The check reruns here, so the counts are current and a target with data needs its
            // acknowledgement at this moment.
            if (!await CheckAsync(target))
                return;
            Log(string.Format(Strings.MoveLibrary_LogStart, _source.Description, target.Description));
            // LibraryCopy runs on a worker thread. Each log line is sent to the UI thread with a
            // blocking Invoke, so LogText changes only there and lines keep their order.
            await Task.Run(() => LibraryCopy.Run(_source, target, line => Dispatcher.UIThread.Invoke(() => Log(line))));
            Log(Strings.MoveLibrary_LogDone);
            // The check's verdict described the target before the copy.
            TargetIsEmpty = TargetHasData = AcknowledgeReplace = false;
            if (SwitchActiveWhenDone)
            {
                // Only with the switch set do the target settings become the saved database
                // setting; this method doesn't reopen the running library.
                AppServices.Settings.Database = settings;
                AppServices.Settings.Save();
                Log(Strings.MoveLibrary_LogSwitched);
            }
        }
        catch (Exception e)
        {
            (HasFailure, FailureMessage) = (true, string.Format(Strings.MoveLibrary_Failed, e.Message));
        }
        finally { CanInteract = true; }
    }

    /// <summary>
    /// Appends with the platform newline. The log grows line by line until the next Move clears it.
    /// </summary>
    private void Log(string line) => LogText += line + Environment.NewLine;
}
