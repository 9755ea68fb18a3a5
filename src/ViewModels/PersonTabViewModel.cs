/*
 * Backs the persons window: a filterable list of persons with book counts, an editor for the
 * selected person, a merge panel, and a clean-up panel of proposed name fixes and suspected
 * duplicates. Reload fetches all persons into _all, and ApplyFilter copies the matching ones into
 * Persons. Selecting a row loads the editor, or in merge mode picks the merge target. Saving,
 * deleting, merging and applying clean-up go through Refresh, which reloads the list and starts a
 * new background scan. The row classes call back into this view model for ignore, unignore and
 * merge.
 */
using System.Collections.ObjectModel;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>
/// A person with its book count as counted when the list was loaded. The code treats an Id of 0 as
/// a row not yet saved.
/// </summary>
public sealed class PersonRow(Person person, int bookCount)
{
    public Person Person { get; } = person;
    public long Id => Person.Id;
    public string DisplayName => Person.DisplayName;
    public string SortName => Person.SortName;
    public int BookCount { get; } = bookCount;
}

public partial class CleanupProposalRow(PersonTabViewModel owner, PersonRow person, string kind, string proposedName) : ObservableObject
{
    public long PersonId => person.Id;
    public string Kind => kind;
    public string CurrentName => person.DisplayName;
    public string ProposedName => proposedName;
    /// <summary>
    /// Starts as the sort name the library derives from the proposed name, and can be edited before
    /// applying.
    /// </summary>
    [ObservableProperty] private string _sortName = Library.SortNameFor(proposedName);
    /// <summary>
    /// Marks the row for ApplyCleanup.
    /// </summary>
    [ObservableProperty] private bool _applyChecked;

    [RelayCommand]
    private Task Ignore() => owner.IgnoreAsync(this);
}

public partial class IgnoredProposalRow(PersonTabViewModel owner, long id, string personName, string kind, string content) : ObservableObject
{
    public long Id => id;
    public string PersonName => personName;
    /// <summary>
    /// The localized label is found by Person_Cleanup_Kind_ plus the kind, or the raw kind is used
    /// when no resource exists.
    /// </summary>
    public string Kind => Strings.ResourceManager.GetString("Person_Cleanup_Kind_" + kind) ?? kind;
    public string Content => content;

    [RelayCommand]
    private Task Unignore() => owner.UnignoreAsync(this);
}

/// <summary>Merging moves First into Second, the better-named of the two.</summary>
public partial class SuspectedDuplicatePair(PersonTabViewModel owner, PersonRow first, PersonRow second) : ObservableObject
{
    public PersonRow First => first;
    public PersonRow Second => second;

    /// <summary>
    /// Opens the merge panel with First as source and Second as target.
    /// </summary>
    [RelayCommand]
    private void Merge() => owner.StartMerge(first, second);
}

/// <summary>
/// Which panel shows beside the list; ShowPlaceholder, IsEditing, IsMerging and IsCleanupOpen each
/// test one value.
/// </summary>
public enum PersonPanel { Placeholder, Editing, Merging, Cleanup }

/// <summary>The persons window (PersonTabView binds its members by name).</summary>
public partial class PersonTabViewModel : DialogViewModel
{
    /// <summary>
    /// All persons as last loaded. Persons holds the filtered subset, plus any unsaved new row.
    /// </summary>
    private List<PersonRow> _all = [];
    // Set while the list is rebuilt, so the selection the ListBox drops and gets back does not reload the editor.
    private bool _refreshing;
    /// <summary>
    /// The panel to return to when a merge is cancelled.
    /// </summary>
    private PersonPanel _beforeMerge;

    public PersonTabViewModel()
    {
        Reload(null);
        // The first scan starts here and runs on in the background, with its task kept in
        // LastScan.
        LastScan = ScanAsync();
    }

    private static Library Library => AppServices.Library;

    public ObservableCollection<PersonRow> Persons { get; } = [];

    /// <summary>The latest clean-up scan, for callers that wait for its results.</summary>
    public Task LastScan { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowPlaceholder), nameof(IsEditing), nameof(IsMerging), nameof(IsCleanupOpen))]
    private PersonPanel _panel;

    [ObservableProperty] private string _filterText = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BookCount), nameof(ShowBio), nameof(CanFilterToAuthor))]
    private PersonRow? _selectedPerson;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SuggestedSortName), nameof(HasSortNameSuggestion))]
    private string? _editDisplayName;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSortNameSuggestion))] private string? _editSortName;
    [ObservableProperty] private string? _editBio;
    [ObservableProperty] private string? _editBorn;
    [ObservableProperty] private string? _editBirthplace;
    [ObservableProperty] private string? _editDied;
    [ObservableProperty] private string? _editDeathPlace;
    [ObservableProperty] private string? _editWebsite;
    [ObservableProperty] private int _focusRequestSequence;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private PersonRow? _mergeSource;
    [ObservableProperty] private PersonRow? _mergeTarget;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasNoCleanupProposals))] private bool _isScanning;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CleanupProposalCount), nameof(HasCleanupProposals), nameof(HasNoCleanupProposals))]
    private List<CleanupProposalRow> _cleanupProposals = [];
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSuspectedDuplicates))] private List<SuspectedDuplicatePair> _suspectedDuplicates = [];
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasIgnoredProposals), nameof(IgnoredSummary))]
    private List<IgnoredProposalRow> _ignoredProposals = [];
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsShowingProposals))] private bool _isShowingIgnored;

    public bool ShowPlaceholder => Panel == PersonPanel.Placeholder;
    public bool IsEditing => Panel == PersonPanel.Editing;
    public bool IsMerging => Panel == PersonPanel.Merging;
    public bool IsCleanupOpen => Panel == PersonPanel.Cleanup;
    public string SuggestedSortName => Library.SortNameFor(EditDisplayName ?? "");
    /// <summary>
    /// The suggestion is offered only when it is non-empty and differs from the sort name being
    /// edited.
    /// </summary>
    public bool HasSortNameSuggestion => SuggestedSortName != "" && SuggestedSortName != EditSortName;
    public int BookCount => SelectedPerson?.BookCount ?? 0;
    /// <summary>
    /// The bio panel is for saved persons only.
    /// </summary>
    public bool ShowBio => SelectedPerson is { Id: > 0 };
    public bool CanFilterToAuthor => BookCount > 0;
    public int CleanupProposalCount => CleanupProposals.Count;
    public bool HasCleanupProposals => CleanupProposals.Count > 0;
    /// <summary>
    /// The empty-list message waits until the scan finishes.
    /// </summary>
    public bool HasNoCleanupProposals => !HasCleanupProposals && !IsScanning;
    public bool HasSuspectedDuplicates => SuspectedDuplicates.Count > 0;
    public bool HasIgnoredProposals => IgnoredProposals.Count > 0;
    public string IgnoredSummary => string.Format(Strings.Person_Cleanup_IgnoredSummary, IgnoredProposals.Count);
    public bool IsShowingProposals => !IsShowingIgnored;

    private void Reload(long? select)
    {
        var counts = Library.CountBooksByPerson();
        // Persons with no books are absent from the counts and get 0.
        _all = Library.GetPersons().Select(p => new PersonRow(p, counts.GetValueOrDefault(p.Id))).ToList();
        ApplyFilter(select);
    }

    private void ApplyFilter(long? select)
    {
        var text = FilterText.Trim();
        _refreshing = true;
        Persons.Clear();
        // Name and sort name are joined with a newline, so the text can't match across their
        // boundary. Empty filter text matches every row. An unsaved new row isn't in _all, so it
        // drops out here.
        foreach (var row in _all.Where(r => $"{r.DisplayName}\n{r.SortName}".Contains(text, StringComparison.OrdinalIgnoreCase)))
            Persons.Add(row);
        // The selection comes back only if that id survives the filter; a null id selects nothing.
        SelectedPerson = Persons.FirstOrDefault(r => r.Id == select);
        _refreshing = false;
        // If the edited person was filtered out, the editor gives way to the placeholder.
        if (SelectedPerson == null && IsEditing)
            Panel = PersonPanel.Placeholder;
    }

    partial void OnFilterTextChanged(string value) => ApplyFilter(SelectedPerson?.Id);

    partial void OnSelectedPersonChanged(PersonRow? oldValue, PersonRow? newValue)
    {
        if (_refreshing)
            return;
        // A new person left unsaved goes away with the selection.
        if (oldValue is { Id: 0 })
            Persons.Remove(oldValue);
        // Outside merge mode the editor follows the selection. In merge mode a click picks the
        // target, ignoring the source itself and empty selections.
        if (!IsMerging)
            Edit(newValue);
        else if (newValue != null && newValue.Id != MergeSource?.Id)
            MergeTarget = newValue;
    }

    private void Edit(PersonRow? row)
    {
        // With no row, a blank person clears every field before the placeholder shows.
        var p = row?.Person ?? new Person();
        (EditDisplayName, EditSortName, EditBio, EditBorn, EditBirthplace, EditDied, EditDeathPlace, EditWebsite) =
            (p.DisplayName, p.SortName, p.Bio, p.Born, p.Birthplace, p.Died, p.DeathPlace, p.Website);
        ErrorMessage = null;
        Panel = row == null ? PersonPanel.Placeholder : PersonPanel.Editing;
    }

    /// <summary>Reloads the list after a change, keeping the selection or selecting <paramref name="select"/>, and scans again.</summary>
    private Task Refresh(long? select = null)
    {
        // Keeps the current selection unless an id is given.
        Reload(select ?? SelectedPerson?.Id);
        return Rescan();
    }

    private Task Rescan() => LastScan = ScanAsync();

    [RelayCommand]
    private void Add()
    {
        // Only one unsaved row exists at a time. With it already selected, Add just requests focus
        // again.
        if (SelectedPerson is not { Id: 0 })
        {
            // Leaving a merge panel first makes the selection below load the editor instead of
            // setting a merge target.
            Panel = PersonPanel.Placeholder;
            var row = new PersonRow(new Person(), 0);
            Persons.Insert(0, row);
            SelectedPerson = row;
        }
        // Bumped on every Add, so each press gives a new value even when no row is added.
        FocusRequestSequence++;
    }

    [RelayCommand]
    private void UseSuggestedSortName() => EditSortName = SuggestedSortName;

    [RelayCommand]
    private async Task Save()
    {
        if (SelectedPerson is not { } row)
            return;
        var name = (EditDisplayName ?? "").Trim();
        // A blank or whitespace-only name is refused before anything is written.
        if (name == "")
        {
            ErrorMessage = Strings.Person_Error_NameRequired;
            return;
        }
        // A blank sort name is filled from SortNameFor(name); otherwise the typed sort name is
        // trimmed.
        var p = row.Person;
        (p.DisplayName, p.SortName) = (name, string.IsNullOrWhiteSpace(EditSortName) ? Library.SortNameFor(name) : EditSortName.Trim());
        Library.SavePerson(p);
        // Refresh selects by p.Id as read after saving. Its selection change is suppressed, so
        // Edit then reloads the editor explicitly.
        await Refresh(p.Id);
        Edit(SelectedPerson);
    }

    [RelayCommand]
    private void Discard()
    {
        // Deselecting an unsaved row drops it from the list, while a saved one just gets its
        // stored values back.
        if (SelectedPerson is { Id: 0 })
            SelectedPerson = null;
        else
            Edit(SelectedPerson);
    }

    [RelayCommand]
    private async Task Delete()
    {
        if (SelectedPerson is not { } row)
            return;
        // An unsaved row never reaches the library. For a saved one, DeletePerson returning false
        // means it is still in use, and nothing changes.
        if (row.Id != 0 && !Library.DeletePerson(row.Id))
        {
            ErrorMessage = Strings.Person_Error_InUse;
            return;
        }
        // Clearing the selection removes an unsaved row and shows the placeholder.
        SelectedPerson = null;
        if (row.Id != 0)
            await Refresh();
    }

    [RelayCommand]
    private void SaveBio()
    {
        // Only the bio fields are written, and only for saved persons. Names are left to Save, and
        // the list isn't reloaded.
        if (SelectedPerson is not { Id: > 0 } row)
            return;
        var p = row.Person;
        (p.Bio, p.Born, p.Birthplace, p.Died, p.DeathPlace, p.Website) = (EditBio, EditBorn, EditBirthplace, EditDied, EditDeathPlace, EditWebsite);
        Library.SavePersonBio(p);
    }

    [RelayCommand]
    private async Task FilterToAuthor()
    {
        if (SelectedPerson is not { Id: > 0 } row)
            return;
        // The book list query runs on the main window and then this window closes; without a main
        // view model it just closes.
        if (AppServices.Main is { } main)
            await main.BookList.RunQueryAsync(new BookQuery(AuthorId: row.Id));
        RequestClose();
    }

    /// <summary>Merges the selected person into its suspected duplicate, or into the person then picked in the list.</summary>
    [RelayCommand]
    private void StartMerge()
    {
        // The target is the suspected pair where this person is First, if any. Otherwise it stays
        // null until a person is picked in the list.
        if (SelectedPerson is { Id: > 0 } row)
            StartMerge(row, SuspectedDuplicates.FirstOrDefault(d => d.First.Id == row.Id)?.Second);
    }

    public void StartMerge(PersonRow source, PersonRow? target)
    {
        // The panel being left is remembered, so cancelling a merge started from clean-up returns
        // there.
        _beforeMerge = Panel;
        (MergeSource, MergeTarget) = (source, target);
        Panel = PersonPanel.Merging;
    }

    [RelayCommand]
    private async Task ConfirmMerge()
    {
        // Both persons are needed, and they must differ.
        if (MergeSource is not { } source || MergeTarget is not { } target || source.Id == target.Id)
            return;
        // The source merges into the target. The refresh then selects the target, and Edit leaves
        // merge mode for its editor.
        Library.MergePersons(source.Id, target.Id);
        await Refresh(target.Id);
        Edit(SelectedPerson);
    }

    [RelayCommand]
    private void CancelMerge()
    {
        if (_beforeMerge == PersonPanel.Cleanup)
            Panel = PersonPanel.Cleanup;
        else
            Edit(SelectedPerson);
    }

    [RelayCommand]
    private void OpenCleanup()
    {
        IsShowingIgnored = false;
        Panel = PersonPanel.Cleanup;
    }

    [RelayCommand]
    private void CloseCleanup() => Edit(SelectedPerson);

    [RelayCommand]
    private void SelectAll() => CleanupProposals.ForEach(r => r.ApplyChecked = true);

    [RelayCommand]
    private void DeselectAll() => CleanupProposals.ForEach(r => r.ApplyChecked = false);

    [RelayCommand]
    private Task ApplyCleanup()
    {
        // Each checked proposal is saved as a Person built from only its id, proposed name and
        // sort name; unchecked ones stay as they are.
        foreach (var r in CleanupProposals.Where(r => r.ApplyChecked))
            Library.SavePerson(new Person { Id = r.PersonId, DisplayName = r.ProposedName, SortName = r.SortName });
        return Refresh();
    }

    [RelayCommand]
    private void ShowIgnored() => IsShowingIgnored = true;

    [RelayCommand]
    private void BackToProposals() => IsShowingIgnored = false;

    public Task IgnoreAsync(CleanupProposalRow row)
    {
        // The ignore is keyed on person, kind and proposed name. The rescan drops the proposal and
        // lists it as ignored.
        Library.IgnoreProposal(row.PersonId, row.Kind, row.ProposedName);
        return Rescan();
    }

    public Task UnignoreAsync(IgnoredProposalRow row)
    {
        Library.UnignoreProposal(row.Id);
        return Rescan();
    }

    /// <summary>Finds the names to tidy (less those ignored) and the suspected duplicates, off the UI thread.</summary>
    private async Task ScanAsync()
    {
        IsScanning = true;
        // Takes the list as it stands now, and the worker uses this snapshot even if _all is
        // replaced meanwhile.
        var persons = _all;
        var (proposals, ignored, duplicates) = await Task.Run(() =>
        {
            var ignored = Library.GetIgnoredProposals();
            var proposals = new List<CleanupProposalRow>();
            // TidyName yields a (kind, name) pair when a name needs tidying. A null result fails
            // the pattern and proposes nothing.
            foreach (var p in persons)
                if (Library.TidyName(p.DisplayName) is (var kind, var name)
                    && !ignored.Any(i => i.PersonId == p.Id && i.Kind == kind && i.Content == name))
                    proposals.Add(new CleanupProposalRow(this, p, kind, name));
            // Persons sharing a NameKey form a group, and each member other than the kept one
            // pairs with it. A group of one yields no pair, and a group of three yields two pairs
            // into the same kept person.
            var duplicates = persons.GroupBy(p => Library.NameKey(p.DisplayName)).SelectMany(g =>
            {
                // The target is a tidy name if there is one, else the one with most books.
                var keep = g.OrderBy(p => Library.TidyName(p.DisplayName) != null).ThenByDescending(p => p.BookCount).First();
                return g.Where(p => p != keep).Select(p => new SuspectedDuplicatePair(this, p, keep));
            }).ToList();
            // Ignored entries whose person no longer exists show an empty name.
            return (proposals, ignored.Select(i => new IgnoredProposalRow(this, i.Id,
                persons.FirstOrDefault(p => p.Id == i.PersonId)?.DisplayName ?? "", i.Kind, i.Content)).ToList(), duplicates);
        });
        (CleanupProposals, IgnoredProposals, SuspectedDuplicates) = (proposals, ignored, duplicates);
        // When the last ignored entry has been unignored, the view falls back to the proposals.
        if (!HasIgnoredProposals)
            IsShowingIgnored = false;
        IsScanning = false;
    }
}
