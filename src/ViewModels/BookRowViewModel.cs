/*
 * Wraps one row of library data for the book grid and turns its raw values into the texts, brushes
 * and flags the columns bind to.
 */
using Avalonia.Media;
using BookDB.Desktop.Data;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BookDB.Desktop.ViewModels;

/// <summary>One row of the book list.</summary>
public partial class BookRowViewModel(BookRowData data) : ObservableObject
{
    public BookRowData Data { get; } = data;
    public long Id => Data.Id;
    public string Title => Data.Title;
    public string? Isbn => Data.Isbn;
    public string AuthorDisplay => Data.AuthorNames;
    public string? SeriesDisplay => Data.SeriesName;
    public string? PublisherName => Data.PublisherName;
    public int? Year => Data.Year;
    public string? FormatName => Data.FormatName;
    public string RatingDisplay => Data.Rating.ToString();
    public string? LoanedToName => Data.LoanedToName;
    /// <summary>
    /// A borrower's name marks an open loan, which shows in place of the book's stored status.
    /// </summary>
    public string StatusText => Data.LoanedToName != null ? Localization.Resources.BookList_Status_OnLoan : Data.StatusName ?? "";
    public string ThumbnailBytes => Data.CoverPath ?? "";
    /// <summary>
    /// Unknown shows as an empty cell, and the badge below is transparent for it.
    /// </summary>
    public string CoverTypeName => Data.CoverType == CoverType.Unknown ? "" : Data.CoverType.ToString();

    /// <summary>
    /// Each of the four named cover types has its own badge colour; any other value gets
    /// Transparent.
    /// </summary>
    public IBrush CoverTypeBrush => Data.CoverType switch
    {
        CoverType.Hardcover => Brushes.SaddleBrown,
        CoverType.Paperback => Brushes.SteelBlue,
        CoverType.Ebook => Brushes.SeaGreen,
        CoverType.Audiobook => Brushes.MediumPurple,
        _ => Brushes.Transparent
    };

    public IBrush CoverTypeForeground => Brushes.White;

    /// <summary>An open loan whose due date has passed.</summary>
    public bool IsOverdue => Data.LoanedToName != null && Data.DueOn != null
        && string.CompareOrdinal(Data.DueOn, DateTime.Today.ToString("yyyy-MM-dd")) < 0;
}
