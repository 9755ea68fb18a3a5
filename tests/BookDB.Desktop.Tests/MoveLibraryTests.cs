/*
 * Tests for moving a library between SQLite, PostgreSQL and MySQL through MoveLibraryViewModel.
 * Fill seeds books, persons, a loan and an ignored proposal. Target points the view model at a
 * test server with TLS disabled. Dump turns each table into comparable text so source and target
 * can be checked as equal. The tests cover a move started from the settings window, a
 * server-to-server move, the acknowledgement needed to overwrite a target that holds data, and a
 * failed move that must leave the target empty and the active backend unchanged.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Tests;

public class MoveLibraryTests
{
    /// <summary>Every table's rows as text in id order, so libraries on different backends compare.</summary>
    internal static List<string> Dump(Database db)
    {
        using var c = db.Open();
        // ORDER BY 1, 2 sorts on the first two columns so rows line up across backends. Invariant
        // culture keeps number formatting independent of locale. Each line starts with the table
        // name and a colon.
        return Database.Tables.SelectMany(t => c.Query($"SELECT * FROM {t} ORDER BY 1, 2").Select(r =>
            t + ":" + string.Join("|", ((IDictionary<string, object>)r).Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))))).ToList();
    }

    private static void Fill(Library library)
    {
        // AddBook returns the new book's id, which the loan below refers to.
        var book = library.AddBook("Dune", "Frank Herbert", "9780441013593", 1965, "Ace", "Dune");
        library.AddBook("Good Omens", "Terry Pratchett; Neil Gaiman", year: 1990);
        using var c = library.Db.Open();
        // The loan and the ignored proposal both point at the person with the smallest id.
        var person = c.ExecuteScalar<long>("SELECT MIN(id) FROM persons");
        c.Execute("INSERT INTO loans (book_id, person_id, loaned_on, due_on) VALUES (@book, @person, '2026-11-01', '2026-11-15')", new { book, person });
        c.Execute("INSERT INTO ignored_proposals (person_id, kind, content) VALUES (@person, 'Born', '1920')", new { person });
    }

    private static void Target(MoveLibraryViewModel vm, DatabaseBackend backend)
    {
        var s = new DatabaseSettings();
        TestLibrary.UseServerSettings(s, backend);
        (vm.TargetIsSqlite, vm.TargetIsPostgres, vm.TargetIsMySql) = (false, backend == DatabaseBackend.PostgreSql, backend == DatabaseBackend.MySql);
        (vm.Host, vm.Port, vm.DatabaseName, vm.Username, vm.Password) = (s.Host, s.Port.ToString(), s.Name, s.Username, s.Password);
        // Picks the Disable entry among the offered modes; First throws if it is not offered.
        vm.SelectedSslMode = ((IEnumerable<TlsModeOption>)vm.AvailableSslModes!).First(m => m.Mode == TlsMode.Disable);
    }

    [AvaloniaFact]
    public async Task SQLite_to_PostgreSQL_from_settings_copies_every_table_and_a_save_keeps_the_switch()
    {
        var library = TestLibrary.Create();
        Fill(library);
        var pg = TestLibrary.Server(DatabaseBackend.PostgreSql);
        var settings = new SettingsViewModel();
        MoveLibraryViewModel vm = null!;
        // Drive runs when the move dialog opens. It asks for the active backend to be switched,
        // targets PostgreSQL, runs the move, and closes the window even if the move throws.
        Dialogs.Opened += Drive;
        try { await settings.OpenMoveLibraryCommand.ExecuteAsync(null); }
        finally { Dialogs.Opened -= Drive; }
        // This save must keep the switch to PostgreSQL, although the settings view model was
        // created while SQLite was active.
        settings.SaveCommand.Execute(null);

        Assert.All(Database.Tables, t => Assert.Contains(t + ":", vm.LogText));
        var saved = AppSettings.Load().Database;
        Assert.Equal(DatabaseBackend.PostgreSql, saved.Backend);
        var copy = Database.FromSettings(saved, "");
        Assert.Equal(Dump(library.Db), Dump(copy));
        // The identity sequences continue after the copied ids.
        Assert.Equal(3, new Library(copy).AddBook("Emma"));

        void Drive(Window window) => Dispatcher.UIThread.Post(async () =>
        {
            vm = (MoveLibraryViewModel)window.DataContext!;
            vm.SwitchActiveWhenDone = true;
            Target(vm, DatabaseBackend.PostgreSql);
            try { await vm.MoveCommand.ExecuteAsync(null); }
            finally { window.Close(); }
        });
    }

    [AvaloniaFact]
    public async Task PostgreSQL_to_MariaDB_copies_every_table()
    {
        TestLibrary.Create();
        // Makes the PostgreSQL test server the active library, so the move's source is PostgreSQL.
        TestLibrary.UseServerSettings(AppServices.Settings.Database, DatabaseBackend.PostgreSql);
        var pg = TestLibrary.Server(DatabaseBackend.PostgreSql);
        pg.EnsureSchema();
        Fill(AppServices.Library = new Library(pg));
        var mariaDb = TestLibrary.Server(DatabaseBackend.MySql);
        var vm = new MoveLibraryViewModel();
        // The source's own backend is not offered as a target; the other two are.
        Assert.False(vm.ShowPostgresTargetOption);
        Assert.True(vm.ShowSqliteTargetOption && vm.ShowMySqlTargetOption);
        Target(vm, DatabaseBackend.MySql);

        await vm.MoveCommand.ExecuteAsync(null);

        Assert.Equal(Dump(pg), Dump(mariaDb));
        // Without SwitchActiveWhenDone the active backend stays PostgreSQL.
        Assert.Equal(DatabaseBackend.PostgreSql, AppServices.Settings.Database.Backend);
    }

    [AvaloniaFact]
    public async Task A_target_with_data_is_replaced_only_when_acknowledged_and_server_targets_need_the_network()
    {
        var library = TestLibrary.Create();
        library.AddBook("Mine");
        var pg = TestLibrary.Server(DatabaseBackend.PostgreSql);
        pg.EnsureSchema();
        new Library(pg).AddBook("Theirs", "Someone Else");
        var vm = new MoveLibraryViewModel();
        // With a SQLite source, SQLite is hidden as a target.
        Assert.False(vm.ShowSqliteTargetOption);
        Target(vm, DatabaseBackend.PostgreSql);

        // The first move stops after checking the target: it holds one book and one person, so the
        // Theirs row survives.
        await vm.MoveCommand.ExecuteAsync(null);
        Assert.True(vm.TargetHasData);
        Assert.Contains("1 books and 1 persons", vm.TargetHasDataWarning);
        Assert.Contains(Dump(pg), r => r.Contains("Theirs"));

        // The acknowledgement is for the database checked: an edit to the target asks for it again.
        vm.AcknowledgeReplace = true;
        vm.DatabaseName += " ";
        await vm.MoveCommand.ExecuteAsync(null);
        Assert.Contains(Dump(pg), r => r.Contains("Theirs"));

        // Acknowledging again for the current target lets the move overwrite it, after which both
        // dumps match.
        vm.AcknowledgeReplace = true;
        await vm.MoveCommand.ExecuteAsync(null);
        Assert.Equal(Dump(library.Db), Dump(pg));

        // With network access off, neither server target is offered and the dialog allows no
        // interaction.
        AppServices.Settings.ApplicationAccess.AllowNetwork = false;
        vm = new MoveLibraryViewModel();
        Assert.False(vm.ShowPostgresTargetOption || vm.ShowMySqlTargetOption || vm.CanInteract);
    }

    [AvaloniaFact]
    public async Task A_failed_move_leaves_the_target_empty_and_the_active_backend_unchanged()
    {
        // Longer than books.title's VARCHAR(500): SQLite keeps it, PostgreSQL refuses it.
        TestLibrary.Create().AddBook(new string('x', 600), "Frank Herbert");
        var pg = TestLibrary.Server(DatabaseBackend.PostgreSql);
        var vm = new MoveLibraryViewModel { SwitchActiveWhenDone = true };
        Target(vm, DatabaseBackend.PostgreSql);
        // A wrong password makes the target check fail. Target is called again afterwards to
        // restore the correct password.
        vm.Password = "wrong";
        await vm.CheckTargetCommand.ExecuteAsync(null);
        Assert.True(vm.HasCheckError);

        Target(vm, DatabaseBackend.PostgreSql);
        // The over-long title makes the move fail. The assertions then require an empty target,
        // SQLite still active, and no settings file, even though SwitchActiveWhenDone was set.
        await vm.MoveCommand.ExecuteAsync(null);

        Assert.True(vm.HasFailure);
        Assert.Empty(Dump(pg));
        Assert.Equal(DatabaseBackend.Sqlite, AppServices.Settings.Database.Backend);
        Assert.False(File.Exists(AppSettings.FilePath));
    }
}
