/*
 * Tests the program's start under the headless Avalonia platform: Startup.LoadAsync driving a
 * SplashViewModel from a fresh settings folder, the StartupFailureViewModel retry loop when the
 * configured server cannot be reached, and schema creation on the server backends. Each start test
 * sets AppSettings.Folder first, so the start reads settings from an empty folder. The server
 * theory needs the test servers' connection strings in the environment.
 */
using Avalonia.Headless.XUnit;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;
using Dapper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public async Task Start_on_a_new_SQLite_library_creates_the_schema_and_reaches_an_empty_book_list()
    {
        // The new folder holds no library.db, so the file found afterwards shows the start created
        // it.
        AppSettings.Folder = TestLibrary.NewFolder();
        var splash = new SplashViewModel();

        var main = await Startup.LoadAsync(splash);

        Assert.Equal(100, splash.ProgressValue);
        Assert.True(File.Exists(Path.Combine(AppSettings.Folder, "library.db")));
        Assert.True(main.BookList.IsEmptyState);
        Assert.Empty(main.BookList.BookRows);
        using var c = AppServices.Library.Db.Open();
        Assert.Equal(0, c.ExecuteScalar<int>("SELECT COUNT(*) FROM books"));
    }

    [AvaloniaFact]
    public async Task An_unreachable_server_shows_the_error_and_retries_until_exhausted()
    {
        AppSettings.Folder = TestLibrary.NewFolder();
        // Saved settings point at a PostgreSQL server on local port 1; the test expects LoadAsync
        // to throw here.
        new AppSettings { Database = { Backend = DatabaseBackend.PostgreSql, Host = "127.0.0.1", Port = 1, Name = "none", Username = "x" } }.Save();
        var splash = new SplashViewModel();
        var error = await Assert.ThrowsAnyAsync<Exception>(() => Startup.LoadAsync(splash));
        // Each retry calls LoadAsync again with the same splash.
        var failure = new StartupFailureViewModel(error.Message, () => Startup.LoadAsync(splash));
        Assert.NotEmpty(failure.Message);

        // Every retry fails, so RetriesExhausted turns true only after the last one and Result
        // stays null.
        for (var i = 0; i < StartupFailureViewModel.MaxRetries; i++)
        {
            Assert.False(failure.RetriesExhausted);
            await failure.RetryCommand.ExecuteAsync(null);
        }

        Assert.True(failure.RetriesExhausted);
        Assert.Null(failure.Result);

        // Its settings still open with no library: a backup says it failed, and Move library opens nothing.
        AppServices.Library = null!;
        var settings = new SettingsViewModel();
        await settings.ConfirmBackupDialogCommand.ExecuteAsync(null);
        Assert.Contains(Strings.Startup_Failure_Intro, settings.BackupMessage);
        await settings.OpenMoveLibraryCommand.ExecuteAsync(null);
    }

    [Theory]
    [InlineData(DatabaseBackend.PostgreSql)]
    [InlineData(DatabaseBackend.MySql)]
    public void The_schema_opens_on_the_server_backends(DatabaseBackend backend)
    {
        var library = new Library(TestLibrary.Server(backend));
        library.Db.EnsureSchema();
        // The second call checks that EnsureSchema runs without error on an existing schema.
        library.Db.EnsureSchema();

        library.AddBook("The Hobbit", "J. R. R. Tolkien", "9780261102217", 1937, "Allen & Unwin");

        // Searching "TOLKIEN" must still find the mixed-case author on each backend.
        var row = Assert.Single(library.LoadRows(new BookQuery(Text: "TOLKIEN"), 0, 10));
        Assert.Equal("J. R. R. Tolkien", row.AuthorNames);
        Assert.Equal("Allen & Unwin", row.PublisherName);
    }
}
