using CommunityToolkit.Mvvm.ComponentModel;

using BookDB.Models.Enums;

namespace BookDB.Desktop.ViewModels;

/// <summary>
/// Represents a field option in the search UI.
/// </summary>
public sealed record SearchFieldOption(SearchField Field, string Label)
{
    /// <inheritdoc />
    public override string ToString() => Label;
}

/// <summary>
/// Represents a search operator option in the search UI.
/// </summary>
public sealed record SearchOperatorOption(SearchOperator Operator, string Label)
{
    /// <inheritdoc />
    public override string ToString() => Label;
}

/// <summary>
/// Represents a combinator option in the search UI.
/// </summary>
public sealed record CombinatorOption(string Key, string Label)
{
    /// <inheritdoc />
    public override string ToString() => Label;
}

/// <summary>
/// Represents a single search condition (field, operator, value) in the advanced search UI.
/// </summary>
public partial class SearchConditionViewModel : ObservableObject
{
    /// <summary>
    /// Gets or sets the selected field to search in.
    /// </summary>
    [ObservableProperty]
    private SearchFieldOption _selectedField = new(SearchField.Title, Localization.Resources.SearchField_Title);

    /// <summary>
    /// Gets or sets the selected comparison operator.
    /// </summary>
    [ObservableProperty]
    private SearchOperatorOption _selectedOperator = new(SearchOperator.Contains, Localization.Resources.SearchOperator_Contains);

    /// <summary>
    /// Gets or sets the value to search for.
    /// </summary>
    [ObservableProperty]
    private string _value = string.Empty;

    /// <summary>
    /// Gets the available search field options.
    /// </summary>
    public static IReadOnlyList<SearchFieldOption> AvailableFields
    {
        // Labels are read once, when this static list is first built, so a later change of UI
        // culture does not relabel these entries. The default SelectedField matches the Title
        // entry only through record value equality, which compares Field and Label together. If
        // the culture changes after this list exists, new instances get a differently labelled
        // Title option that no longer equals any entry here.
        get;
    }
    =
    [
        new SearchFieldOption(SearchField.Title,      Localization.Resources.SearchField_Title),
        new SearchFieldOption(SearchField.Author,     Localization.Resources.SearchField_Author),
        new SearchFieldOption(SearchField.Publisher,  Localization.Resources.SearchField_Publisher),
        new SearchFieldOption(SearchField.Series,     Localization.Resources.SearchField_Series),
        new SearchFieldOption(SearchField.Isbn,       Localization.Resources.SearchField_Isbn),
        new SearchFieldOption(SearchField.Keywords,   Localization.Resources.SearchField_Keywords),
        new SearchFieldOption(SearchField.Comments,   Localization.Resources.SearchField_Comments),
        new SearchFieldOption(SearchField.Category,   Localization.Resources.SearchField_Category),
        new SearchFieldOption(SearchField.Format,     Localization.Resources.SearchField_Format),
        new SearchFieldOption(SearchField.Language,   Localization.Resources.SearchField_Language),
        new SearchFieldOption(SearchField.Rating,     Localization.Resources.SearchField_Rating),
        new SearchFieldOption(SearchField.Status,     Localization.Resources.SearchField_Status),
        new SearchFieldOption(SearchField.Location,   Localization.Resources.SearchField_Location),
        new SearchFieldOption(SearchField.Owner,      Localization.Resources.SearchField_Owner),
        new SearchFieldOption(SearchField.Year,       Localization.Resources.SearchField_Year),
    ];

    /// <summary>
    /// Gets the available comparison operator options.
    /// </summary>
    public static IReadOnlyList<SearchOperatorOption> AvailableOperators
    {
        // The default SelectedOperator equals the Contains entry here by record value equality on
        // both Operator and Label, not by reference. Adding, removing or relabelling Contains
        // without updating that default leaves a selection that matches nothing in this list. The
        // getter has no setter, so the list itself cannot be swapped at run time.
        get;
    }
    =
    [
        new SearchOperatorOption(SearchOperator.Contains,     Localization.Resources.SearchOperator_Contains),
        new SearchOperatorOption(SearchOperator.NotContains,  Localization.Resources.SearchOperator_NotContains),
        new SearchOperatorOption(SearchOperator.Equals,       Localization.Resources.SearchOperator_Equals),
        new SearchOperatorOption(SearchOperator.NotEquals,    Localization.Resources.SearchOperator_NotEquals),
        new SearchOperatorOption(SearchOperator.StartsWith,   Localization.Resources.SearchOperator_StartsWith),
        new SearchOperatorOption(SearchOperator.EndsWith,     Localization.Resources.SearchOperator_EndsWith),
        new SearchOperatorOption(SearchOperator.IsEmpty,      Localization.Resources.SearchOperator_IsEmpty),
        new SearchOperatorOption(SearchOperator.IsNotEmpty,   Localization.Resources.SearchOperator_IsNotEmpty),
    ];
}
