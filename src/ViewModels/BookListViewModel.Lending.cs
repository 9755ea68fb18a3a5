using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input.Platform;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>A collection in the Move to collection submenu; IsCurrent when every selected book is in it.</summary>
public sealed record CollectionChoice(long Id, string Name, bool IsCurrent);

// Move to collection, copy ISBN or title, check out and in, recatalog, bulk edit.
public partial class BookListViewModel
{
    public IReadOnlyList<CollectionChoice> AvailableCollections { get; private set; } = [];

    // Without a desktop lifetime (headless) the clipboard is reached through the window opened last.
    private static Window? _lastOpened;

    static BookListViewModel() => Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => _lastOpened = w);

    private List<long> SelectedIds => SelectedRows.Select(r => r.Id).ToList();

    partial void OnSelectionChanged()
    {
        var current = SelectedRows.Select(r => r.Data.CollectionId).Distinct().ToList();
        AvailableCollections = Library.GetLookups(LookupKind.Collection)
            .Select(i => new CollectionChoice(i.Id, i.Name, current.Count == 1 && current[0] == i.Id)).ToList();
        OnPropertyChanged(nameof(AvailableCollections));
    }

    [RelayCommand]
    private Task MoveToCollection(long collectionId)
    {
        Library.SetLookup(SelectedIds, LookupKind.Collection, collectionId);
        return ReloadAsync();
    }

    [RelayCommand]
    private Task CopyIsbn() => CopyLines(r => r.Isbn);

    [RelayCommand]
    private Task CopyTitle() => CopyLines(r => r.Title);

    private Task CopyLines(Func<BookRowViewModel, string?> line)
    {
        var text = string.Join(Environment.NewLine, SelectedRows.Select(line).Where(l => !string.IsNullOrEmpty(l)));
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow ?? _lastOpened;
        return window?.Clipboard?.SetTextAsync(text) ?? Task.CompletedTask;
    }

    [RelayCommand]
    private async Task CheckOut()
    {
        if (SelectedRows.Count == 0)
            return;
        await Dialogs.ShowDialog(new CheckOutDialog(), new CheckOutViewModel(SelectedIds));
        await ReloadAsync();
    }

    [RelayCommand]
    private Task CheckIn()
    {
        Library.CheckIn(SelectedIds);
        return ReloadAsync();
    }

    /// <summary>Asks the lookup service about each selected book with an ISBN and fills its empty fields.</summary>
    [RelayCommand]
    private async Task Recatalog()
    {
        var client = new IsbnLookupClient(AppServices.Settings);
        try
        {
            foreach (var row in SelectedRows.Where(r => !string.IsNullOrWhiteSpace(r.Isbn)).ToList())
                if (await client.LookupAsync(row.Isbn!.Trim()) is { } found)
                    Library.Recatalog(row.Id, found);
        }
        catch (Exception e) when (e is HttpRequestException or InvalidOperationException or TaskCanceledException or System.Text.Json.JsonException)
        {
            // Network off or service unreachable: the books done so far keep what came back, the others stay as they were.
        }
        await ReloadAsync();
    }

    [RelayCommand]
    private Task BulkEdit() => SelectedRows.Count == 0 ? Task.CompletedTask : AppServices.Main!.ShowBulkEdit(SelectedIds);
}
