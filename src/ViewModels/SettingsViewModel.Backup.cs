/*
 * Backup part of the settings view model: it picks the folder and format and writes the backup off
 * the UI thread, then shows the outcome as a message. BackupFolderPath writes straight into the
 * edited Advanced settings, so ConfirmBackupDialog reads the folder from _edited.
 */
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

public partial class SettingsViewModel
{
    [ObservableProperty] private bool _backupAsSqliteFile = true;
    [ObservableProperty] private bool _backupAsCsvFile;
    [ObservableProperty] private string _backupMessage = "";
    [ObservableProperty] private bool _backupFailed;

    /// <summary>The Advanced settings' backup folder; empty means the default folder beside the library.</summary>
    public string BackupFolderPath
    {
        get => Advanced.BackupFolder;
        // SetProperty writes the value into Advanced.BackupFolder and raises the change only when
        // the value differs.
        set => SetProperty(Advanced.BackupFolder, value, Advanced, (a, v) => a.BackupFolder = v);
    }

    /// <summary>
    /// False when no library is open, and true only for the PostgreSQL and MySQL backends.
    /// </summary>
    public bool ShowBackupRemoteFallbackNote => AppServices.Library?.Db.Backend is DatabaseBackend.PostgreSql or DatabaseBackend.MySql;

    [RelayCommand]
    private async Task BrowseBackupFolder()
    {
        if (await Dialogs.PickFolderAsync(this, Strings.Settings_Advanced_BackupFolder) is { } path)
            BackupFolderPath = path;
    }

    [RelayCommand]
    private async Task ConfirmBackupDialog()
    {
        // The folder and format are read on the UI thread before the work moves to the thread
        // pool.
        var folder = _edited.BackupFolder;
        var csv = BackupAsCsvFile;
        try
        {
            // After a failed start there is no library to back up: that is an error to show, not a crash.
            var db = (AppServices.Library ?? throw new InvalidOperationException(Strings.Startup_Failure_Intro)).Db;
            // The write runs on the thread pool and its return value fills the done message; any
            // exception, including the missing-library one above, becomes the failure message
            // instead.
            var written = await Task.Run(() => LibraryBackup.Write(db, folder, csv));
            (BackupFailed, BackupMessage) = (false, string.Format(Strings.BackupDialog_Done, written));
        }
        catch (Exception e)
        {
            (BackupFailed, BackupMessage) = (true, string.Format(Strings.BackupDialog_Failed, e.Message));
        }
    }

    [RelayCommand]
    private void CancelBackupDialog() => RequestClose();
}
