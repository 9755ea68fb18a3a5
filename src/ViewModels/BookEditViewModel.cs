using System.Reflection;
using BookDB.Desktop.Services;
using BookDB.Models;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>One lookup field of the editor: the names there are to pick from, and the typed or picked name.</summary>
public partial class LookupFieldViewModel(LookupKind kind, IReadOnlyList<string> names) : ObservableObject
{
    public LookupKind Kind => kind;
    public IReadOnlyList<string> Names => names;
    public string Label => Strings.ResourceManager.GetString("SearchField_" + kind)!;
    [ObservableProperty] private string? _text;
}

/// <summary>Edits every field of one book, new (Id 0) or stored; Save stores it and reloads the list that opened it.</summary>
public partial class BookEditViewModel : DialogViewModel
{
    private readonly Book _book;
    private readonly BookListViewModel? _list;

    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _authors = "";
    [ObservableProperty] private string _isbn = "";
    [ObservableProperty] private string _year = "";
    [ObservableProperty] private int _rating;
    [ObservableProperty] private CoverType _coverType;
    [ObservableProperty] private string _coverPath = "";
    [ObservableProperty] private string _keywords = "";
    [ObservableProperty] private string _comments = "";
    [ObservableProperty] private string _errorText = "";

    public IReadOnlyList<int> Ratings { get; } = [0, 1, 2, 3, 4, 5];
    public IReadOnlyList<CoverType> CoverTypes { get; } = Enum.GetValues<CoverType>();
    public IReadOnlyList<LookupFieldViewModel> Lookups { get; }
    public string WindowTitle => _book.Id == 0 ? Strings.Toolbar_AddBook : Strings.BookEdit_WindowTitle;

    public BookEditViewModel(Book book, BookListViewModel? list = null, string? publisher = null)
    {
        (_book, _list) = (book, list);
        (Title, Isbn, Year, Rating, CoverType) = (book.Title, book.Isbn ?? "", book.Year?.ToString() ?? "", book.Rating, book.CoverType);
        (CoverPath, Keywords, Comments) = (book.CoverPath ?? "", book.Keywords ?? "", book.Comments ?? "");
        Authors = string.Join(Environment.NewLine, book.Authors.Select(a => a.DisplayName));
        var all = AppServices.Library.GetAllLookups();
        Lookups = Enum.GetValues<LookupKind>().Select(k => new LookupFieldViewModel(k, all[k.ToString()].Select(i => i.Name).ToList())
        {
            Text = all[k.ToString()].FirstOrDefault(i => i.Id == (long?)IdOf(k).GetValue(book))?.Name
        }).ToList();
        Lookups[(int)LookupKind.Publisher].Text ??= publisher;
    }

    // Book has one {Kind}Id property per lookup kind, as the books table has one {kind}_id column.
    private static PropertyInfo IdOf(LookupKind kind) => typeof(Book).GetProperty(kind + "Id")!;

    [RelayCommand]
    private async Task Save()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            ErrorText = Strings.BookEdit_TitleRequired;
            return;
        }
        // A year that isn't a number would be stored as none, losing the old one.
        if (Year.Trim() != "" && !int.TryParse(Year, out _))
        {
            ErrorText = Strings.BookEdit_YearInvalid;
            return;
        }
        var b = _book;
        (b.Title, b.Isbn, b.Year, b.Rating, b.CoverType) = (Title.Trim(), Isbn.Trim().NullIfEmpty(), int.TryParse(Year, out var y) ? y : null, Rating, CoverType);
        (b.CoverPath, b.Keywords, b.Comments) = (CoverPath.Trim().NullIfEmpty(), Keywords.Trim().NullIfEmpty(), Comments.Trim().NullIfEmpty());
        // An unchanged name keeps its person; a new one is found or created by SaveBook.
        b.Authors = Authors.Split(['\n', ';'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(n => b.Authors.FirstOrDefault(a => a.DisplayName == n) ?? new Person { DisplayName = n }).ToList();
        var library = AppServices.Library;
        await Task.Run(() =>
        {
            using var c = library.Db.Open();
            using var tx = c.BeginTransaction();
            foreach (var f in Lookups)
                IdOf(f.Kind).SetValue(b, string.IsNullOrWhiteSpace(f.Text) ? null : library.GetOrCreateLookup(c, f.Kind, f.Text, tx));
            library.SaveBook(c, b, tx);
            tx.Commit();
        });
        RequestClose();
        if (_list != null)
            await _list.ReloadAsync();
    }

    [RelayCommand]
    private void Cancel() => RequestClose();
}
