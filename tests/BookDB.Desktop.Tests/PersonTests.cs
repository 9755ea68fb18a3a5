/*
 * Tests for the persons tab: editing display and sort names, saving a bio, deleting, merging
 * suspected duplicates, clean-up proposals for badly formed names, and filtering the book list to
 * one author. Tolkiens seeds five books whose author strings give three persons. Two of these are
 * differently written forms of one name, which the duplicate scan and the clean-up rules pick up.
 * Select opens a new PersonTabViewModel and picks a person by display name, so a second Select
 * reads back what was saved. The last two theories call Library.TidyName and Library.NameKey
 * directly.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using Dapper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Tests;

public class PersonTests
{
    private static void Tolkiens(Library library)
    {
        library.AddBook("The Hobbit", "TOLKIEN, J.R.R.");
        // Both spellings are separated by a semicolon, so this book links to both persons. After
        // the merge, the kept person has all four of these books.
        library.AddBook("The Silmarillion", "TOLKIEN, J.R.R.; J. R. R.  Tolkien");
        library.AddBook("The Lord of the Rings", "J. R. R.  Tolkien");
        library.AddBook("Unfinished Tales", "J. R. R.  Tolkien");
        library.AddBook("A Wizard of Earthsea", "Ursula K. Le Guin");
    }

    private static PersonTabViewModel Select(string name)
    {
        var vm = new PersonTabViewModel();
        // Single throws unless exactly one person has that display name.
        vm.SelectedPerson = vm.Persons.Single(p => p.DisplayName == name);
        return vm;
    }

    [Fact]
    public async Task Edit_with_the_suggested_sort_name_and_save_keeps_it_after_reopening()
    {
        Tolkiens(TestLibrary.Create());
        var vm = Select("Ursula K. Le Guin");
        vm.EditDisplayName = "Ursula Le Guin";
        vm.EditSortName = "Le Guin";
        // A sort name that differs from the one derived from the display name brings up a
        // suggestion. Here the suggestion puts the last word first.
        Assert.True(vm.HasSortNameSuggestion);
        Assert.Equal("Guin, Ursula Le", vm.SuggestedSortName);
        vm.UseSuggestedSortNameCommand.Execute(null);
        Assert.False(vm.HasSortNameSuggestion);
        await vm.SaveCommand.ExecuteAsync(null);

        var person = Select("Ursula Le Guin").SelectedPerson!;
        // A BookCount of 1 shows that the edit renamed the existing person rather than adding one.
        Assert.Equal(("Guin, Ursula Le", 1), (person.SortName, person.BookCount));
    }

    [Fact]
    public async Task Saving_an_empty_name_shows_the_error_and_stores_nothing()
    {
        Tolkiens(TestLibrary.Create());
        var vm = Select("Ursula K. Le Guin");
        // A name made only of spaces counts as empty.
        vm.EditDisplayName = "  ";
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal(Strings.Person_Error_NameRequired, vm.ErrorMessage);
        // A fresh view model still lists the old name, so nothing was stored.
        Assert.Contains(new PersonTabViewModel().Persons, p => p.DisplayName == "Ursula K. Le Guin");
    }

    [Fact]
    public void The_bio_is_saved_by_its_own_command()
    {
        Tolkiens(TestLibrary.Create());
        var vm = Select("Ursula K. Le Guin");
        (vm.EditBio, vm.EditBorn, vm.EditDisplayName) = ("Wrote Earthsea.", "1929", "Not saved");
        vm.SaveBioCommand.Execute(null);

        var person = Select("Ursula K. Le Guin");
        Assert.Equal(("Wrote Earthsea.", "1929"), (person.EditBio, person.EditBorn));
    }

    [Fact]
    public async Task Delete_refuses_a_person_with_books_and_removes_one_without()
    {
        Tolkiens(TestLibrary.Create());
        var vm = Select("Ursula K. Le Guin");
        // Deletion is refused while the person still has a book.
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.Equal(Strings.Person_Error_InUse, vm.ErrorMessage);

        vm.AddCommand.Execute(null);
        // Adding a person enters edit mode and sets FocusRequestSequence to 1.
        Assert.Equal((true, 1), (vm.IsEditing, vm.FocusRequestSequence));
        vm.EditDisplayName = "Jane Borrower";
        await vm.SaveCommand.ExecuteAsync(null);
        // A new person's sort name is derived with the last word first.
        Assert.Equal("Borrower, Jane", vm.SelectedPerson!.SortName);
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.True(vm.ShowPlaceholder);
        Assert.DoesNotContain(new PersonTabViewModel().Persons, p => p.DisplayName == "Jane Borrower");
    }

    [Theory]
    [InlineData(DatabaseBackend.Sqlite)]
    [InlineData(DatabaseBackend.PostgreSql)]
    [InlineData(DatabaseBackend.MySql)]
    public async Task Merging_suspected_duplicates_leaves_one_person_with_all_books_and_loans(DatabaseBackend backend)
    {
        var library = TestLibrary.Create();
        // For the server backends, a library on the test server replaces the SQLite one as the
        // active library before seeding.
        if (backend != DatabaseBackend.Sqlite)
        {
            AppServices.Library = library = new Library(TestLibrary.Server(backend));
            library.Db.EnsureSchema();
        }
        Tolkiens(library);
        using (var c = library.Db.Open())
            c.Execute("INSERT INTO loans (book_id, person_id, loaned_on) SELECT MIN(id), (SELECT id FROM persons WHERE display_name = 'TOLKIEN, J.R.R.'), '2026-01-01' FROM books");
        var vm = new PersonTabViewModel();
        // The duplicate scan runs asynchronously; LastScan is awaited before its results are read.
        await vm.LastScan;

        var pair = Assert.Single(vm.SuspectedDuplicates);
        Assert.Equal(("TOLKIEN, J.R.R.", "J. R. R.  Tolkien"), (pair.First.DisplayName, pair.Second.DisplayName));
        pair.MergeCommand.Execute(null);
        Assert.True(vm.IsMerging);
        // MergeCommand only opens the confirmation (IsMerging); ConfirmMergeCommand performs the
        // merge.
        await vm.ConfirmMergeCommand.ExecuteAsync(null);

        // The second name of the pair survives. It owns 4 books and the loan, and it stays
        // selected for editing.
        Assert.Equal(["Ursula K. Le Guin", "J. R. R.  Tolkien"], vm.Persons.Select(p => p.DisplayName));
        Assert.Equal((4, true), (vm.BookCount, vm.IsEditing));
        using var db = library.Db.Open();
        Assert.Equal(vm.SelectedPerson!.Id, db.ExecuteScalar<long>("SELECT person_id FROM loans"));
    }

    [Fact]
    public async Task Applying_checked_clean_up_proposals_renames_those_persons()
    {
        Tolkiens(TestLibrary.Create());
        var vm = new PersonTabViewModel();
        vm.OpenCleanupCommand.Execute(null);
        await vm.LastScan;
        // There is one proposal for the upper-case inverted name and one for the doubled space; Le
        // Guin's name needs none.
        Assert.Equal(2, vm.CleanupProposalCount);
        vm.SelectAllCommand.Execute(null);
        // A sort name edited before applying is kept: that person ends up with the edited sort
        // name.
        vm.CleanupProposals.Single(p => p.CurrentName == "TOLKIEN, J.R.R.").SortName = "Tolkien, John Ronald Reuel";
        await vm.ApplyCleanupCommand.ExecuteAsync(null);

        // After applying, no proposals remain, but the clean-up view stays open.
        Assert.True(vm.HasNoCleanupProposals && vm.IsCleanupOpen);
        Assert.Equal(["Ursula K. Le Guin|Guin, Ursula K. Le", "J. R. R. Tolkien|Tolkien, J. R. R.", "J.R.R. Tolkien|Tolkien, John Ronald Reuel"],
            vm.Persons.Select(p => p.DisplayName + "|" + p.SortName));
    }

    [Fact]
    public async Task An_ignored_proposal_stays_hidden_after_reopening_until_restored()
    {
        Tolkiens(TestLibrary.Create());
        var vm = new PersonTabViewModel();
        await vm.LastScan;
        // The ignore is stored, so a new view model still hides this proposal.
        await vm.CleanupProposals.Single(p => p.CurrentName == "TOLKIEN, J.R.R.").IgnoreCommand.ExecuteAsync(null);

        vm = new PersonTabViewModel();
        await vm.LastScan;
        Assert.Equal(1, vm.CleanupProposalCount);
        var ignored = Assert.Single(vm.IgnoredProposals);
        // The ignored entry shows the person's name, the rule's localized kind and the proposed
        // name.
        Assert.Equal(("TOLKIEN, J.R.R.", Strings.Person_Cleanup_Kind_NameOrder, "J.R.R. Tolkien"), (ignored.PersonName, ignored.Kind, ignored.Content));
        vm.ShowIgnoredCommand.Execute(null);
        await ignored.UnignoreCommand.ExecuteAsync(null);
        // Restoring the proposal brings the count back to 2. With no ignored proposals left, the
        // view switches back to the proposal list.
        Assert.Equal((2, false, true), (vm.CleanupProposalCount, vm.HasIgnoredProposals, vm.IsShowingProposals));
    }

    [AvaloniaFact]
    public async Task Filter_to_author_from_the_menu_window_shows_only_that_authors_books()
    {
        Tolkiens(TestLibrary.Create());
        var main = AppServices.Main = new MainWindowViewModel();
        Window? window = null;
        Dialogs.Opened += Open;
        void Open(Window w) => window = w;
        // The window opens during the call itself, so the handler can be removed at once. The
        // returned task is awaited only after the filter has closed the window.
        var managing = main.ManagePersonsCommand.ExecuteAsync(null);
        Dialogs.Opened -= Open;
        // Running the pending UI jobs lets layout and bindings build the list box and its items.
        Dispatcher.UIThread.RunJobs();
        var list = window!.GetVisualDescendants().OfType<ListBox>().Single();
        Assert.Equal(3, list.ItemCount);

        // Index 0 is Le Guin, whose sort name comes first.
        list.SelectedIndex = 0;
        var vm = (PersonTabViewModel)window!.DataContext!;
        Assert.Equal("Ursula K. Le Guin", vm.SelectedPerson!.DisplayName);
        await vm.FilterToAuthorCommand.ExecuteAsync(null);
        await managing;

        Assert.True(!window.IsVisible && main.BookList.IsSearchActive);
        Assert.Equal("A Wizard of Earthsea", Assert.Single(main.BookList.BookRows).Title);
    }

    [Theory]
    [InlineData("TOLKIEN, J.R.R.", "NameOrder", "J.R.R. Tolkien")]
    [InlineData("Le Guin, Ursula K.", "NameOrder", "Ursula K. Le Guin")]
    [InlineData("URSULA  LE GUIN", "Capitals", "Ursula Le Guin")]
    [InlineData(" J. R. R.  Tolkien", "Spaces", "J. R. R. Tolkien")]
    [InlineData("Martin Luther King, Jr.", null, null)]
    [InlineData("Ursula K. Le Guin", null, null)]
    [InlineData("村上春樹", null, null)]
    public void Clean_up_rules(string name, string? kind, string? proposed) =>
        Assert.Equal((kind, proposed), Library.TidyName(name) ?? default);

    [Theory]
    [InlineData("TOLKIEN, J.R.R.", "J. R. R.  Tolkien", true)]
    [InlineData("Le Guin, Ursula K.", "ursula k. le-guin", true)]
    [InlineData("J. R. R. Tolkien", "Christopher Tolkien", false)]
    public void Duplicate_match_ignores_case_spaces_punctuation_and_order(string a, string b, bool same) =>
        Assert.Equal(same, Library.NameKey(a) == Library.NameKey(b));
}
