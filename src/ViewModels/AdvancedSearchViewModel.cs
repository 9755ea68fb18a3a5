using System.Collections.ObjectModel;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Models.Enums;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>The advanced search dialog: conditions on any field, all or any of them, run in the book list.</summary>
public partial class AdvancedSearchViewModel(BookListViewModel bookList) : DialogViewModel
{
    public static IReadOnlyList<CombinatorOption> Combinators { get; } =
        [new("all", Strings.AdvancedSearch_MatchAll), new("any", Strings.AdvancedSearch_MatchAny)];

    public ObservableCollection<SearchConditionViewModel> Conditions { get; } = [new()];

    [ObservableProperty] private CombinatorOption _combinator = Combinators[0];

    [RelayCommand]
    private void AddCondition() => Conditions.Add(new());

    [RelayCommand]
    private void RemoveCondition(SearchConditionViewModel condition) => Conditions.Remove(condition);

    [RelayCommand]
    private async Task Search()
    {
        // A row whose operator needs a value but has none is left out.
        var conditions = Conditions
            .Where(c => c.SelectedOperator.Operator is SearchOperator.IsEmpty or SearchOperator.IsNotEmpty || !string.IsNullOrWhiteSpace(c.Value))
            .Select(c => (c.SelectedField.Field, c.SelectedOperator.Operator, c.Value)).ToList();
        await bookList.RunQueryAsync(new BookQuery(Conditions: conditions, MatchAny: Combinator.Key == "any"));
        RequestClose();
    }

    [RelayCommand]
    private void Cancel() => RequestClose();
}
