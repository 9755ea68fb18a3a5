/*
 * Plain data classes that Library fills from query rows, and whose properties it binds as named
 * parameters such as @PublisherId.
 */
namespace BookDB.Models;

/// <summary>A named value of one lookup kind (publisher, series, location...).</summary>
public class LookupItem
{
    public long Id { get; set; }
    /// <summary>
    /// Holds a LookupKind name as text, for example "Series".
    /// </summary>
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
    public override string ToString() => Name;
}

public class Person
{
    /// <summary>
    /// 0 marks a person not yet stored: SavePerson inserts it, and SaveBook finds or creates such
    /// an author by name.
    /// </summary>
    public long Id { get; set; }
    public string DisplayName { get; set; } = "";
    public string SortName { get; set; } = "";
    public string? Bio { get; set; }
    public string? Born { get; set; }
    public string? Birthplace { get; set; }
    public string? Died { get; set; }
    public string? DeathPlace { get; set; }
    public string? Website { get; set; }
}

public class Book
{
    public long Id { get; set; }
    public string Title { get; set; } = "";
    public string? Isbn { get; set; }
    public int? Year { get; set; }
    public int Rating { get; set; }
    public string? Keywords { get; set; }
    public string? Comments { get; set; }
    public Enums.CoverType CoverType { get; set; }
    public string? CoverPath { get; set; }
    public long? PublisherId { get; set; }
    public long? SeriesId { get; set; }
    public long? CategoryId { get; set; }
    public long? FormatId { get; set; }
    public long? LanguageId { get; set; }
    public long? StatusId { get; set; }
    public long? LocationId { get; set; }
    public long? OwnerId { get; set; }
    public long? CollectionId { get; set; }
    /// <summary>
    /// The list order is the authors' order; SaveBook stores it as sort_order and GetBook reads it
    /// back in that order.
    /// </summary>
    public List<Person> Authors { get; set; } = [];
}

/// <summary>Dates are ISO yyyy-MM-dd strings, so they compare the same way on every backend.</summary>
public class Loan
{
    public long Id { get; set; }
    public long BookId { get; set; }
    public long PersonId { get; set; }
    public string LoanedOn { get; set; } = "";
    public string? DueOn { get; set; }
    /// <summary>
    /// An ISO date; it stays null while the loan is open.
    /// </summary>
    public string? ReturnedOn { get; set; }
}
