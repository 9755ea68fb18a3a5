/*
 * Tests for the book list's selection commands: moving books into a collection, copying ISBNs,
 * checking books out and in, and re-cataloguing. Each test creates a fresh library with
 * TestLibrary.Create and adds books. It then loads a BookListViewModel through List, so the
 * selection is in place before a command runs. The check-out dialog is driven by a Dialogs.Opened
 * handler, which is removed in finally so it cannot leak into later tests. Results are read back
 * from the list's rows after each command.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Threading;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;

namespace BookDB.Desktop.Tests;

public class LendingTests
{
    /// <summary>
    /// Reloading comes first so BookRows holds the current rows. Selection is by title, so titles
    /// must be unique in the library, and a title that is not present is simply not selected.
    /// </summary>
    private static async Task<BookListViewModel> List(params string[] selected)
    {
        var list = new BookListViewModel();
        await list.ReloadAsync();
        list.SelectedRows = list.BookRows.Where(r => selected.Contains(r.Title)).ToList();
        return list;
    }

    [Fact]
    public async Task Moving_books_into_a_collection_makes_it_current_only_for_a_selection_all_in_it()
    {
        var library = TestLibrary.Create();
        foreach (var title in new[] { "Emma", "Dune", "Walden" })
            library.AddBook(title);
        using (var c = library.Db.Open())
            foreach (var name in new[] { "Classics", "Loaned" })
                library.GetOrCreateLookup(c, LookupKind.Collection, name);
        var list = await List("Emma", "Dune");
        var classics = list.AvailableCollections.Single(x => x.Name == "Classics");
        // Before the move no collection is current, so the later assertions show that the move
        // itself sets the flag.
        Assert.DoesNotContain(list.AvailableCollections, x => x.IsCurrent);

        await list.MoveToCollectionCommand.ExecuteAsync(classics.Id);

        // Selecting the two moved books marks Classics current. Selecting Emma and Walden, only
        // one of which was moved, marks none, so current means every selected row is in the
        // collection.
        list.SelectedRows = list.BookRows.Where(r => r.Title != "Walden").ToList();
        Assert.Equal([("Classics", true), ("Loaned", false)], list.AvailableCollections.Select(x => (x.Name, x.IsCurrent)));
        list.SelectedRows = list.BookRows.Where(r => r.Title != "Dune").ToList();
        Assert.DoesNotContain(list.AvailableCollections, x => x.IsCurrent);
    }

    [AvaloniaFact]
    public async Task Copy_ISBN_puts_one_line_per_selected_book_with_an_ISBN_on_the_clipboard()
    {
        var library = TestLibrary.Create();
        library.AddBook("Emma", isbn: "9780141439587");
        library.AddBook("Dune", isbn: "9780441013593");
        library.AddBook("Walden");
        var list = await List("Emma", "Dune", "Walden");
        var window = new Window();
        window.Show();

        await list.CopyIsbnCommand.ExecuteAsync(null);

        // Walden has no ISBN and adds no line. The expected text puts Dune first, although Emma
        // was added first.
        Assert.Equal($"9780441013593{Environment.NewLine}9780141439587", await window.Clipboard!.TryGetTextAsync());
        window.Close();
    }

    [AvaloniaFact]
    public async Task Checking_out_to_a_new_borrower_past_due_shows_an_overdue_loan_until_checked_in()
    {
        var library = TestLibrary.Create();
        library.AddBook("Emma");
        library.CheckOut([library.AddBook("Walden")], "Ann Lee", DateTime.Today.AddDays(7));
        var list = await List("Emma", "Walden");
        DateTime? proposed = null;
        // Posted to the UI thread so it runs once the dialog is shown. It records the proposed due
        // date, then sets a due date three days past, which makes the new loan overdue.
        void Drive(Window w) => Dispatcher.UIThread.Post(() =>
        {
            var vm = (CheckOutViewModel)w.DataContext!;
            proposed = vm.DueDate;
            (vm.BorrowerName, vm.DueDate) = ("Bob Brown", DateTime.Today.AddDays(-3));
            vm.ConfirmCommand.Execute(null);
        });
        Dialogs.Opened += Drive;
        try { await list.CheckOutCommand.ExecuteAsync(null); }
        finally { Dialogs.Opened -= Drive; }

        // The proposal is 14 days ahead, not the 7 days given to the existing loan.
        Assert.Equal(DateTime.Today.AddDays(14), proposed);
        // Checking out to a name not yet known creates that person.
        Assert.Contains("Bob Brown", library.GetPersons().Select(p => p.DisplayName));
        // Walden was already on loan: it keeps its loan.
        Assert.Equal([("Emma", "Bob Brown", "On loan", true), ("Walden", "Ann Lee", "On loan", false)],
            list.BookRows.Select(r => (r.Title, r.LoanedToName, r.StatusText, r.IsOverdue)));

        // Take(1) selects Emma. Checking her in clears the borrower and the overdue flag, while
        // Walden's loan stays.
        list.SelectedRows = list.BookRows.Take(1).ToList();
        await list.CheckInCommand.ExecuteAsync(null);

        Assert.Equal([("Emma", null, false), ("Walden", "Ann Lee", false)], list.BookRows.Select(r => (r.Title, r.LoanedToName, r.IsOverdue)));
    }

    [Fact]
    public async Task Recatalog_fills_empty_fields_of_found_books_and_leaves_the_others()
    {
        var library = TestLibrary.Create();
        library.AddBook("Pride and Prejudice", isbn: "9780141439518", year: 1813);
        library.AddBook("Unknown", isbn: "9780000000002");
        library.AddBook("No ISBN");
        // Its publish date is in Persian digits, which is no year.
        library.AddBook("Buf-e Kur", isbn: "9789643510479");
        var list = await List("Pride and Prejudice", "Unknown", "No ISBN", "Buf-e Kur");

        // The command runs inside LookupStub.Run, and all four books are selected.
        await LookupStub.Run(() => list.RecatalogCommand.ExecuteAsync(null));

        // Found books gain an author and a publisher and keep a year they already had. Buf-e Kur's
        // year stays null, and the unfound book and the one without an ISBN stay blank.
        Assert.Equal([("Buf-e Kur", "Sadegh Hedayat", "Amir Kabir", null), ("No ISBN", "", null, null), ("Pride and Prejudice", "Jane Austen", "Penguin Classics", 1813), ("Unknown", "", null, null)],
            list.BookRows.Select(r => (r.Title, r.AuthorDisplay, r.PublisherName, r.Year)));
    }
}
