using System.Data.Common;
using BookDB.Desktop.Services;
using BookDB.Models.Enums;
using Dapper;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;

namespace BookDB.Desktop.Data;

/// <summary>TLS modes offered for server backends; each maps to the driver's own SSL mode.</summary>
public enum TlsMode { Disable, Prefer, Require, VerifyFull }

/// <summary>One library database on one backend. The few dialect differences live here.</summary>
public sealed class Database
{
    /// <summary>Every table, in an order that copies parents before the rows that point at them.</summary>
    public static readonly string[] Tables = ["persons", "lookup_items", "books", "book_authors", "loans", "ignored_proposals"];

    private const string Schema = """
        CREATE TABLE IF NOT EXISTS persons (id {id}, display_name VARCHAR(255) NOT NULL, sort_name VARCHAR(255) NOT NULL,
            bio TEXT, born VARCHAR(50), birthplace VARCHAR(255), died VARCHAR(50), death_place VARCHAR(255), website VARCHAR(255));
        CREATE TABLE IF NOT EXISTS lookup_items (id {id}, kind VARCHAR(20) NOT NULL, name VARCHAR(255) NOT NULL);
        CREATE TABLE IF NOT EXISTS books (id {id}, title VARCHAR(500) NOT NULL, isbn VARCHAR(20), year INTEGER,
            rating INTEGER NOT NULL DEFAULT 0, keywords TEXT, comments TEXT, cover_type INTEGER NOT NULL DEFAULT 0, cover_path TEXT,
            publisher_id BIGINT, series_id BIGINT, category_id BIGINT, format_id BIGINT, language_id BIGINT, status_id BIGINT,
            location_id BIGINT, owner_id BIGINT, collection_id BIGINT);
        CREATE TABLE IF NOT EXISTS book_authors (book_id BIGINT NOT NULL, person_id BIGINT NOT NULL, sort_order INTEGER NOT NULL,
            PRIMARY KEY (book_id, person_id));
        CREATE TABLE IF NOT EXISTS loans (id {id}, book_id BIGINT NOT NULL, person_id BIGINT NOT NULL, loaned_on VARCHAR(10) NOT NULL,
            due_on VARCHAR(10), returned_on VARCHAR(10));
        CREATE TABLE IF NOT EXISTS ignored_proposals (id {id}, person_id BIGINT NOT NULL, kind VARCHAR(50) NOT NULL, content VARCHAR(500) NOT NULL)
        """;

    static Database() => DefaultTypeMap.MatchNamesWithUnderscores = true;

    public Database(DatabaseBackend backend, string connectionString)
    {
        Backend = backend;
        ConnectionString = connectionString;
    }

    public DatabaseBackend Backend { get; }
    public string ConnectionString { get; }

    /// <summary>The SQLite file, or the server's host and database, as the user knows it.</summary>
    public string Description => Backend switch
    {
        DatabaseBackend.PostgreSql => new NpgsqlConnectionStringBuilder(ConnectionString) is var p
            ? $"PostgreSQL {p.Host}:{p.Port}/{p.Database}" : "",
        DatabaseBackend.MySql => new MySqlConnectionStringBuilder(ConnectionString) is var m
            ? $"MySQL/MariaDB {m.Server}:{m.Port}/{m.Database}" : "",
        _ => "SQLite " + new SqliteConnectionStringBuilder(ConnectionString).DataSource
    };

    public static Database FromSettings(DatabaseSettings s, string sqlitePath) => s.Backend switch
    {
        DatabaseBackend.PostgreSql => new(s.Backend, new NpgsqlConnectionStringBuilder
        {
            Host = s.Host, Port = s.Port > 0 ? s.Port : 5432, Database = s.Name, Username = s.Username,
            Password = s.Password, SslMode = PgSslMode(s.TlsMode), Timeout = 5
        }.ConnectionString),
        DatabaseBackend.MySql => new(s.Backend, new MySqlConnectionStringBuilder
        {
            Server = s.Host, Port = (uint)(s.Port > 0 ? s.Port : 3306), Database = s.Name, UserID = s.Username,
            Password = s.Password, SslMode = MySqlSslModeFor(s.TlsMode), ConnectionTimeout = 5
        }.ConnectionString),
        _ => new(s.Backend, new SqliteConnectionStringBuilder { DataSource = sqlitePath }.ConnectionString)
    };

    public static SslMode PgSslMode(string tls) => Enum.Parse<TlsMode>(tls) switch
    {
        TlsMode.Disable => SslMode.Disable,
        TlsMode.Require => SslMode.Require,
        TlsMode.VerifyFull => SslMode.VerifyFull,
        _ => SslMode.Prefer
    };

    public static MySqlSslMode MySqlSslModeFor(string tls) => Enum.Parse<TlsMode>(tls) switch
    {
        TlsMode.Disable => MySqlSslMode.None,
        TlsMode.Require => MySqlSslMode.Required,
        TlsMode.VerifyFull => MySqlSslMode.VerifyFull,
        _ => MySqlSslMode.Preferred
    };

    public DbConnection Open()
    {
        DbConnection c = Backend switch
        {
            DatabaseBackend.PostgreSql => new NpgsqlConnection(ConnectionString),
            DatabaseBackend.MySql => new MySqlConnection(ConnectionString),
            _ => new SqliteConnection(ConnectionString)
        };
        if (c is SqliteConnection s && Path.GetDirectoryName(Path.GetFullPath(s.DataSource)) is { } dir)
            Directory.CreateDirectory(dir);
        c.Open();
        // SQLite's own LOWER folds only ASCII; the queries compare it with the typed text lowered by .NET.
        (c as SqliteConnection)?.CreateFunction("lower", (string? v) => v?.ToLowerInvariant(), isDeterministic: true);
        return c;
    }

    /// <summary>Opens and closes a connection off the UI thread: the success text, or the driver's error.</summary>
    public async Task<(string Message, bool IsError)> TestConnectionAsync()
    {
        try
        {
            await Task.Run(() => Open().Dispose());
            return (string.Format(Desktop.Localization.Resources.Settings_Database_TestSuccess, Description), false);
        }
        catch (Exception e)
        {
            return (e.Message, true);
        }
    }

    /// <summary>Creates the tables that are missing; an existing library is left as it is.</summary>
    public void EnsureSchema()
    {
        var id = Backend switch
        {
            DatabaseBackend.PostgreSql => "BIGINT GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY",
            DatabaseBackend.MySql => "BIGINT AUTO_INCREMENT PRIMARY KEY",
            _ => "INTEGER PRIMARY KEY AUTOINCREMENT"
        };
        using var c = Open();
        foreach (var statement in Schema.Replace("{id}", id).Split(';'))
            c.Execute(statement);
    }

    /// <summary>"column IN @param" for a list parameter; Dapper hands Npgsql a real array, which PostgreSQL compares with ANY.</summary>
    public string In(string column, string param) =>
        Backend == DatabaseBackend.PostgreSql ? $"{column} = ANY(@{param})" : $"{column} IN @{param}";

    /// <summary>Runs an INSERT and returns the new row's id.</summary>
    public long Insert(DbConnection c, string sql, object? param, DbTransaction? tx = null) =>
        c.ExecuteScalar<long>(sql + (Backend == DatabaseBackend.MySql ? "; SELECT LAST_INSERT_ID()" : " RETURNING id"), param, tx);
}
