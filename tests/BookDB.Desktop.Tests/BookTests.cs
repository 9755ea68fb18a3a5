/*
 * Tests for adding, editing, duplicating and deleting books, and for ISBN lookups through view
 * models and dialogs. The constructor records every window opened through Dialogs and Dispose
 * unhooks it, so Opened<T> finds the newest dialog for a given view model. List loads the book
 * list and selects its first two rows, because the edit, duplicate and delete commands act on the
 * selection. Commands that wait on a dialog are started without await, the test drives the dialog,
 * and only then is the task awaited.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using Dapper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Tests;

public sealed class BookTests : IDisposable
{
    /// <summary>
    /// Windows in the order they opened; _opened[^1] is the most recent.
    /// </summary>
    private readonly List<Window> _opened = [];

    public BookTests() => Dialogs.Opened += _opened.Add;

    public void Dispose() => Dialogs.Opened -= _opened.Add;

    /// <summary>
    /// Last is used so a dialog type opened twice gives the newer one; it throws if none has
    /// opened.
    /// </summary>
    private T Opened<T>() => _opened.Select(w => w.DataContext).OfType<T>().Last();

    private static async Task<BookListViewModel> List()
    {
        var list = new BookListViewModel();
        await list.ReloadAsync();
        list.SelectedRows = list.BookRows.Take(2).ToList();
        return list;
    }

    [AvaloniaFact]
    public async Task Looking_up_a_catalogued_isbn_opens_the_editor_filled_and_save_adds_the_row()
    {
        TestLibrary.Create();
        await LookupStub.Run(async () =>
        {
            var list = await List();
            // Not awaited yet: the command waits on the identify dialog, which the next lines fill
            // in and drive.
            var adding = list.AddBookCommand.ExecuteAsync(null);
            Opened<AddBookIdentifyViewModel>().IsbnText = "978-0-261-10357-3";
            await Opened<AddBookIdentifyViewModel>().LookUpCommand.ExecuteAsync(null);
            await adding;

            var editor = Opened<BookEditViewModel>();
            // The editor comes filled from the lookup, with the ISBN reduced to its 13 digits and
            // the year as text.
            Assert.Equal(("J. R. R. Tolkien", "9780261103573", "1954"), (editor.Authors, editor.Isbn, editor.Year));
            await editor.SaveCommand.ExecuteAsync(null);
            var row = Assert.Single(list.BookRows);
            Assert.Equal(("The Fellowship of the Ring", "HarperCollins", 1954), (row.Title, row.PublisherName, row.Year));
            // The editor window is no longer visible after a successful save.
            Assert.False(_opened[^1].IsVisible);
        });
    }

    [AvaloniaFact]
    public async Task Manual_entry_refuses_a_missing_title_then_adds_the_typed_book_with_new_lookups()
    {
        TestLibrary.Create();
        var list = await List();
        // The task is discarded; the test drives the dialogs the command opens and then checks the
        // list.
        _ = list.AddBookCommand.ExecuteAsync(null);
        Opened<AddBookIdentifyViewModel>().IsbnText = "0-261-10221-4";
        Opened<AddBookIdentifyViewModel>().ManualEntryCommand.Execute(null);
        var editor = Opened<BookEditViewModel>();
        // Manual entry keeps the typed ISBN, reduced to its ten characters without hyphens, and
        // leaves the title empty.
        Assert.Equal(("", "0261102214"), (editor.Title, editor.Isbn));

        await editor.SaveCommand.ExecuteAsync(null);
        Assert.Equal(Strings.BookEdit_TitleRequired, editor.ErrorText);
        // A refused save leaves the editor open.
        Assert.True(_opened[^1].IsVisible);

        (editor.Title, editor.Authors, editor.Rating, editor.CoverType) = ("The Hobbit", "J. R. R. Tolkien\nC. Tolkien", 4, CoverType.Paperback);
        // Lookups are indexed by LookupKind; a series text not yet in the library is saved with
        // the book.
        editor.Lookups[(int)LookupKind.Series].Text = "Middle-earth";
        await editor.SaveCommand.ExecuteAsync(null);

        var row = Assert.Single(list.BookRows);
        Assert.Equal(("J. R. R. Tolkien; C. Tolkien", "Middle-earth", 4, CoverType.Paperback), (row.AuthorDisplay, row.SeriesDisplay, row.Data.Rating, row.Data.CoverType));
    }

    [AvaloniaFact]
    public async Task Edit_changes_the_row_and_full_details_opens_a_window_that_does_not_block()
    {
        TestLibrary.Create().AddBook("Dune", "Frank Herbert", "9780441013593", 1965, "Ace");
        var list = await List();
        // Opened without await, and the window is already visible on the next line, so it does not
        // block the test.
        list.OpenInNewWindowCommand.Execute(null);
        Assert.True(_opened[^1].IsVisible);

        var editing = list.EditSelectedCommand.ExecuteAsync(null);
        var editor = Opened<BookEditViewModel>();
        Assert.Equal("Ace", editor.Lookups[(int)LookupKind.Publisher].Text);
        // A year with text around the number is refused, with the error text shown.
        editor.Year = "c. 1969";
        await editor.SaveCommand.ExecuteAsync(null);
        Assert.Equal(Strings.BookEdit_YearInvalid, editor.ErrorText);
        (editor.Title, editor.Year) = ("Dune Messiah", "1969");
        await editor.SaveCommand.ExecuteAsync(null);
        await editing;

        var row = Assert.Single(list.BookRows);
        Assert.Equal(("Dune Messiah", 1969, "Frank Herbert", "Ace"), (row.Title, row.Year, row.AuthorDisplay, row.PublisherName));
    }

    [AvaloniaFact]
    public async Task Duplicate_stores_a_copy_with_fields_and_authors_but_no_loans()
    {
        var library = TestLibrary.Create();
        var id = library.AddBook("Emma", "Jane Austen", "9780141439587", 1815, "Penguin");
        using var c = library.Db.Open();
        // A loan on the original book. The count below stays at one, so the copy gets no loan.
        c.Execute("INSERT INTO loans (book_id, person_id, loaned_on) VALUES (@id, 1, '2026-01-01')", new { id });

        // The selection holds the only book; a second List call reloads from the database to see
        // the copy.
        await (await List()).DuplicateSelectedCommand.ExecuteAsync(null);

        var rows = (await List()).BookRows;
        Assert.Equal(2, rows.Count);
        Assert.All(rows, r => Assert.Equal(("Emma", "Jane Austen", "Penguin", 1815), (r.Title, r.AuthorDisplay, r.PublisherName, r.Year)));
        Assert.Equal(1, c.ExecuteScalar<int>("SELECT COUNT(*) FROM loans"));
    }

    [AvaloniaFact]
    public async Task Delete_removes_the_selected_books_with_their_authors_and_loans()
    {
        var library = TestLibrary.Create();
        // List selects the first two rows, A and B; only A has a loan.
        var id = library.AddBook("A", "X");
        library.AddBook("B", "Y");
        library.AddBook("C", "Z");
        using var c = library.Db.Open();
        c.Execute("INSERT INTO loans (book_id, person_id, loaned_on) VALUES (@id, 1, '2026-01-01')", new { id });
        var list = await List();

        await list.DeleteSelectedCommand.ExecuteAsync(null);

        Assert.Equal("C", Assert.Single(list.BookRows).Title);
        // After A and B are deleted, only C's author link remains and A's loan is gone, so the sum
        // is exactly 1.
        Assert.Equal(1, c.ExecuteScalar<int>("SELECT COUNT(*) FROM book_authors") + c.ExecuteScalar<int>("SELECT COUNT(*) FROM loans"));
    }

    /// <summary>
    /// Spaces and hyphens are dropped and a lower-case x check digit comes back as X. A wrong check
    /// digit or twelve digits gives null.
    /// </summary>
    [Theory]
    [InlineData("0-261-10221-4", "0261102214")]
    [InlineData("0 8044 2957 x", "080442957X")]
    [InlineData("978 0 261 10357 3", "9780261103573")]
    [InlineData("9780261103574", null)]
    [InlineData("978026110357", null)]
    public void The_isbn_check_takes_10_or_13_digits_with_a_valid_check_digit(string text, string? expected) =>
        Assert.Equal(expected, AddBookIdentifyViewModel.NormalizeIsbn(text));

    [AvaloniaFact]
    public async Task A_failed_lookup_says_why_and_keeps_the_dialog_open()
    {
        TestLibrary.Create();
        var identify = new AddBookIdentifyViewModel();
        // The dialog must stay open after each failed lookup, so any close request fails the test.
        identify.CloseRequested += () => Assert.Fail("closed");
        async Task<string> LookUp(string isbn)
        {
            identify.IsbnText = isbn;
            await identify.LookUpCommand.ExecuteAsync(null);
            Assert.True(identify.HasFailure);
            return identify.FailureText;
        }

        await LookupStub.Run(async () => Assert.Equal(Strings.AddBookIdentify_NotFound, await LookUp("9780306406157")));
        // The stand-in has stopped: a mistyped ISBN still fails as mistyped, since the server is not asked.
        Assert.Equal(Strings.AddBookIdentify_InvalidIsbn, await LookUp("9780306406158"));
        // With the placeholder removed, StartsWith checks the fixed text of the service error
        // without depending on the error details.
        Assert.StartsWith(Strings.AddBookIdentify_ServiceError.Replace("{0}", ""), await LookUp("9780306406157"));
        AppServices.Settings.ApplicationAccess.AllowNetwork = false;
        // With network access turned off, even a valid ISBN is refused with the network-disabled
        // text.
        Assert.Equal(Strings.Settings_ApplicationAccess_NetworkDisabled, await LookUp("9780261103573"));
    }

    [AvaloniaFact]
    public async Task Closing_by_the_title_bar_during_a_lookup_cancels_it_and_no_editor_opens()
    {
        TestLibrary.Create();
        // The listener accepts connections on a free port but never answers, so the lookup request
        // hangs until it is cancelled.
        using var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        AppServices.Settings.Lookup.BaseUrl = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}";
        var identify = new AddBookIdentifyViewModel { IsbnText = "9780261103573" };
        var dialog = new AddBookIdentifyDialog();
        // Not awaited, so the dialog stays open while the lookup starts.
        var shown = Dialogs.ShowDialog(dialog, identify);
        var lookup = identify.LookUpCommand.ExecuteAsync(null);

        // What the platform calls when the title bar's close button is clicked.
        typeof(Window).GetMethod("HandleClosing", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(dialog, [WindowCloseReason.WindowClosing]);
        await shown;
        await lookup;

        // A cancelled lookup is not reported as a failure.
        Assert.False(identify.HasFailure);
        Assert.DoesNotContain(_opened, w => w.DataContext is BookEditViewModel);
    }
}
