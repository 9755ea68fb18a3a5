/*
 * Commands on the book list's selected rows. Add goes through the ISBN dialog; edit and
 * open-in-window use the first selected book; duplicate and delete act on every selected one.
 * Commands that change books here reload the first page afterwards.
 */
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

// Add, edit, open in a window, duplicate and delete.
public partial class BookListViewModel
{
    [RelayCommand]
    private Task AddBook() => Dialogs.ShowDialog(new AddBookIdentifyDialog(), new AddBookIdentifyViewModel(this));

    /// <summary>
    /// Only the first selected row is edited; if its book is no longer in the library, nothing
    /// opens.
    /// </summary>
    [RelayCommand]
    private Task EditSelected() => SelectedRows.FirstOrDefault() is { } row && Library.GetBook(row.Id) is { } book
        ? Dialogs.ShowDialog(new BookEditWindow(), new BookEditViewModel(book, this))
        : Task.CompletedTask;

    [RelayCommand]
    private void OpenInNewWindow()
    {
        if (SelectedRows.FirstOrDefault() is { } row && Library.GetBook(row.Id) is { } book)
            Dialogs.Show(new BookEditWindow(), new BookEditViewModel(book, this));
    }

    [RelayCommand]
    private async Task DuplicateSelected()
    {
        var ids = SelectedRows.Select(r => r.Id).ToList();
        // A copy is the same fields and authors stored as a new book; loans stay with the original.
        await Task.Run(() =>
        {
            foreach (var book in ids.Select(Library.GetBook).OfType<BookDB.Models.Book>())
            {
                // Id 0 makes SaveBook store the book as a new one instead of overwriting the
                // original.
                book.Id = 0;
                Library.SaveBook(book);
            }
        });
        await ReloadAsync();
    }

    [RelayCommand]
    private async Task DeleteSelected()
    {
        var ids = SelectedRows.Select(r => r.Id).ToList();
        // An empty selection skips the reload as well.
        if (ids.Count == 0)
            return;
        await Task.Run(() => Library.DeleteBooks(ids));
        await ReloadAsync();
    }
}
