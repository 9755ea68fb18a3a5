/*
 * Takes an ISBN the user typed and checks its form and check digit, then asks the lookup service
 * about it. When the service has a record, the book editor opens prefilled with it. Manual entry
 * opens the editor with only the ISBN, and the wizard runs an import instead. One cancellation
 * source, cancelled by both Cancel and ManualEntry, stops a lookup that is still running from
 * reporting after the dialog has closed. The list handed in, when there is one, goes to the editor
 * and is reloaded after an import.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using BookDB.Models;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

public partial class AddBookIdentifyViewModel(BookListViewModel? list = null) : DialogViewModel
{
    [ObservableProperty] private string _isbnText = "";
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _failureText = "";
    [ObservableProperty] private bool _hasFailure;

    private readonly CancellationTokenSource _cancel = new();

    /// <summary>The ISBN's digits when it has 10 or 13 of them (an ISBN-10 may end in X) and a valid check digit; otherwise null.</summary>
    public static string? NormalizeIsbn(string text)
    {
        // Hyphens and spaces are dropped and a lowercase x is raised, so both spellings of a final
        // X pass the checks below.
        var s = text.Replace("-", "").Replace(" ", "").ToUpperInvariant();
        int D(int i) => s[i] == 'X' ? 10 : s[i] - '0';
        // ISBN-10 weights its digits 10 down to 1 and the sum must divide by 11; 0306406152 gives
        // 0+27+0+42+24+0+24+3+10+2 = 132 = 12 × 11, so it is valid. X is allowed only last, where
        // it counts 10.
        if (s.Length == 10 && s[..9].All(char.IsAsciiDigit) && (char.IsAsciiDigit(s[9]) || s[9] == 'X'))
            return Enumerable.Range(0, 10).Sum(i => (10 - i) * D(i)) % 11 == 0 ? s : null;
        // ISBN-13 weights alternate 1 and 3 and the sum must divide by 10; 9780306406157 sums to
        // 100, so it is valid.
        if (s.Length == 13 && s.All(char.IsAsciiDigit))
            return Enumerable.Range(0, 13).Sum(i => (i % 2 == 0 ? 1 : 3) * D(i)) % 10 == 0 ? s : null;
        return null;
    }

    [RelayCommand]
    private async Task LookUp()
    {
        HasFailure = false;
        if (NormalizeIsbn(IsbnText) is not { } isbn)
        {
            Fail(Strings.AddBookIdentify_InvalidIsbn);
            return;
        }
        IsRunning = true;
        ProgressText = Strings.AddBookIdentify_LookingUp;
        try
        {
            var found = await new IsbnLookupClient(AppServices.Settings).LookupAsync(isbn, _cancel.Token);
            // Cancel or manual entry may have closed the dialog while the lookup ran; then its
            // result is dropped without a message.
            if (_cancel.IsCancellationRequested)
                return;
            if (found == null)
                Fail(Strings.AddBookIdentify_NotFound);
            else
                OpenEditor(new Book { Title = found.Title, Isbn = isbn, Year = found.Year, Authors = found.Authors.Select(a => new Person { DisplayName = a }).ToList() },
                    found.Publisher);
        }
        catch (OperationCanceledException) when (_cancel.IsCancellationRequested) { }
        catch (InvalidOperationException e) when (!AppServices.Settings.ApplicationAccess.AllowNetwork) { Fail(e.Message); }
        catch (Exception e) { Fail(string.Format(Strings.AddBookIdentify_ServiceError, e.Message)); }
        finally { IsRunning = false; }
    }

    private void Fail(string text) => (FailureText, HasFailure) = (text, true);

    // The dialog closes first, so the editor opens over the main window.
    private void OpenEditor(Book book, string? publisher = null)
    {
        RequestClose();
        _ = Dialogs.ShowDialog(new BookEditWindow(), new BookEditViewModel(book, list, publisher));
    }

    [RelayCommand]
    private void ManualEntry()
    {
        _cancel.Cancel();
        OpenEditor(new Book { Isbn = (NormalizeIsbn(IsbnText) ?? IsbnText.Trim()).NullIfEmpty() });
    }

    [RelayCommand]
    private async Task OpenWizard()
    {
        Cancel();
        await Dialogs.ShowDialog(new ImportWizardWindow(), new ImportWizardViewModel());
        if (list != null)
            await list.ReloadAsync();
    }

    [RelayCommand]
    private void Cancel()
    {
        _cancel.Cancel();
        RequestClose();
    }
}
