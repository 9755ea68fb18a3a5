using BookDB.Models;
using Dapper;

namespace BookDB.Desktop.Data;

public partial class Library
{
    /// <summary>Every lookup item of every kind, in one query for the book editor.</summary>
    public ILookup<string, LookupItem> GetAllLookups()
    {
        using var c = Db.Open();
        return c.Query<LookupItem>("SELECT id, kind, name FROM lookup_items ORDER BY LOWER(name)").ToLookup(i => i.Kind);
    }
}
