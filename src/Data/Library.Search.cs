using Dapper;

namespace BookDB.Desktop.Data;

public partial class Library
{
    /// <summary>The advanced search conditions as one SQL condition, or null when there are none.</summary>
    private static string? ConditionsSql(BookQuery q, DynamicParameters p) => null;
}
