namespace BookDB.Models.Enums;

public enum SearchField
{
    Title, Author, Publisher, Series, Isbn, Keywords, Comments, Category, Format, Language, Rating, Status, Location, Owner, Year
}

public enum SearchOperator
{
    Contains, NotContains, Equals, NotEquals, StartsWith, EndsWith, IsEmpty, IsNotEmpty
}

/// <summary>The lookup fields a book has; each is a column <c>{kind}_id</c> on books.</summary>
public enum LookupKind
{
    Publisher, Series, Category, Format, Language, Status, Location, Owner, Collection
}

public enum CoverType
{
    Unknown, Hardcover, Paperback, Ebook, Audiobook
}

public enum DatabaseBackend
{
    Sqlite, PostgreSql, MySql
}
