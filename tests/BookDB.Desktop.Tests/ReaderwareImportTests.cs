/*
 * Tests for the Readerware database import dialog. The dialog runs an external conversion tool
 * over a database folder, logs each exported table and hands the book table's CSV to the import
 * wizard. Stubs locates the ReaderwareExport project relative to the caller's source file, so the
 * tool and its sample data are found wherever the repository sits. Dialog sets the tool path in
 * the shared settings, then builds the view model with the given folder.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Tests;

public class ReaderwareImportTests
{
    // tests/run.sh builds the stand-in into the source tree.
    private static string Stubs([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "../../stubs/ReaderwareExport"));

    private static ReaderwareDbImportViewModel Dialog(string tool, string folder)
    {
        AppServices.Settings.Import.ReaderwareToolPath = tool;
        return new ReaderwareDbImportViewModel { DatabasePath = folder };
    }

    [AvaloniaFact]
    public async Task Converting_the_sample_logs_each_table_and_continues_into_the_wizard_on_the_book_table()
    {
        var library = TestLibrary.Create();
        var dialog = Dialog(Path.Combine(Stubs(), "bin/Debug/net10.0/ReaderwareExport"), Path.Combine(Stubs(), "sample"));

        await dialog.ConvertCommand.ExecuteAsync(null);

        Assert.False(dialog.HasError, dialog.ErrorMessage);
        Assert.True(dialog.IsComplete);
        // The sample yields one table with five rows.
        Assert.Equal(1, dialog.ExportedTableCount);
        Assert.Contains("READERWARE: 5 rows", dialog.LogText);

        Window? opened = null;
        void OnOpened(Window w) => opened = w;
        Dialogs.Opened += OnOpened;
        try { dialog.ContinueCommand.Execute(null); }
        finally { Dialogs.Opened -= OnOpened; }

        // Continuing opens the wizard on the exported CSV at step 2 of 4; one Next reaches the
        // import step.
        var wizard = Assert.IsType<ImportWizardViewModel>(opened!.DataContext);
        Assert.EndsWith("READERWARE.csv", wizard.FilePath);
        Assert.Equal("Step 2 of 4", wizard.StepIndicator);
        wizard.NextCommand.Execute(null);
        await wizard.StartImportCommand.ExecuteAsync(null);
        opened.Close();
        Assert.Equal(new ImportResult(5, 0, 0), wizard.Result);
        // Reading a book back by search shows its publisher together with its place.
        Assert.Equal("Thienemann, Stuttgart", library.LoadRows(new BookQuery("unendliche"), 0, 1)[0].PublisherName);
    }

    [AvaloniaFact]
    public async Task Convert_reports_a_missing_folder_or_tool_a_tool_that_fails_or_cannot_start_and_a_cancel()
    {
        TestLibrary.Create();
        var stub = Path.Combine(Stubs(), "bin/Debug/net10.0/ReaderwareExport");
        // The shell runs the "database folder" as its script.
        var sleeper = Path.Combine(TestLibrary.NewFolder(), "sleeper");
        File.WriteAllText(sleeper, "exec sleep 30\n");
        var empty = TestLibrary.NewFolder();

        // Each case pairs a tool and a folder with a fragment of the expected error: no folder, no
        // tool, a folder without a database, and a tool path that cannot be started.
        foreach (var (tool, folder, expected) in new[]
                 {
                     (stub, "", "folder"), ("", empty, "No conversion tool"),
                     (stub, empty, "No Readerware database"), ("/nonexistent/tool", empty, "could not be started")
                 })
        {
            var dialog = Dialog(tool, folder);
            await dialog.ConvertCommand.ExecuteAsync(null);
            Assert.True(dialog.HasError && !dialog.IsComplete);
            Assert.Contains(expected, dialog.ErrorMessage);
        }

        // Running /bin/sh on the script keeps the conversion busy for 30 seconds, long enough to
        // cancel it mid-run.
        var running = Dialog("/bin/sh", sleeper);
        var convert = running.ConvertCommand.ExecuteAsync(null);
        Assert.True(running.IsRunning);
        running.CancelCommand.Execute(null);
        // The wait is capped at ten seconds, so a cancel that does not end the run fails with a
        // timeout instead of hanging.
        await convert.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(running.IsRunning);
        Assert.Equal(Localization.Resources.ReaderwareImport_Cancelled, running.ErrorMessage);
    }
}
