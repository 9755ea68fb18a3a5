using System.Globalization;
using BookDB.Models.Enums;
using CsvHelper;
using Dapper;
using Microsoft.Data.Sqlite;

namespace BookDB.Desktop.Data;

/// <summary>Dated backups of a library: a SQLite file, or a folder with one CSV file per table.</summary>
public static class LibraryBackup
{
    /// <summary>Writes the backup into the folder and returns the file or folder it made.</summary>
    public static string Write(Database db, string folder, bool csv)
    {
        var name = Path.Combine(folder, $"library-{DateTime.Now:yyyy-MM-dd-HHmmss}");
        Directory.CreateDirectory(csv ? name : folder);
        if (csv)
        {
            using var c = db.Open();
            foreach (var table in Database.Tables)
            {
                using var r = c.ExecuteReader($"SELECT * FROM {table} ORDER BY 1");
                using var csvFile = new CsvWriter(new StreamWriter(Path.Combine(name, table + ".csv")), CultureInfo.InvariantCulture);
                for (var i = 0; i < r.FieldCount; i++)
                    csvFile.WriteField(r.GetName(i));
                csvFile.NextRecord();
                while (r.Read())
                {
                    for (var i = 0; i < r.FieldCount; i++)
                        csvFile.WriteField(r.IsDBNull(i) ? null : r.GetValue(i));
                    csvFile.NextRecord();
                }
            }
            return name;
        }
        var file = name + ".db";
        var target = new Database(DatabaseBackend.Sqlite, new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ConnectionString);
        if (db.Backend == DatabaseBackend.Sqlite)
        {
            using var source = (SqliteConnection)db.Open();
            using var copy = (SqliteConnection)target.Open();
            source.BackupDatabase(copy);
        }
        else
        {
            // A server library has no file to copy: its rows go into a new SQLite library.
            target.EnsureSchema();
            LibraryCopy.Run(db, target, _ => { });
        }
        return file;
    }
}
