using System.Collections.ObjectModel;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>The main window's book list: a page at a time from the library, filtered and sorted in the database.</summary>
public partial class BookListViewModel : ObservableObject
{
    public const int PageSize = 100;

    private BookQuery _query = new();
    private int _matchCount;
    // Each reload takes a new number, so a slower earlier query cannot overwrite a newer one's rows.
    private int _generation;
    private AdvancedSearchViewModel? _advancedSearch;

    public ObservableCollection<BookRowViewModel> BookRows { get; } = [];

    /// <summary>The grid's selected rows, handed over by DataGridSelectionBehavior.</summary>
    public IReadOnlyList<BookRowViewModel> SelectedRows
    {
        get;
        set
        {
            field = value;
            OnSelectionChanged();
        }
    } = [];

    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private bool _isSearchActive;
    [ObservableProperty] private string _searchResultLabel = "";
    [ObservableProperty] private bool _isLoadingMore;
    [ObservableProperty] private bool _isEmptyState;
    [ObservableProperty] private bool _isListEmpty;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ThumbnailRowHeight))] private bool _showThumbnail;
    [ObservableProperty] private bool _showAuthors;
    [ObservableProperty] private bool _showSeries;
    [ObservableProperty] private bool _showPublisher;
    [ObservableProperty] private bool _showYear;
    [ObservableProperty] private bool _showFormat;
    [ObservableProperty] private bool _showRating;
    [ObservableProperty] private bool _showStatus;
    [ObservableProperty] private bool _showLoanedTo;

    public BookListViewModel() => ApplyBrowseSettings();

    /// <summary>Rows are taller while the cover column shows, so a cover fits.</summary>
    public double ThumbnailRowHeight => ShowThumbnail ? 60 : 32;

    /// <summary>The latest first-page load, for callers that wait for rows (the quick search starts one per keystroke).</summary>
    public Task Loading { get; private set; } = Task.CompletedTask;

    public string? SortMember => _query.SortMember;
    public bool SortDescending => _query.Descending;

    private static Library Library => AppServices.Library;

    /// <summary>Reads the column switches from the Browse settings.</summary>
    public void ApplyBrowseSettings()
    {
        var b = AppServices.Settings.Browse;
        (ShowThumbnail, ShowAuthors, ShowSeries, ShowPublisher, ShowYear) = (b.ShowThumbnail, b.ShowAuthors, b.ShowSeries, b.ShowPublisher, b.ShowYear);
        (ShowFormat, ShowRating, ShowStatus, ShowLoanedTo) = (b.ShowFormat, b.ShowRating, b.ShowStatus, b.ShowLoanedTo);
    }

    // RunQueryAsync shows its query's own text, which must not start the quick search again.
    partial void OnSearchTextChanged(string value)
    {
        if (value != (_query.Text ?? ""))
            _ = RunQueryAsync(new BookQuery(Text: value, SortMember: _query.SortMember, Descending: _query.Descending));
    }

    /// <summary>Loads the first page of the current query again, for example after books changed.</summary>
    public Task ReloadAsync() => RunQueryAsync(_query);

    /// <summary>Shows the books of a query other than the quick search (advanced search, one author).</summary>
    public Task RunQueryAsync(BookQuery query)
    {
        _query = query with { SortMember = _query.SortMember, Descending = _query.Descending };
        SearchText = query.Text ?? "";
        return Loading = LoadFirstPageAsync();
    }

    /// <summary>Sorts the whole library in the database, not only the loaded rows.</summary>
    public Task SortAsync(string member, bool descending)
    {
        _query = _query with { SortMember = member, Descending = descending };
        OnPropertyChanged(nameof(SortMember));
        OnPropertyChanged(nameof(SortDescending));
        return Loading = LoadFirstPageAsync();
    }

    private async Task LoadFirstPageAsync()
    {
        var generation = ++_generation;
        var query = _query;
        // Until this page is in, LoadMoreAsync must take neither the old query's count for this one (it would load this query
        // at the old offset) nor the grid's partial pages, as the grid loads a row per Add, for the end of the list.
        _matchCount = 0;
        var (total, matches, rows) = await Task.Run(() =>
            (Library.CountBooks(new BookQuery()), Library.CountBooks(query), Library.LoadRows(query, 0, PageSize)));
        if (generation != _generation)
            return;
        BookRows.Clear();
        foreach (var row in rows)
            BookRows.Add(new BookRowViewModel(row));
        _matchCount = matches;
        IsEmptyState = total == 0;
        IsListEmpty = total > 0 && matches == 0;
        IsSearchActive = !string.IsNullOrWhiteSpace(query.Text) || query.AuthorId != null || query.Conditions is { Count: > 0 };
        SearchResultLabel = string.Format(Strings.BookList_SearchResultCount, matches);
    }

    /// <summary>Loads the next page, when there is one, below the rows already shown.</summary>
    public async Task LoadMoreAsync()
    {
        if (IsLoadingMore || BookRows.Count >= _matchCount)
            return;
        IsLoadingMore = true;
        try
        {
            var generation = _generation;
            var query = _query;
            var offset = BookRows.Count;
            var rows = await Task.Run(() => Library.LoadRows(query, offset, PageSize));
            if (generation == _generation)
                foreach (var row in rows)
                    BookRows.Add(new BookRowViewModel(row));
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    [RelayCommand]
    private Task ClearSearch()
    {
        // Clearing the text runs the plain query through OnSearchTextChanged; when it was already empty,
        // an advanced or author filter is dropped here.
        if (SearchText != "")
        {
            SearchText = "";
            return Loading;
        }
        return RunQueryAsync(new BookQuery());
    }

    partial void OnSelectionChanged();
}
