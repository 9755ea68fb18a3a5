using Avalonia;
using Avalonia.Headless;
using BookDB.Desktop;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Models;
using BookDB.Models.Enums;
using Dapper;

[assembly: AvaloniaTestApplication(typeof(BookDB.Desktop.Tests.TestLibrary))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BookDB.Desktop.Tests;

/// <summary>A fresh library per test: its own settings folder and SQLite file, or a server test database emptied first.</summary>
public static class TestLibrary
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static string NewFolder() => Directory.CreateTempSubdirectory("bookdb-test-").FullName;

    /// <summary>Points the program at a new settings folder with a new SQLite library, as the start does.</summary>
    public static Library Create()
    {
        AppSettings.Folder = NewFolder();
        AppServices.Settings = new AppSettings();
        var db = Database.FromSettings(AppServices.Settings.Database, AppServices.Settings.SqlitePath);
        db.EnsureSchema();
        AppServices.Main = null;
        return AppServices.Library = new Library(db);
    }

    /// <summary>The PostgreSQL or MariaDB test database (tests/run.sh starts them), with every table dropped.</summary>
    public static Database Server(DatabaseBackend backend)
    {
        var cs = Environment.GetEnvironmentVariable(backend == DatabaseBackend.PostgreSql ? "BOOKDB_TEST_PG" : "BOOKDB_TEST_MYSQL")
            ?? throw new InvalidOperationException("Run the tests through tests/run.sh, which starts the test servers.");
        var db = new Database(backend, cs);
        using var c = db.Open();
        foreach (var table in Database.Tables)
            c.Execute($"DROP TABLE IF EXISTS {table}");
        return db;
    }

    /// <summary>Settings that point at the test server, for view models that read them.</summary>
    public static void UseServerSettings(DatabaseSettings s, DatabaseBackend backend)
    {
        var parts = (Environment.GetEnvironmentVariable(backend == DatabaseBackend.PostgreSql ? "BOOKDB_TEST_PG" : "BOOKDB_TEST_MYSQL") ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
        s.Backend = backend;
        s.Host = parts.GetValueOrDefault("Host") ?? parts["Server"];
        s.Port = int.Parse(parts["Port"]);
        s.Name = parts["Database"];
        s.Username = parts.GetValueOrDefault("Username") ?? parts["User ID"];
        s.Password = parts["Password"];
        s.TlsMode = "Disable";
    }

    /// <summary>Adds a book with authors and a publisher, the way the editor stores one.</summary>
    public static long AddBook(this Library library, string title, string? author = null, string? isbn = null, int? year = null,
        string? publisher = null, string? series = null)
    {
        using var c = library.Db.Open();
        var book = new Book
        {
            Title = title, Isbn = isbn, Year = year,
            PublisherId = publisher == null ? null : library.GetOrCreateLookup(c, LookupKind.Publisher, publisher),
            SeriesId = series == null ? null : library.GetOrCreateLookup(c, LookupKind.Series, series),
            Authors = author == null ? [] : author.Split(';').Select(a => new Person { DisplayName = a.Trim() }).ToList()
        };
        return library.SaveBook(book);
    }
}

public static class LookupStub
{
    /// <summary>Runs the test with stubs/LookupServer (built by tests/run.sh) answering on a free port, the Lookup settings pointing at it.</summary>
    public static async Task Run(Func<Task> test, [System.Runtime.CompilerServices.CallerFilePath] string here = "")
    {
        var stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here)!, "../../stubs/LookupServer"));
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet",
            [Path.Combine(stubs, "bin/Debug/net10.0/LookupServer.dll"), Path.Combine(stubs, "catalogue.json"), port.ToString()]) { RedirectStandardOutput = true })!;
        while (server.StandardOutput.ReadLine() is { } line && !line.StartsWith("Listening")) { }
        AppServices.Settings.Lookup.BaseUrl = $"http://127.0.0.1:{port}";
        try { await test(); }
        finally { server.Kill(); }
    }
}
