using System.Data.Common;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Data;

/// <summary>Copies a whole library between backends, keeping the ids; shared by the move and the backup's server fallback.</summary>
public static class LibraryCopy
{
    /// <summary>Replaces every table of the target (schema in place) with the source's rows, in one transaction on the target.</summary>
    public static void Run(Database source, Database target, Action<string> log)
    {
        using var s = source.Open();
        using var t = target.Open();
        using var tx = t.BeginTransaction();
        foreach (var table in Database.Tables)
            t.Execute($"DELETE FROM {table}", transaction: tx);
        foreach (var table in Database.Tables)
        {
            var count = 0;
            using (var r = s.ExecuteReader($"SELECT * FROM {table}"))
            {
                using var insert = t.CreateCommand();
                insert.Transaction = tx;
                var names = Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
                insert.CommandText = $"INSERT INTO {table} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select(n => "@" + n))})";
                foreach (var n in names)
                {
                    var p = insert.CreateParameter();
                    p.ParameterName = "@" + n;
                    insert.Parameters.Add(p);
                }
                while (r.Read())
                {
                    for (var i = 0; i < names.Length; i++)
                        insert.Parameters[i].Value = r.GetValue(i);
                    insert.ExecuteNonQuery();
                    count++;
                }
            }
            // Rows came with their ids, so PostgreSQL's identity sequences must move past them.
            if (target.Backend == DatabaseBackend.PostgreSql && table != "book_authors")
                t.Execute($"SELECT setval(pg_get_serial_sequence('{table}', 'id'), COALESCE(MAX(id), 0) + 1, false) FROM {table}", transaction: tx);
            log(string.Format(Localization.Resources.MoveLibrary_LogTable, table, count));
        }
        tx.Commit();
    }
}
