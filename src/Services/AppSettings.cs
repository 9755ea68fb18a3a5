/*
 * Groups the program's settings into one class per section and stores them as a single indented
 * JSON file, with enums written by name. Load gives the defaults when the file is absent or holds
 * JSON null, Save creates the folder before writing, and Clone makes a deep copy by a round trip
 * through the same serializer. SqlitePath and BackupFolder fall back to paths under Folder when
 * their settings are empty.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using BookDB.Models.Enums;

namespace BookDB.Desktop.Services;

public class GeneralSettings { public int LoanPeriodDays { get; set; } = 14; }

public class AppearanceSettings { public string Theme { get; set; } = "System"; }

public class BrowseSettings
{
    public bool ShowThumbnail { get; set; }
    public bool ShowAuthors { get; set; } = true;
    public bool ShowSeries { get; set; } = true;
    public bool ShowPublisher { get; set; } = true;
    public bool ShowYear { get; set; } = true;
    public bool ShowFormat { get; set; } = true;
    public bool ShowRating { get; set; }
    public bool ShowStatus { get; set; }
    public bool ShowLoanedTo { get; set; }
    /// <summary>Column name (DataGridColumnEx.Name) to its display index and width.</summary>
    public Dictionary<string, ColumnState> Columns { get; set; } = [];
}

public class ColumnState { public int Index { get; set; } public double Width { get; set; } }

public class LookupSettings { public string BaseUrl { get; set; } = "https://openlibrary.org"; }

public class ImportSettings { public string ReaderwareToolPath { get; set; } = ""; }

public class AdvancedSettings { public string BackupFolder { get; set; } = ""; }

public class ApplicationAccessSettings { public bool AllowNetwork { get; set; } = true; }

public class DatabaseSettings
{
    public DatabaseBackend Backend { get; set; }
    public string SqlitePath { get; set; } = "";
    public string Host { get; set; } = "localhost";
    public int Port { get; set; }
    public string Name { get; set; } = "bookdb";
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string TlsMode { get; set; } = "Prefer";
}

/// <summary>The settings file, BookDB/settings.json in the user's application-data folder.</summary>
public class AppSettings
{
    /// <summary>
    /// Load, Save and Clone share these options, so a file is read back the way it was written; the
    /// converter writes Backend as "Sqlite" rather than 0.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>Where the settings file, the SQLite library and backups live by default.</summary>
    public static string Folder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "BookDB");

    /// <summary>
    /// Computed from Folder on each use, so changing Folder changes where Load and Save look.
    /// </summary>
    public static string FilePath => Path.Combine(Folder, "settings.json");

    public GeneralSettings General { get; set; } = new();
    public AppearanceSettings Appearance { get; set; } = new();
    public BrowseSettings Browse { get; set; } = new();
    public LookupSettings Lookup { get; set; } = new();
    public ImportSettings Import { get; set; } = new();
    public AdvancedSettings Advanced { get; set; } = new();
    public ApplicationAccessSettings ApplicationAccess { get; set; } = new();
    public DatabaseSettings Database { get; set; } = new();

    /// <summary>
    /// An empty setting gives library.db inside Folder; any other value is used as given.
    /// </summary>
    public string SqlitePath => string.IsNullOrEmpty(Database.SqlitePath)
        ? Path.Combine(Folder, "library.db") : Database.SqlitePath;

    /// <summary>
    /// An empty setting gives a Backups folder inside Folder.
    /// </summary>
    public string BackupFolder => string.IsNullOrEmpty(Advanced.BackupFolder)
        ? Path.Combine(Folder, "Backups") : Advanced.BackupFolder;

    /// <summary>
    /// Properties missing from the file keep their initializer defaults; invalid JSON throws
    /// instead of returning defaults.
    /// </summary>
    public static AppSettings Load() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Json) ?? new()
        : new();

    public void Save()
    {
        // The folder is created first, because WriteAllText fails when the directory does not
        // exist.
        Directory.CreateDirectory(Folder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Json));
    }

    /// <summary>A deep copy, so a dialog can edit and drop its changes.</summary>
    public AppSettings Clone() => JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(this, Json), Json)!;
}
