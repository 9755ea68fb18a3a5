using System.Net.Http;
using System.Text.Json;

namespace BookDB.Desktop.Services;

/// <summary>What the lookup service knows of one ISBN.</summary>
public sealed record BookLookupResult(string Isbn, string Title, IReadOnlyList<string> Authors, string? Publisher, int? Year);

/// <summary>Asks an Open Library style books API (the Lookup settings' base address) about an ISBN.</summary>
public sealed class IsbnLookupClient(AppSettings settings)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>The record for the ISBN, or null when the service has none. Throws when network access is off or the service fails.</summary>
    public async Task<BookLookupResult?> LookupAsync(string isbn, CancellationToken ct = default)
    {
        if (!settings.ApplicationAccess.AllowNetwork)
            throw new InvalidOperationException(Localization.Resources.Settings_ApplicationAccess_NetworkDisabled);
        var key = "ISBN:" + isbn;
        var url = $"{settings.Lookup.BaseUrl.TrimEnd('/')}/api/books?bibkeys={Uri.EscapeDataString(key)}&format=json&jscmd=data";
        using var doc = JsonDocument.Parse(await Http.GetStringAsync(url, ct));
        if (!doc.RootElement.TryGetProperty(key, out var data))
            return null;
        static IEnumerable<string> Names(JsonElement e, string property) =>
            e.TryGetProperty(property, out var list) && list.ValueKind == JsonValueKind.Array
                ? list.EnumerateArray().Select(x => x.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "").Where(n => n != "")
                : [];
        var date = data.TryGetProperty("publish_date", out var d) ? d.GetString() ?? "" : "";
        // publish_date is free text ("1954", "July 29, 1954"); the year is its four-digit number, in ASCII digits as int.Parse takes.
        var year = System.Text.RegularExpressions.Regex.Match(date, @"\b[0-9]{4}\b") is { Success: true } m ? int.Parse(m.Value) : (int?)null;
        return new BookLookupResult(isbn, data.TryGetProperty("title", out var t) ? t.GetString() ?? "" : "",
            Names(data, "authors").ToList(), Names(data, "publishers").FirstOrDefault(), year);
    }
}
