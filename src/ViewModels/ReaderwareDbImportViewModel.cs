/*
 * Runs an external converter on a Readerware database folder, streaming its output into a log,
 * then opens the import wizard on the CSV that holds the book table. Convert checks both paths and
 * creates a fresh temporary output folder. It then starts the tool with stdout and stderr
 * redirected and awaits its exit. Cancel reaches the running process through the shared _process
 * field and sets _cancelled, which Convert reads after the exit to choose the outcome. Continue
 * reads _outputFolder, so it depends on Convert having run first.
 */
using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

public partial class ReaderwareDbImportViewModel : DialogViewModel
{
    [ObservableProperty] private string _databasePath = "";
    [ObservableProperty] private string _toolPath = AppServices.Settings.Import.ReaderwareToolPath;
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private bool _isComplete;
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private string _errorMessage = "";
    [ObservableProperty] private int _exportedTableCount;
    [ObservableProperty] private string _logText = "";

    /// <summary>
    /// Holds the process only while Convert awaits it, so that Cancel can kill it; it is cleared
    /// after the exit.
    /// </summary>
    private Process? _process;
    /// <summary>
    /// Read after the exit so that a killed tool is reported as cancelled rather than as a non-zero
    /// exit code.
    /// </summary>
    private bool _cancelled;
    private string _outputFolder = "";

    private void Fail(string message)
    {
        ErrorMessage = message;
        HasError = true;
    }

    private void Log(string? line)
    {
        // Output events arrive off the UI thread, so each append is posted to it; a null line
        // marks the end of a stream and is dropped.
        if (line != null)
            Dispatcher.UIThread.Post(() => LogText += line + Environment.NewLine);
    }

    /// <summary>Runs `tool database-folder output-folder` into a new temporary folder.</summary>
    [RelayCommand]
    private async Task Convert()
    {
        // Clears the flags and log of any earlier run before the checks, so a failed check shows
        // only its own error.
        HasError = IsComplete = _cancelled = false;
        LogText = "";
        if (string.IsNullOrWhiteSpace(DatabasePath))
        {
            Fail(Strings.ReaderwareImport_NoFolder);
            return;
        }
        if (string.IsNullOrWhiteSpace(ToolPath))
        {
            Fail(Strings.ReaderwareImport_NoTool);
            return;
        }
        // Each run gets a new, uniquely named folder, so CSVs from an earlier run are never
        // counted here.
        _outputFolder = Directory.CreateTempSubdirectory("bookdb-readerware-").FullName;
        var errors = new List<string>();
        // The field is assigned in the same statement so that Cancel can kill the process; the
        // using disposes it when Convert returns.
        using var process = _process = new Process
        {
            StartInfo = new(ToolPath, [DatabasePath, _outputFolder]) { RedirectStandardOutput = true, RedirectStandardError = true }
        };
        process.OutputDataReceived += (_, e) => Log(e.Data);
        process.ErrorDataReceived += (_, e) =>
        {
            // Stderr lines are collected under a lock because the handler runs on a thread other
            // than Convert's.
            lock (errors)
                if (e.Data != null) errors.Add(e.Data);
            Log(e.Data);
        };
        try
        {
            // A tool path that cannot be started throws Win32Exception; its message is shown and
            // IsRunning stays false.
            process.Start();
        }
        catch (Win32Exception e)
        {
            Fail(string.Format(Strings.ReaderwareImport_ToolNotStarted, e.Message));
            return;
        }
        IsRunning = true;
        // The asynchronous reads can only begin after Start; from then on, each line raises the
        // handlers above.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        await process.WaitForExitAsync();
        IsRunning = false;
        _process = null;
        // Cancellation is checked first because a killed tool also ends with a non-zero exit code.
        if (_cancelled)
            Fail(Strings.ReaderwareImport_Cancelled);
        else if (process.ExitCode != 0)
            Fail(string.Format(Strings.ReaderwareImport_ToolFailed, process.ExitCode) + Environment.NewLine + string.Join(Environment.NewLine, errors));
        else
        {
            // The count is the number of CSV files the tool wrote; for example, five tables
            // exported gives 5.
            ExportedTableCount = Directory.GetFiles(_outputFolder, "*.csv").Length;
            IsComplete = true;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _cancelled = true;
        // Kill(true) ends the whole process tree; when nothing is running, _process is null and
        // only the flag is set.
        _process?.Kill(true);
    }

    /// <summary>Opens the wizard on the exported book table, the CSV whose header has a TITLE column.</summary>
    [RelayCommand]
    private void Continue()
    {
        // Takes the first CSV whose first line, split on commas, has a header equal to TITLE after
        // quotes are trimmed, ignoring case; for example, "ID","Title" matches. When none matches,
        // csv is null and is passed to the wizard as it is.
        var csv = Directory.GetFiles(_outputFolder, "*.csv").FirstOrDefault(f =>
            File.ReadLines(f).FirstOrDefault()?.Split(',').Any(h => h.Trim('"').Equals("TITLE", StringComparison.OrdinalIgnoreCase)) == true);
        // This dialog closes first; the wizard's dialog task is not awaited.
        RequestClose();
        _ = Dialogs.ShowDialog(new ImportWizardWindow(), new ImportWizardViewModel(csv));
    }

    [RelayCommand]
    private void Close() => RequestClose();

    [RelayCommand]
    private async Task PickDatabaseFolder()
    {
        if (await Dialogs.PickFolderAsync(this, Strings.ReaderwareImport_DatabaseLabel) is { } path)
            DatabasePath = path;
    }
}
