using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

// Add, edit, open in a window, duplicate and delete.
public partial class BookListViewModel
{
    [RelayCommand]
    private void AddBook() { }

    [RelayCommand]
    private void EditSelected() { }

    [RelayCommand]
    private void OpenInNewWindow() { }

    [RelayCommand]
    private void DuplicateSelected() { }

    [RelayCommand]
    private void DeleteSelected() { }
}
