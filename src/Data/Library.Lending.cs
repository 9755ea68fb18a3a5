using BookDB.Desktop.Services;
using BookDB.Models;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Data;

// Bulk edit, move to collection, loans and recatalog.
public partial class Library
{
    private static string Today => DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>Sets one lookup field ({kind}_id) on the books, in one statement.</summary>
    public void SetLookup(IReadOnlyCollection<long> ids, LookupKind kind, long? itemId)
    {
        using var c = Db.Open();
        c.Execute($"UPDATE books SET {kind.ToString().ToLowerInvariant()}_id = @itemId WHERE {Db.In("id", "ids")}", new { itemId, ids = ids.ToArray() });
    }

    /// <summary>Opens a loan to the borrower (created when new) for each book that has no open loan.</summary>
    public void CheckOut(IReadOnlyCollection<long> ids, string borrower, DateTime due)
    {
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        var person = GetOrCreatePerson(c, borrower, tx);
        c.Execute("INSERT INTO loans (book_id, person_id, loaned_on, due_on) SELECT @book, @person, @today, @due WHERE NOT EXISTS " +
            "(SELECT 1 FROM loans WHERE book_id = @book AND returned_on IS NULL)",
            ids.Select(book => new { book, person, today = Today, due = due.ToString("yyyy-MM-dd") }), tx);
        tx.Commit();
    }

    public void CheckIn(IReadOnlyCollection<long> ids)
    {
        using var c = Db.Open();
        c.Execute($"UPDATE loans SET returned_on = @today WHERE returned_on IS NULL AND {Db.In("book_id", "ids")}", new { today = Today, ids = ids.ToArray() });
    }

    /// <summary>Fills the book's empty title, year, publisher and authors from a lookup result.</summary>
    public void Recatalog(long id, BookLookupResult found)
    {
        var book = GetBook(id)!;
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        if (string.IsNullOrWhiteSpace(book.Title))
            book.Title = found.Title;
        book.Year ??= found.Year;
        if (book.PublisherId == null && found.Publisher != null)
            book.PublisherId = GetOrCreateLookup(c, LookupKind.Publisher, found.Publisher, tx);
        if (book.Authors.Count == 0)
            book.Authors = found.Authors.Select(a => new Person { DisplayName = a }).ToList();
        SaveBook(c, book, tx);
        tx.Commit();
    }
}
