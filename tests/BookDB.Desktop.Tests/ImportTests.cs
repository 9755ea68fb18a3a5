/*
 * Tests for the CSV import wizard and for Library.ImportBooks. Csv writes the given lines into a
 * fresh folder. TenBooks builds a header and ten rows. The wizard steps are file, column mapping,
 * a preview of new and known counts, and then the import. ImportResult counts imported, skipped
 * and failed rows, as the mixed-row test shows.
 */
using Avalonia.Headless.XUnit;
using BookDB.Desktop.Data;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Tests;

public class ImportTests
{
    private static string Csv(params string[] lines)
    {
        var path = Path.Combine(TestLibrary.NewFolder(), "books.csv");
        File.WriteAllLines(path, lines);
        return path;
    }

    private static string TenBooks() => Csv([
        "Title,Author,ISBN,Publisher,Year",
        .. Enumerable.Range(1, 10).Select(i => $"Book {i},Author {i % 3},97800000000{i:00},Publisher {i % 2},{1990 + i}")]);

    [AvaloniaFact]
    public async Task A_CSV_of_ten_books_imports_with_persons_and_publishers_and_again_skips_them_all()
    {
        var library = TestLibrary.Create();
        var wizard = new ImportWizardViewModel { FilePath = TenBooks() };
        Assert.Equal("Step 1 of 4", wizard.StepIndicator);
        Assert.True(wizard.CanGoNext);
        wizard.NextCommand.Execute(null);
        // Column 4 (Year) is set to the first option; going Back and then Next shows the mapping
        // survives.
        wizard.Mappings[4].Field = ImportWizardViewModel.FieldOptions[0];
        wizard.BackCommand.Execute(null);
        wizard.NextCommand.Execute(null);
        Assert.Equal(ImportWizardViewModel.FieldOptions[0], wizard.Mappings[4].Field);
        // Year is mapped back so the years import.
        wizard.Mappings[4].Field = ImportWizardViewModel.FieldOptions.Single(o => o.Field == SearchField.Year);
        wizard.NextCommand.Execute(null);
        // None of the ten ISBNs is in the library yet, so all ten are new.
        Assert.Equal((10, 0), (wizard.NewCount, wizard.KnownCount));

        await wizard.StartImportCommand.ExecuteAsync(null);

        Assert.Equal(new ImportResult(10, 0, 0), wizard.Result);
        Assert.True(wizard.ShowCloseButton);
        Assert.Equal(10, library.CountBooks(new BookQuery()));
        Assert.Equal(3, library.GetPersons().Count);
        Assert.Equal(["Publisher 0", "Publisher 1"], library.GetLookups(LookupKind.Publisher).Select(p => p.Name));

        // The same file a second time: every ISBN is known, so the preview shows 10 known and the
        // import skips all 10.
        var again = new ImportWizardViewModel { FilePath = TenBooks() };
        again.NextCommand.Execute(null);
        again.NextCommand.Execute(null);
        Assert.Equal((0, 10), (again.NewCount, again.KnownCount));
        await again.StartImportCommand.ExecuteAsync(null);
        Assert.Equal(new ImportResult(0, 10, 0), again.Result);
    }

    [AvaloniaFact]
    public void Columns_map_by_name_and_a_file_without_title_stops_at_mapping_until_one_is_mapped()
    {
        TestLibrary.Create();
        // Headers match regardless of case and surrounding spaces, and "authors" maps to Author.
        // Price and Name stay unmapped.
        var wizard = new ImportWizardViewModel { FilePath = Csv("authors, isbn ,PUBLISHER,YEAR,Price,Name", "A,1,P,2000,9.99,The Book") };
        Assert.Equal([SearchField.Author, SearchField.Isbn, SearchField.Publisher, SearchField.Year, null, null],
            wizard.Mappings.Select(m => m.Field.Field));

        wizard.NextCommand.Execute(null);
        Assert.Equal("Step 2 of 4", wizard.StepIndicator);
        // Next stays off because no column maps to Title.
        Assert.False(wizard.CanGoNext);
        wizard.Mappings[5].Field = ImportWizardViewModel.FieldOptions.Single(o => o.Field == SearchField.Title);
        Assert.True(wizard.CanGoNext);
    }

    [AvaloniaFact]
    public void A_file_without_a_header_row_says_so_and_Next_stays_off()
    {
        TestLibrary.Create();
        // A first line of data instead of a header, an empty file and a missing path each give a
        // file error.
        foreach (var path in new[] { Csv("The Hobbit,Tolkien,9780261102217,1937"), Csv(), "/nonexistent.csv" })
        {
            var wizard = new ImportWizardViewModel { FilePath = path };
            Assert.NotEmpty(wizard.FileError);
            Assert.False(wizard.CanGoNext);
        }
    }

    [Fact]
    public void Rows_with_a_known_ISBN_are_skipped_and_rows_without_title_or_with_a_bad_number_fail()
    {
        var library = TestLibrary.Create();
        library.AddBook("Known", isbn: "978-0-261-10221-7");
        Dictionary<SearchField, string> Row(string title, string isbn, string year = "") =>
            new() { [SearchField.Title] = title, [SearchField.Isbn] = isbn, [SearchField.Year] = year };

        // "Again" has the known ISBN without hyphens and is skipped. "New" imports, and "Twice"
        // repeats its ISBN, so it is skipped. The empty title and the year "soon" fail, which
        // gives (1, 2, 2).
        var result = library.ImportBooks([Row("Again", "9780261102217"), Row("New", "111"), Row("Twice", "111"),
            Row("", "222"), Row("Bad year", "333", "soon")]);

        Assert.Equal(new ImportResult(1, 2, 2), result);
        Assert.Equal(2, library.CountBooks(new BookQuery()));
    }

    [Fact]
    public void Several_authors_in_one_cell_become_persons_in_order()
    {
        var library = TestLibrary.Create();
        library.ImportBooks([new Dictionary<SearchField, string>
            { [SearchField.Title] = "Good Omens", [SearchField.Author] = "Terry Pratchett; Neil Gaiman;", [SearchField.Series] = "None" }]);

        var row = library.LoadRows(new BookQuery(), 0, 1)[0];
        Assert.Equal("Terry Pratchett; Neil Gaiman", row.AuthorNames);
        // "None" is stored as a series name; it is not read as an empty value.
        Assert.Equal("None", row.SeriesName);
        using var c = library.Db.Open();
        Assert.Equal(2, c.ExecuteScalar<int>("SELECT COUNT(*) FROM persons"));
    }
}
