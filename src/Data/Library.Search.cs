using BookDB.Models.Enums;
using Dapper;

namespace BookDB.Desktop.Data;

public partial class Library
{
    /// <summary>The advanced search conditions as one SQL condition, or null when there are none.</summary>
    private static string? ConditionsSql(BookQuery q, DynamicParameters p)
    {
        if (q.Conditions is not { Count: > 0 } conditions)
            return null;
        var parts = conditions.Select((c, i) =>
        {
            var name = "cond" + i;
            var v = c.Value.Trim().ToLowerInvariant();
            p.Add(name, c.Operator switch
            {
                SearchOperator.Contains or SearchOperator.NotContains => $"%{v}%",
                SearchOperator.StartsWith => v + "%",
                SearchOperator.EndsWith => "%" + v,
                _ => v
            });
            // A negative operator is NOT of a positive test that is false on NULL, so books without the field match it.
            var test = c.Operator switch
            {
                SearchOperator.IsEmpty or SearchOperator.IsNotEmpty => "<> ''",
                SearchOperator.Equals or SearchOperator.NotEquals => "= @" + name,
                _ => "LIKE @" + name
            };
            var col = c.Field.ToString().ToLowerInvariant();
            var sql = c.Field switch
            {
                SearchField.Author => $"EXISTS (SELECT 1 FROM book_authors ba JOIN persons p ON p.id = ba.person_id WHERE ba.book_id = b.id AND LOWER(p.display_name) {test})",
                SearchField.Title or SearchField.Isbn or SearchField.Keywords or SearchField.Comments => $"COALESCE(LOWER(b.{col}), '') {test}",
                // Numbers compare as text: CHAR(n) is the text cast all three backends know; TRIM drops PostgreSQL's padding.
                SearchField.Year or SearchField.Rating => $"COALESCE(TRIM(CAST(b.{col} AS CHAR(11))), '') {test}",
                _ => $"COALESCE((SELECT LOWER(li.name) FROM lookup_items li WHERE li.id = b.{col}_id), '') {test}"
            };
            return c.Operator is SearchOperator.NotContains or SearchOperator.NotEquals or SearchOperator.IsEmpty ? $"NOT ({sql})" : sql;
        });
        return "(" + string.Join(q.MatchAny ? " OR " : " AND ", parts) + ")";
    }
}
