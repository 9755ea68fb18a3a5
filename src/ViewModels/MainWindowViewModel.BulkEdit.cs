/*
 * Holds the bulk-edit dialog's state on the main view model. ShowBulkEdit records the chosen book
 * ids and opens the dialog, and picking a field loads that kind's lookup values. Apply writes the
 * chosen value to every recorded book, closes the window and reloads the book list.
 */
using BookDB.Desktop.Services;
using BookDB.Desktop.Views;
using BookDB.Models;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

// The bulk-edit state BulkEditDialog binds: one lookup field set on the selected books.
public partial class MainWindowViewModel
{
    [ObservableProperty] private int _bulkEditBookCount;
    [ObservableProperty] private string? _selectedField;
    [ObservableProperty] private IReadOnlyList<LookupItem> _bulkEditValues = [];
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ApplyCommand))] private LookupItem? _selectedValue;
    [ObservableProperty] private string _selectedValueName = "";
    [ObservableProperty] private string _applyButtonLabel = "";

    private IReadOnlyList<long> _bulkEditIds = [];
    // Not a DialogViewModel: the window that ShowBulkEdit opened is closed through this.
    private Action? _closeBulkEdit;

    /// <summary>The labels of the LookupKind fields, in the enum's order.</summary>
    public IReadOnlyList<string> EditableFields { get; } =
        Enum.GetValues<LookupKind>().Select(k => Strings.ResourceManager.GetString("SearchField_" + k) ?? k.ToString()).ToList();

    /// <summary>
    /// The label's position in EditableFields is cast straight to LookupKind, so this holds only
    /// while positions equal the enum's numeric values. It needs a field to be selected.
    /// </summary>
    private LookupKind SelectedKind => (LookupKind)EditableFields.ToList().IndexOf(SelectedField!);

    public Task ShowBulkEdit(IReadOnlyList<long> ids)
    {
        _bulkEditIds = ids;
        BulkEditBookCount = ids.Count;
        ApplyButtonLabel = string.Format(Strings.BulkEdit_Apply_Button, ids.Count);
        // Clears any field left from the last dialog. When a field was set, this also empties the
        // value list and SelectedValue.
        SelectedField = null;
        var window = new BulkEditDialog();
        _closeBulkEdit = window.Close;
        return Dialogs.ShowDialog(window, this);
    }

    partial void OnSelectedFieldChanged(string? value)
    {
        // A value of the previous kind must not survive a field change, and clearing it also
        // disables Apply.
        SelectedValue = null;
        BulkEditValues = value == null ? [] : AppServices.Library.GetLookups(SelectedKind);
    }

    partial void OnSelectedValueChanged(LookupItem? value) => SelectedValueName = value?.Name ?? "";

    [RelayCommand(CanExecute = nameof(CanApply))]
    private async Task Apply()
    {
        AppServices.Library.SetLookup(_bulkEditIds, SelectedKind, SelectedValue!.Id);
        _closeBulkEdit?.Invoke();
        await BookList.ReloadAsync();
    }

    private bool CanApply() => SelectedValue != null;

    [RelayCommand]
    private void BulkEditCancel() => _closeBulkEdit?.Invoke();
}
