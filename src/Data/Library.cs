/*
 * Builds the book list's count and its paged rows from one shared FROM clause and a WHERE clause
 * made from a BookQuery, then fills in each page's author names with a second query. Each public
 * method opens its own connection through Db.Open. The overloads that take a connection and a
 * transaction let CheckOut and Recatalog find or create people and lookup items, and save a book,
 * inside their own transaction.
 */
using System.Data.Common;
using BookDB.Models;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Data;

/// <summary>What the book list shows: quick search text, an author, or advanced conditions, and the sort.</summary>
public sealed record BookQuery(
    string? Text = null,
    long? AuthorId = null,
    IReadOnlyList<(SearchField Field, SearchOperator Operator, string Value)>? Conditions = null,
    bool MatchAny = false,
    string? SortMember = null,
    bool Descending = false);

/// <summary>One book as the list shows it.</summary>
public sealed class BookRowData
{
    public long Id { get; set; }
    public string Title { get; set; } = "";
    public string? Isbn { get; set; }
    public int? Year { get; set; }
    public int Rating { get; set; }
    public CoverType CoverType { get; set; }
    public string? CoverPath { get; set; }
    public long? CollectionId { get; set; }
    public string? PublisherName { get; set; }
    public string? SeriesName { get; set; }
    public string? FormatName { get; set; }
    public string? StatusName { get; set; }
    /// <summary>
    /// Null when the book has no open loan, because RowsFrom LEFT JOINs only loans whose
    /// returned_on is NULL; DueOn comes from the same loan.
    /// </summary>
    public string? LoanedToName { get; set; }
    public string? DueOn { get; set; }
    /// <summary>
    /// The row query leaves this empty; LoadRows then fills it with display names joined by "; " in
    /// sort_order.
    /// </summary>
    public string AuthorNames { get; set; } = "";
}

/// <summary>The library's queries and changes, on whichever backend the database is.</summary>
public partial class Library(Database db)
{
    /// <summary>
    /// Where refers to the se and pu aliases, so its clause works only when appended to this text;
    /// CountBooks and LoadRows share it so the count matches the pages.
    /// </summary>
    private const string RowsFrom = """
         FROM books b
         LEFT JOIN lookup_items pu ON pu.id = b.publisher_id
         LEFT JOIN lookup_items se ON se.id = b.series_id
         LEFT JOIN lookup_items fo ON fo.id = b.format_id
         LEFT JOIN lookup_items st ON st.id = b.status_id
         LEFT JOIN loans l ON l.book_id = b.id AND l.returned_on IS NULL
         LEFT JOIN persons lp ON lp.id = l.person_id
        """;

    /// <summary>
    /// SaveBook numbers links from 0, so this is the first listed author's sort name; a book with
    /// no authors gets NULL and sorts after the rest.
    /// </summary>
    private const string FirstAuthor =
        "(SELECT MIN(LOWER(p.sort_name)) FROM book_authors ba JOIN persons p ON p.id = ba.person_id WHERE ba.book_id = b.id AND ba.sort_order = 0)";

    /// <summary>Sort expressions by the grid column's SortMemberPath.</summary>
    private static readonly Dictionary<string, string> SortColumns = new()
    {
        ["Title"] = "LOWER(b.title)",
        ["AuthorDisplay"] = FirstAuthor,
        ["SeriesDisplay"] = "LOWER(se.name)",
        ["PublisherName"] = "LOWER(pu.name)",
        ["Year"] = "b.year",
        ["FormatName"] = "LOWER(fo.name)",
        ["LoanedToName"] = "LOWER(lp.display_name)",
    };

    public Database Db { get; } = db;

    public int CountBooks(BookQuery q)
    {
        var p = new DynamicParameters();
        using var c = Db.Open();
        return c.ExecuteScalar<int>("SELECT COUNT(*)" + RowsFrom + Where(q, p), p);
    }

    public List<BookRowData> LoadRows(BookQuery q, int offset, int limit)
    {
        var p = new DynamicParameters();
        p.Add("offset", offset);
        p.Add("limit", limit);
        // Only expressions taken from SortColumns are put into the SQL; a null or unknown member
        // sorts by lower-cased title.
        var sort = q.SortMember is { } m && SortColumns.TryGetValue(m, out var e) ? e : "LOWER(b.title)";
        // DESC applies only to the sort expression, and the trailing b.id puts ties in a fixed
        // order, so consecutive LIMIT/OFFSET pages neither repeat nor skip a book.
        var dir = q.Descending ? " DESC" : "";
        // NULLs go last in both directions, the same on every backend.
        var sql = $"""
            SELECT b.id, b.title, b.isbn, b.year, b.rating, b.cover_type, b.cover_path, b.collection_id,
                   pu.name AS publisher_name, se.name AS series_name, fo.name AS format_name, st.name AS status_name,
                   lp.display_name AS loaned_to_name, l.due_on
            {RowsFrom}{Where(q, p)}
             ORDER BY CASE WHEN {sort} IS NULL THEN 1 ELSE 0 END, {sort}{dir}, b.id
             LIMIT @limit OFFSET @offset
            """;
        using var c = Db.Open();
        var rows = c.Query<BookRowData>(sql, p).ToList();
        // An empty page returns before the author query, which would otherwise get an empty id
        // list.
        if (rows.Count == 0)
            return rows;
        // One query fetches the authors for the whole page; ordering by book and then sort_order
        // keeps each lookup group in author order.
        var authors = c.Query<(long BookId, string Name)>(
            "SELECT ba.book_id, p.display_name FROM book_authors ba JOIN persons p ON p.id = ba.person_id WHERE " + Db.In("ba.book_id", "ids") + " ORDER BY ba.book_id, ba.sort_order",
            new { ids = rows.Select(r => r.Id).ToArray() }).ToLookup(a => a.BookId, a => a.Name);
        foreach (var r in rows)
            r.AuthorNames = string.Join("; ", authors[r.Id]);
        return rows;
    }

    /// <summary>
    /// Each filter adds its own parameters to p (q, author, cond0, cond1...) and the filters are
    /// joined with AND; with no filters the result is "", otherwise it starts with a space so it
    /// can be appended to RowsFrom.
    /// </summary>
    private static string Where(BookQuery q, DynamicParameters p)
    {
        var all = new List<string>();
        if (!string.IsNullOrWhiteSpace(q.Text))
        {
            // Text " Tolkien " becomes @q = "%tolkien%", which is matched against the lower-cased
            // title, ISBN, series, publisher and author names.
            p.Add("q", "%" + q.Text.Trim().ToLowerInvariant() + "%");
            all.Add("""
                (LOWER(b.title) LIKE @q OR LOWER(b.isbn) LIKE @q OR LOWER(se.name) LIKE @q OR LOWER(pu.name) LIKE @q
                 OR EXISTS (SELECT 1 FROM book_authors ba JOIN persons p ON p.id = ba.person_id
                            WHERE ba.book_id = b.id AND LOWER(p.display_name) LIKE @q))
                """);
        }
        if (q.AuthorId is { } author)
        {
            p.Add("author", author);
            all.Add("EXISTS (SELECT 1 FROM book_authors ba WHERE ba.book_id = b.id AND ba.person_id = @author)");
        }
        if (ConditionsSql(q, p) is { } conditions)
            all.Add(conditions);
        return all.Count == 0 ? "" : " WHERE " + string.Join(" AND ", all);
    }

    public List<LookupItem> GetLookups(LookupKind kind)
    {
        using var c = Db.Open();
        return c.Query<LookupItem>("SELECT id, kind, name FROM lookup_items WHERE kind = @kind ORDER BY LOWER(name)",
            new { kind = kind.ToString() }).ToList();
    }

    /// <summary>The item of that kind and name (any case), created when there is none.</summary>
    public long GetOrCreateLookup(DbConnection c, LookupKind kind, string name, DbTransaction? tx = null) =>
        c.ExecuteScalar<long?>("SELECT MIN(id) FROM lookup_items WHERE kind = @kind AND LOWER(name) = LOWER(@name)",
            new { kind = kind.ToString(), name = name.Trim() }, tx)
        ?? Db.Insert(c, "INSERT INTO lookup_items (kind, name) VALUES (@kind, @name)", new { kind = kind.ToString(), name = name.Trim() }, tx);

    /// <summary>The person of that display name (any case), created with a "Last, First" sort name when there is none.</summary>
    public long GetOrCreatePerson(DbConnection c, string displayName, DbTransaction? tx = null)
    {
        // The match is on the trimmed name, ignoring case; MIN(id) picks the oldest of several
        // matches, and yields NULL when there is none, which falls through to the insert.
        var name = displayName.Trim();
        return c.ExecuteScalar<long?>("SELECT MIN(id) FROM persons WHERE LOWER(display_name) = LOWER(@name)", new { name }, tx)
            ?? Db.Insert(c, "INSERT INTO persons (display_name, sort_name) VALUES (@name, @sort)", new { name, sort = SortNameFor(name) }, tx);
    }

    /// <summary>"Last, First" from a display name; a name that already has a comma, or a single word, stays as it is.</summary>
    public static string SortNameFor(string displayName)
    {
        var name = string.Join(' ', displayName.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        var last = name.LastIndexOf(' ');
        // Runs of spaces collapse first, then the last word moves to the front: "Ursula  K. Le
        // Guin" gives "Guin, Ursula K. Le", while "Plato" and "Le Guin, Ursula" come back
        // unchanged.
        return name.Contains(',') || last < 0 ? name : $"{name[(last + 1)..]}, {name[..last]}";
    }

    public List<Person> GetPersons()
    {
        using var c = Db.Open();
        return c.Query<Person>("SELECT * FROM persons ORDER BY LOWER(sort_name)").ToList();
    }

    public Book? GetBook(long id)
    {
        using var c = Db.Open();
        var book = c.QuerySingleOrDefault<Book>("SELECT * FROM books WHERE id = @id", new { id });
        if (book != null)
            book.Authors = c.Query<Person>(
                "SELECT p.* FROM book_authors ba JOIN persons p ON p.id = ba.person_id WHERE ba.book_id = @id ORDER BY ba.sort_order",
                new { id }).ToList();
        return book;
    }

    private const string BookColumns = "title, isbn, year, rating, keywords, comments, cover_type, cover_path, publisher_id, series_id, " +
        "category_id, format_id, language_id, status_id, location_id, owner_id, collection_id";

    private const string BookValues = "@Title, @Isbn, @Year, @Rating, @Keywords, @Comments, @CoverType, @CoverPath, @PublisherId, @SeriesId, " +
        "@CategoryId, @FormatId, @LanguageId, @StatusId, @LocationId, @OwnerId, @CollectionId";

    /// <summary>Inserts (Id 0) or updates the book and its authors in order; an author with Id 0 is found or created by name.</summary>
    public long SaveBook(Book book)
    {
        // The book row and its author links commit together or not at all.
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        var id = SaveBook(c, book, tx);
        tx.Commit();
        return id;
    }

    /// <summary>
    /// Callers supply the connection and transaction so that their own changes, such as Recatalog
    /// creating a publisher, commit together with the book.
    /// </summary>
    public long SaveBook(DbConnection c, Book book, DbTransaction tx)
    {
        if (book.Id == 0)
            book.Id = Db.Insert(c, $"INSERT INTO books ({BookColumns}) VALUES ({BookValues})", book, tx);
        else
            c.Execute("UPDATE books SET " + string.Join(", ", BookColumns.Split(", ").Zip(BookValues.Split(", "), (col, v) => $"{col} = {v}")) +
                " WHERE id = @Id", book, tx);
        // The links are rebuilt on every save: all are deleted, then reinserted in list order.
        c.Execute("DELETE FROM book_authors WHERE book_id = @Id", book, tx);
        var order = 0;
        // Unsaved authors are deduplicated by trimmed lower-case name and saved ones by id, so
        // "Ann Lee" and " ann lee", both with Id 0, become one person.
        foreach (var author in book.Authors.DistinctBy(a => a.Id == 0 ? a.DisplayName.Trim().ToLowerInvariant() : a.Id.ToString()))
        {
            var personId = author.Id != 0 ? author.Id : GetOrCreatePerson(c, author.DisplayName, tx);
            // NOT EXISTS skips a new name that resolved to a person already linked to this book;
            // order still advances, so sort_order can have gaps but keeps the list's order.
            c.Execute("INSERT INTO book_authors (book_id, person_id, sort_order) SELECT @book, @personId, @order WHERE NOT EXISTS " +
                "(SELECT 1 FROM book_authors WHERE book_id = @book AND person_id = @personId)", new { book = book.Id, personId, order = order++ }, tx);
        }
        return book.Id;
    }

    /// <summary>Deletes the books with their author links and loans.</summary>
    public void DeleteBooks(IReadOnlyCollection<long> ids)
    {
        // Author links and loans are deleted before the books they point to, all in one
        // transaction.
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        foreach (var table in new[] { "book_authors", "loans" })
            c.Execute($"DELETE FROM {table} WHERE {Db.In("book_id", "ids")}", new { ids = ids.ToArray() }, tx);
        c.Execute("DELETE FROM books WHERE " + Db.In("id", "ids"), new { ids = ids.ToArray() }, tx);
        tx.Commit();
    }
}
