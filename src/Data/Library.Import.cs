using BookDB.Models;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Data;

public sealed record ImportResult(int Imported, int Skipped, int Failed);

public partial class Library
{
    /// <summary>Hyphens and spaces dropped, so "978-0-26..." and "978026..." are the same book.</summary>
    public static string NormalizeIsbn(string isbn) => isbn.Replace("-", "").Replace(" ", "").ToUpperInvariant();

    public HashSet<string> GetIsbns()
    {
        using var c = Db.Open();
        return c.Query<string>("SELECT isbn FROM books WHERE isbn IS NOT NULL").Select(NormalizeIsbn).ToHashSet();
    }

    /// <summary>
    /// Stores the rows as books in one transaction. A row whose ISBN the library (or an earlier row) has is skipped;
    /// one without a title or with a year or rating that isn't a number (rating 0-5) fails and is left out.
    /// </summary>
    public ImportResult ImportBooks(IEnumerable<IReadOnlyDictionary<SearchField, string>> rows)
    {
        var known = GetIsbns();
        int imported = 0, skipped = 0, failed = 0;
        using var c = Db.Open();
        using var tx = c.BeginTransaction();
        foreach (var row in rows)
        {
            string? Get(SearchField f) => row.TryGetValue(f, out var v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;
            int? Number(SearchField f) => int.TryParse(Get(f), out var n) ? n : null;
            var isbn = Get(SearchField.Isbn);
            if (Get(SearchField.Title) is not { } title || title.Length > 500 || isbn?.Length > 20
                || Get(SearchField.Year) != null && Number(SearchField.Year) == null
                || Get(SearchField.Rating) != null && Number(SearchField.Rating) is not (>= 0 and <= 5))
            {
                failed++;
                continue;
            }
            if (isbn != null && !known.Add(NormalizeIsbn(isbn)))
            {
                skipped++;
                continue;
            }
            var book = new Book
            {
                Title = title, Isbn = isbn, Year = Number(SearchField.Year), Rating = Number(SearchField.Rating) ?? 0,
                Keywords = Get(SearchField.Keywords), Comments = Get(SearchField.Comments),
                Authors = (Get(SearchField.Author) ?? "").Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => new Person { DisplayName = a }).ToList()
            };
            // The lookup fields share their names with LookupKind and with the book's {Kind}Id properties.
            foreach (var kind in Enum.GetValues<LookupKind>())
                if (Enum.TryParse<SearchField>(kind.ToString(), out var field) && Get(field) is { } name)
                    typeof(Book).GetProperty(kind + "Id")!.SetValue(book, GetOrCreateLookup(c, kind, name, tx));
            SaveBook(c, book, tx);
            imported++;
        }
        tx.Commit();
        return new(imported, skipped, failed);
    }
}
