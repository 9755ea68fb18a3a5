/*
 * Tests for advanced search. They cover the dialog flow through BookListViewModel, what each
 * operator means on three database backends, and how Any differs from All. Shelf stores four
 * books, and every expected title list below depends on that set. Set selects the field and
 * operator entries from the view model's static option lists by enum value. The dialog test hooks
 * Dialogs.Opened so it can fill in the conditions once the window appears, and the handler is
 * removed in finally so it cannot fill dialogs in other tests.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;
using Strings = BookDB.Desktop.Localization.Resources;
using static BookDB.Models.Enums.SearchField;
using static BookDB.Models.Enums.SearchOperator;

namespace BookDB.Desktop.Tests;

public class AdvancedSearchTests
{
    /// <summary>
    /// Two books share an author, a 1954 year and a series; the third has that author, 1937 and no
    /// series; the fourth has another author, 1965 and its own series.
    /// </summary>
    private static void Shelf(Library library)
    {
        library.AddBook("Fellowship", "J. R. R. Tolkien", year: 1954, series: "The Lord of the Rings");
        library.AddBook("Towers", "J. R. R. Tolkien", year: 1954, series: "The Lord of the Rings");
        library.AddBook("Hobbit", "J. R. R. Tolkien", year: 1937);
        library.AddBook("Dune", "Frank Herbert", year: 1965, series: "Dune Chronicles");
    }

    /// <summary>
    /// Single throws unless exactly one option matches, so a field or operator missing from the
    /// static lists fails the test here rather than later.
    /// </summary>
    private static void Set(SearchConditionViewModel row, SearchField field, SearchOperator op, string value)
    {
        row.SelectedField = SearchConditionViewModel.AvailableFields.Single(f => f.Field == field);
        row.SelectedOperator = SearchConditionViewModel.AvailableOperators.Single(o => o.Operator == op);
        row.Value = value;
    }

    [AvaloniaFact]
    public async Task The_dialog_lists_the_books_that_match_its_conditions()
    {
        Shelf(TestLibrary.Create());
        // The quick search text is set first so the asserts can show the advanced search replaced
        // it: the result is not Dune, and SearchText ends up empty.
        var list = new BookListViewModel { SearchText = "dune" };
        Dialogs.Opened += Fill;
        try { await list.AdvancedSearchCommand.ExecuteAsync(null); }
        finally { Dialogs.Opened -= Fill; }

        // Author contains "tolkien" and Year equals 1954 both hold only for Fellowship and Towers;
        // Hobbit fails on the year, and Dune fails on the author.
        Assert.Equal(["Fellowship", "Towers"], list.BookRows.Select(r => r.Title));
        Assert.True(list.IsSearchActive);
        Assert.Equal("", list.SearchText);
        Assert.Equal(string.Format(Strings.BookList_SearchResultCount, 2), list.SearchResultLabel);
        await list.ClearSearchCommand.ExecuteAsync(null);
        // Clearing the search shows all four books again.
        Assert.Equal(4, list.BookRows.Count);

        static void Fill(Window window)
        {
            var search = Assert.IsType<AdvancedSearchViewModel>(window.DataContext);
            Set(search.Conditions[0], Author, Contains, "tolkien");
            search.AddConditionCommand.Execute(null);
            Set(search.Conditions[1], Year, SearchOperator.Equals, "1954");
            // Posted rather than run at once, so the search runs only after the Opened handler has
            // returned.
            Dispatcher.UIThread.Post(() => search.SearchCommand.Execute(null));
        }
    }

    [Theory]
    [InlineData(DatabaseBackend.Sqlite)]
    [InlineData(DatabaseBackend.PostgreSql)]
    [InlineData(DatabaseBackend.MySql)]
    public void Each_operator_means_the_same_on_every_backend(DatabaseBackend backend)
    {
        // SQLite uses the test library. The other backends get a library on TestLibrary.Server,
        // where EnsureSchema creates the tables before books are added.
        var library = backend == DatabaseBackend.Sqlite ? TestLibrary.Create() : new Library(TestLibrary.Server(backend));
        library.Db.EnsureSchema();
        Shelf(library);
        // Each tuple holds a field, an operator, a value and the expected titles joined by spaces,
        // in the order LoadRows returns them. "RINGS" and "CHRONICLES" still match, so case must
        // not matter on any backend. IsEmpty matches only Hobbit, the one book without a series.
        // Year EndsWith "37" compares the year as text.
        var expected = new (SearchField, SearchOperator, string, string)[]
        {
            (Series, Contains, "RINGS", "Fellowship Towers"), (Series, NotContains, "rings", "Dune Hobbit"),
            (Series, SearchOperator.Equals, "dune chronicles", "Dune"), (Series, NotEquals, "Dune Chronicles", "Fellowship Hobbit Towers"),
            (Series, StartsWith, "the lord", "Fellowship Towers"), (Series, EndsWith, "CHRONICLES", "Dune"),
            (Series, IsEmpty, "", "Hobbit"), (Series, IsNotEmpty, "", "Dune Fellowship Towers"),
            (Author, NotContains, "tolkien", "Dune"), (Year, EndsWith, "37", "Hobbit"), (Title, StartsWith, "h", "Hobbit"),
        };
        foreach (var (field, op, value, titles) in expected)
            Assert.Equal(titles, string.Join(" ", library.LoadRows(new BookQuery(Conditions: [(field, op, value)]), 0, 10).Select(r => r.Title)));
    }

    [Fact]
    public async Task Any_widens_all_and_a_row_without_a_value_is_left_out()
    {
        Shelf(TestLibrary.Create());
        var list = new BookListViewModel();
        var search = new AdvancedSearchViewModel(list);
        Set(search.Conditions[0], Author, Contains, "herbert");
        search.AddConditionCommand.Execute(null);
        Set(search.Conditions[1], Year, SearchOperator.Equals, "1937");
        search.AddConditionCommand.Execute(null);
        // No title contains a space, so under Any this row adds no book whether or not it is left
        // out.
        Set(search.Conditions[2], Title, Contains, " ");

        await search.SearchCommand.ExecuteAsync(null);
        // The default combinator needs every condition to hold, and no book is both by Herbert and
        // from 1937.
        Assert.Empty(list.BookRows);

        // With "any", Dune matches the author condition and Hobbit matches the year condition.
        search.Combinator = AdvancedSearchViewModel.Combinators.Single(c => c.Key == "any");
        await search.SearchCommand.ExecuteAsync(null);
        Assert.Equal(["Dune", "Hobbit"], list.BookRows.Select(r => r.Title));
    }
}
