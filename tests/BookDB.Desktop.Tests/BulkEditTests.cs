/*
 * Tests for bulk edit on MainWindowViewModel: setting the location of three selected books through
 * the dialog, and how changing the field resets the chosen value. In the dialog test, the Opened
 * handler posts its steps to the UI thread. It picks the field and value, captures the dialog's
 * texts and then applies, while the bulk edit command is awaited.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Models.Enums;

namespace BookDB.Desktop.Tests;

public class BulkEditTests
{
    [AvaloniaFact]
    public async Task Bulk_edit_sets_the_location_of_three_selected_books()
    {
        var library = TestLibrary.Create();
        // The ids stay in title order for the final check; Walden is the book left unselected.
        var ids = new[] { "Emma", "Dune", "Ulysses", "Walden" }.Select(t => library.AddBook(t)).ToList();
        long? attic;
        using (var c = library.Db.Open())
        {
            library.GetOrCreateLookup(c, LookupKind.Location, "Study");
            attic = library.GetOrCreateLookup(c, LookupKind.Location, "Attic");
        }
        var main = AppServices.Main = new MainWindowViewModel();
        await main.BookList.ReloadAsync();
        // Every row except Walden, so three books are selected.
        main.BookList.SelectedRows = main.BookList.BookRows.Where(r => r.Title != "Walden").ToList();
        string[] texts = [];
        void Drive(Window w) => Dispatcher.UIThread.Post(() =>
        {
            main.SelectedField = "Location";
            // Values are listed by name, so Attic comes before Study and becomes
            // BulkEditValues[0].
            Assert.Equal(["Attic", "Study"], main.BulkEditValues.Select(v => v.Name));
            main.SelectedValue = main.BulkEditValues[0];
            Dispatcher.UIThread.RunJobs();
            // The texts are captured before Apply, while the dialog still shows the count and the
            // summary.
            texts = w.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "").ToArray();
            main.ApplyCommand.Execute(null);
        });
        Dialogs.Opened += Drive;
        try { await main.BookList.BulkEditCommand.ExecuteAsync(null); }
        finally { Dialogs.Opened -= Drive; }

        Assert.Contains("Bulk edit 3 books", texts);
        Assert.Contains("Set Location to \"Attic\" on 3 books.", texts);
        Assert.Equal("Apply to 3 books", main.ApplyButtonLabel);
        // Only the three selected books get Attic; Walden keeps no location.
        Assert.Equal([attic, attic, attic, null], ids.Select(id => library.GetBook(id)!.LocationId));
    }

    [Fact]
    public void Changing_the_field_clears_the_value_and_lists_the_new_fields_items()
    {
        var library = TestLibrary.Create();
        using (var c = library.Db.Open())
        {
            library.GetOrCreateLookup(c, LookupKind.Location, "Study");
            library.GetOrCreateLookup(c, LookupKind.Owner, "Ann");
        }
        var main = new MainWindowViewModel { SelectedField = "Location" };
        main.SelectedValue = main.BulkEditValues.Single();

        main.SelectedField = "Owner";

        // Switching the field clears both the selected value and its name, and the list now holds
        // Owner items.
        Assert.Null(main.SelectedValue);
        Assert.Equal("", main.SelectedValueName);
        Assert.Equal("Ann", main.BulkEditValues.Single().Name);
    }
}
