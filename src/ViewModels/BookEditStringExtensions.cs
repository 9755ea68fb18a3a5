namespace BookDB.Desktop.ViewModels;

/// <summary>
/// Helper extension methods used by the book edit view model.
/// </summary>
internal static class BookEditStringExtensions
{
    /// <summary>
    /// Returns <c>null</c> when the input string is null or empty, otherwise the original string.
    /// </summary>
    public static string? NullIfEmpty(this string? s)
        => string.IsNullOrEmpty(s) ? null : s;
}
