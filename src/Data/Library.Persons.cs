using System.Globalization;
using System.Text.RegularExpressions;
using BookDB.Models;
using Dapper;

namespace BookDB.Desktop.Data;

public partial class Library
{
    public Dictionary<long, int> CountBooksByPerson()
    {
        using var c = Db.Open();
        return c.Query<(long Id, long Count)>("SELECT person_id, COUNT(*) FROM book_authors GROUP BY person_id")
            .ToDictionary(r => r.Id, r => (int)r.Count);
    }

    /// <summary>Inserts (Id 0) or renames the person; the bio is stored apart by SavePersonBio.</summary>
    public void SavePerson(Person p)
    {
        using var c = Db.Open();
        if (p.Id == 0)
            p.Id = Db.Insert(c, "INSERT INTO persons (display_name, sort_name) VALUES (@DisplayName, @SortName)", p);
        else
            c.Execute("UPDATE persons SET display_name = @DisplayName, sort_name = @SortName WHERE id = @Id", p);
    }

    public void SavePersonBio(Person p)
    {
        using var c = Db.Open();
        c.Execute("UPDATE persons SET bio = @Bio, born = @Born, birthplace = @Birthplace, died = @Died, death_place = @DeathPlace, " +
            "website = @Website WHERE id = @Id", p);
    }

    /// <summary>Deletes the person; false (and nothing deleted) while books or loans still name them.</summary>
    public bool DeletePerson(long id)
    {
        using var c = Db.Open();
        if (c.ExecuteScalar<long>("SELECT (SELECT COUNT(*) FROM book_authors WHERE person_id = @id) + " +
                "(SELECT COUNT(*) FROM loans WHERE person_id = @id)", new { id }) > 0)
            return false;
        c.Execute("DELETE FROM ignored_proposals WHERE person_id = @id", new { id });
        c.Execute("DELETE FROM persons WHERE id = @id", new { id });
        return true;
    }

    /// <summary>Moves the source's book links and loans to the target and deletes the source.</summary>
    public void MergePersons(long source, long target)
    {
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        // A book that already names the target keeps only the target's link (book_authors' key is book and person).
        var shared = c.Query<long>("SELECT book_id FROM book_authors WHERE person_id = @target", new { target }, tx).ToArray();
        c.Execute("DELETE FROM book_authors WHERE person_id = @source AND " + Db.In("book_id", "shared"), new { source, shared }, tx);
        foreach (var table in new[] { "book_authors", "loans" })
            c.Execute($"UPDATE {table} SET person_id = @target WHERE person_id = @source", new { source, target }, tx);
        c.Execute("DELETE FROM ignored_proposals WHERE person_id = @source", new { source }, tx);
        c.Execute("DELETE FROM persons WHERE id = @source", new { source }, tx);
        tx.Commit();
    }

    public List<(long Id, long PersonId, string Kind, string Content)> GetIgnoredProposals()
    {
        using var c = Db.Open();
        return c.Query<(long, long, string, string)>("SELECT id, person_id, kind, content FROM ignored_proposals ORDER BY id").ToList();
    }

    public void IgnoreProposal(long personId, string kind, string content)
    {
        using var c = Db.Open();
        c.Execute("INSERT INTO ignored_proposals (person_id, kind, content) VALUES (@personId, @kind, @content)", new { personId, kind, content });
    }

    public void UnignoreProposal(long id)
    {
        using var c = Db.Open();
        c.Execute("DELETE FROM ignored_proposals WHERE id = @id", new { id });
    }

    /// <summary>A tidier display name and the rule behind it (NameOrder, else Capitals, else Spaces), or null when tidy.</summary>
    public static (string Kind, string Name)? TidyName(string name)
    {
        var tidy = string.Join(' ', name.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        var kind = tidy == name ? null : "Spaces";
        // Only a name with capitals and no small letters: scripts without case (Chinese, Japanese) are left alone.
        if (tidy.Any(char.IsUpper) && !tidy.Any(char.IsLower))
            (tidy, kind) = (CultureInfo.InvariantCulture.TextInfo.ToTitleCase(tidy.ToLowerInvariant()), "Capitals");
        // "King, Jr." is a suffix, not a first name.
        if (tidy.Split(',', StringSplitOptions.TrimEntries) is [{ Length: > 0 } last, { Length: > 0 } first]
            && !Regex.IsMatch(first, @"^(jr|sr|[ivx]+)\.?$", RegexOptions.IgnoreCase))
            (tidy, kind) = ($"{first} {last}", "NameOrder");
        return kind == null ? null : (kind, tidy);
    }

    /// <summary>The name's words with case, punctuation and order ignored: equal keys suggest one person.</summary>
    public static string NameKey(string name) =>
        string.Join(' ', new string(name.ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) ? ch : ' ').ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries).Order());
}
