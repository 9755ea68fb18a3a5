using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;

namespace BookDB.Desktop.ViewModels;

public partial class MoveLibraryViewModel : DialogViewModel
{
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

    [RelayCommand]
    private void OpenRemoteDatabasesHelp() { }

    [RelayCommand]
    private void TestConnection() { }

    [RelayCommand]
    private void CheckTarget() { }

    [RelayCommand]
    private void Move() { }
}
