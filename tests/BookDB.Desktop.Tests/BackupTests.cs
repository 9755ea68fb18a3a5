/*
 * Tests for the backup command of SettingsViewModel. They cover a SQLite file backup into the
 * default Backups folder, a CSV backup into a chosen folder, a SQLite backup of a PostgreSQL
 * library and a folder that cannot be written. A file backup is checked by comparing
 * MoveLibraryTests.Dump of the source database with the dump of the backup opened as SQLite.
 */
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;

namespace BookDB.Desktop.Tests;

public class BackupTests
{
    /// <summary>
    /// Opens a backup file as a SQLite database so its tables can be dumped and compared.
    /// </summary>
    private static Database SqliteFile(string path) => new(DatabaseBackend.Sqlite, "Data Source=" + path);

    [Fact]
    public async Task A_SQLite_backup_is_a_dated_copy_in_the_default_folder()
    {
        var library = TestLibrary.Create();
        library.AddBook("Dune", "Frank Herbert", publisher: "Ace");
        library.AddBook("Emma", "Jane Austen");
        var vm = new SettingsViewModel();
        Assert.False(vm.ShowBackupRemoteFallbackNote);

        await vm.ConfirmBackupDialogCommand.ExecuteAsync(null);

        // Single fails on none or several, so default settings must write exactly one library-*.db
        // file under the settings folder's Backups.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(AppSettings.Folder, "Backups"), "library-*.db"));
        Assert.False(vm.BackupFailed);
        Assert.Contains(file, vm.BackupMessage);
        // Equal dumps mean every table came across with the same rows.
        Assert.Equal(MoveLibraryTests.Dump(library.Db), MoveLibraryTests.Dump(SqliteFile(file)));
    }

    [Fact]
    public async Task A_CSV_backup_is_a_dated_folder_with_one_file_per_table()
    {
        var library = TestLibrary.Create();
        library.AddBook("Dune", "Frank Herbert");
        library.AddBook("Emma", "Jane Austen");
        // SQLite output is turned off and CSV on. A fresh folder means GetDirectories can find
        // only this backup.
        var vm = new SettingsViewModel { BackupAsSqliteFile = false, BackupAsCsvFile = true, BackupFolderPath = TestLibrary.NewFolder() };

        await vm.ConfirmBackupDialogCommand.ExecuteAsync(null);

        var folder = Assert.Single(Directory.GetDirectories(vm.BackupFolderPath, "library-*"));
        Assert.Contains(folder, vm.BackupMessage);
        // Each table in Database.Tables gives one file named after it. Both sides are sorted so
        // the file listing order does not matter.
        Assert.Equal(Database.Tables.Order(), Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).Order());
        var books = File.ReadAllLines(Path.Combine(folder, "books.csv"));
        Assert.StartsWith("id,title,isbn,year", books[0]);
        // The second comma-separated field is the title; a plain Split works because neither the
        // ids nor these titles contain commas.
        Assert.Equal(["Dune", "Emma"], books[1..].Select(l => l.Split(',')[1]));
    }

    [Fact]
    public async Task A_SQLite_backup_of_a_server_library_copies_every_table()
    {
        TestLibrary.Create();
        // The settings point at PostgreSQL and the current library is replaced by one on the
        // server, so the backup reads from there.
        TestLibrary.UseServerSettings(AppServices.Settings.Database, DatabaseBackend.PostgreSql);
        var pg = TestLibrary.Server(DatabaseBackend.PostgreSql);
        pg.EnsureSchema();
        (AppServices.Library = new Library(pg)).AddBook("Dune", "Frank Herbert", year: 1965);
        var vm = new SettingsViewModel();
        Assert.True(vm.ShowBackupRemoteFallbackNote);

        await vm.ConfirmBackupDialogCommand.ExecuteAsync(null);

        // No name pattern here: the Backups folder must hold exactly one file of any name.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(AppSettings.Folder, "Backups")));
        Assert.Equal(MoveLibraryTests.Dump(pg), MoveLibraryTests.Dump(SqliteFile(file)));
    }

    [Fact]
    public async Task A_folder_that_cannot_be_written_shows_the_error()
    {
        TestLibrary.Create();
        // Root may write anywhere, but not below a regular file.
        var file = Path.Combine(AppSettings.Folder, "not-a-folder");
        File.WriteAllText(file, "");
        // No directory can be created below a regular file, so the backup to this path has to
        // fail.
        var vm = new SettingsViewModel { BackupFolderPath = Path.Combine(file, "sub") };

        await vm.ConfirmBackupDialogCommand.ExecuteAsync(null);

        Assert.True(vm.BackupFailed);
        Assert.Contains(file, vm.BackupMessage);
    }
}
