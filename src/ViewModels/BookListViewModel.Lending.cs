using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>A collection in the Move to collection submenu; IsCurrent when every selected book is in it.</summary>
public sealed record CollectionChoice(long Id, string Name, bool IsCurrent);

// Move to collection, copy ISBN or title, check out and in, recatalog, bulk edit.
public partial class BookListViewModel
{
    public IReadOnlyList<CollectionChoice> AvailableCollections { get; private set; } = [];

    [RelayCommand]
    private void MoveToCollection(long collectionId) { }

    [RelayCommand]
    private void CopyIsbn() { }

    [RelayCommand]
    private void CopyTitle() { }

    [RelayCommand]
    private void CheckOut() { }

    [RelayCommand]
    private void CheckIn() { }

    [RelayCommand]
    private void Recatalog() { }

    [RelayCommand]
    private void BulkEdit() { }
}
