/*
 * Tests for the book list: paging, quick search, the overdue flag, and grid behaviour in a
 * headless Avalonia window. Shelf saves 250 books in one transaction. Lend writes loan rows
 * straight into the loans table, with due dates counted from today. The grid test sends mouse
 * events to header coordinates and reads AppSettings.Load back to see which column changes were
 * stored.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BookDB.Desktop.Behaviors;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;
using BookDB.Models;
using Dapper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Tests;

public class BookListTests
{
    // "Book 000" to "Book 249"; every tenth by Tolkien.
    private static Library Shelf()
    {
        var library = TestLibrary.Create();
        using var c = library.Db.Open();
        // All 250 saves run in this transaction because each SaveBook call gets c and tx; nothing
        // is stored unless Commit runs.
        using var tx = c.BeginTransaction();
        for (var i = 0; i < 250; i++)
            library.SaveBook(c, new Book { Title = $"Book {i:000}", Authors = i % 10 == 0 ? [new Person { DisplayName = "J. R. R. Tolkien" }] : [] }, tx);
        tx.Commit();
        return library;
    }

    /// <summary>
    /// A negative dueInDays puts the due date in the past; returned sets returned_on, which the
    /// overdue test treats as a closed loan.
    /// </summary>
    private static void Lend(Library library, long bookId, int dueInDays, bool returned = false)
    {
        using var c = library.Db.Open();
        c.Execute("INSERT INTO loans (book_id, person_id, loaned_on, due_on, returned_on) VALUES (@bookId, @person, '2020-01-01', @due, @ret)",
            new { bookId, person = library.GetOrCreatePerson(c, "Ann Reader"), due = DateTime.Today.AddDays(dueInDays).ToString("yyyy-MM-dd"), ret = returned ? "2020-02-01" : null });
    }

    [Fact]
    public async Task Browsing_loads_the_library_a_page_at_a_time()
    {
        Shelf();
        var list = new BookListViewModel();
        // The first load fills exactly one page.
        await list.ReloadAsync();
        Assert.Equal(BookListViewModel.PageSize, list.BookRows.Count);
        Assert.False(list.IsEmptyState || list.IsListEmpty || list.IsSearchActive);

        // The test expects four pages in all to cover 250 books; Distinct on the ids checks that
        // no page repeated rows.
        for (var i = 0; i < 3; i++)
            await list.LoadMoreAsync();

        Assert.Equal(250, list.BookRows.Select(r => r.Id).Distinct().Count());
        // The last row is "Book 249", so pages follow title order.
        Assert.Equal("Book 249", list.BookRows[^1].Title);
    }

    [Fact]
    public async Task Quick_search_narrows_the_list_and_clear_brings_all_back()
    {
        Shelf().AddBook("Über Leben");
        var list = new BookListViewModel();
        // SQLite folds only ASCII by itself.
        list.SearchText = "über";
        // Setting SearchText starts a load, and awaiting Loading waits for it to finish before the
        // rows are read.
        await list.Loading;
        Assert.Equal("Über Leben", Assert.Single(list.BookRows).Title);
        list.SearchText = "TOLK";
        await list.Loading;
        // "TOLK" matches the author of the 25 tenth books regardless of case.
        Assert.Equal(25, list.BookRows.Count);
        Assert.True(list.IsSearchActive);
        Assert.Equal(string.Format(Strings.BookList_SearchResultCount, 25), list.SearchResultLabel);

        // Books exist but none match: the no-match text, not the empty library's buttons.
        list.SearchText = "hobbit";
        await list.Loading;
        Assert.True(list.IsListEmpty);
        Assert.False(list.IsEmptyState);

        await list.ClearSearchCommand.ExecuteAsync(null);
        // Clearing goes back to paging: one page, not the whole library.
        Assert.Equal(BookListViewModel.PageSize, list.BookRows.Count);
        Assert.False(list.IsSearchActive || list.IsListEmpty);
    }

    [Fact]
    public void Overdue_is_an_open_loan_past_its_due_date()
    {
        var library = TestLibrary.Create();
        Lend(library, library.AddBook("A late"), -1);
        Lend(library, library.AddBook("B returned"), -1, returned: true);
        Lend(library, library.AddBook("C not yet due"), 1);
        library.AddBook("D on the shelf");

        // With an empty query the rows come back as A, B, C, D. Only A is overdue: its loan is
        // open and was due yesterday. B's loan is returned, C is due tomorrow, and D has no loan.
        var overdue = library.LoadRows(new BookQuery(), 0, 10).Select(r => new BookRowViewModel(r).IsOverdue);

        Assert.Equal([true, false, false, false], overdue);
    }

    [AvaloniaFact]
    public async Task Header_clicks_sort_the_whole_library_with_the_arrow_and_the_grid_keeps_columns_pages_and_marks_overdue_rows()
    {
        var library = Shelf();
        // Id 1 is "Book 000", the first row; its loan three days past due is what the "overdue"
        // class on row 0 checks.
        Lend(library, 1, -3);
        // Stored column state that the grid has to apply when it is built: Year at display index 2
        // with a width of 90.
        AppServices.Settings.Browse.Columns["Year"] = new ColumnState { Index = 2, Width = 90 };
        var list = new BookListViewModel();
        await list.ReloadAsync();
        var window = new Window { Width = 1000, Height = 600, Content = new BookListView { DataContext = list } };
        window.Show();
        // Runs the queued UI work so the grid exists before the visual tree is searched.
        Dispatcher.UIThread.RunJobs();
        var grid = window.GetVisualDescendants().OfType<DataGrid>().Single();
        var year = grid.Columns.Single(c => DataGridColumnEx.GetName(c) == "Year");
        Assert.Equal((2, 90d), (year.DisplayIndex, year.Width.Value));
        Assert.Contains("overdue", grid.GetVisualDescendants().OfType<DataGridRow>().Single(r => r.Index == 0).Classes);

        var header = grid.GetVisualDescendants().OfType<DataGridColumnHeader>().Single(h => DataGridColumn.GetColumnContainingElement(h)?.SortMemberPath == "Title");
        // The centre of the Title header in window coordinates, where the clicks land.
        var centre = header.TranslatePoint(new Point(header.Bounds.Width / 2, header.Bounds.Height / 2), window)!.Value;
        // Two clicks, one for each character of "12". Each click runs the UI jobs and waits for
        // the reload it started.
        foreach (var _ in "12")
        {
            window.MouseDown(centre, MouseButton.Left);
            window.MouseUp(centre, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            await list.Loading;
        }
        Dispatcher.UIThread.RunJobs();
        Assert.True(list.SortDescending);
        // Descending title order puts "Book 249" first even though only one page is loaded, so the
        // sort ran over the whole library.
        Assert.Equal("Book 249", list.BookRows[0].Title);
        Assert.Contains("sort-desc", header.Classes);
        // A click is no resize or reorder: no column width is stored; a drag on the header's edge is.
        Assert.Empty(AppSettings.Load().Browse.Columns);
        // Two pixels inside the header's right edge, where a press and a drag resize the column
        // instead of sorting.
        var edge = header.TranslatePoint(new Point(header.Bounds.Width - 2, header.Bounds.Height / 2), window)!.Value;
        var width = header.Bounds.Width;
        window.MouseDown(edge, MouseButton.Left);
        window.MouseMove(edge + new Point(40, 0));
        window.MouseUp(edge + new Point(40, 0), MouseButton.Left);
        // The stored width is the old width plus the 40-pixel drag, compared to one decimal place.
        Assert.Equal(width + 40, AppSettings.Load().Browse.Columns["Title"].Width, 1);

        // Scrolling to the last loaded row makes the list fetch another page; the loop polls until
        // IsLoadingMore clears.
        grid.ScrollIntoView(list.BookRows[^1], null);
        Dispatcher.UIThread.RunJobs();
        while (list.IsLoadingMore)
            await Task.Delay(10);
        Assert.Equal(2 * BookListViewModel.PageSize, list.BookRows.Count);
        window.Close();
    }
}
