// Stand-in for the Open Library style ISBN lookup service (GET /api/books) that BookDB asks; answers from a local JSON catalogue.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var port = 5080;
if (args.Length is < 1 or > 2 || args.Length == 2 && !int.TryParse(args[1], out port))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/LookupServer -- <catalogue.json> [port]");
    return 1;
}
// Loaded once at start; keys normalised so hyphenated keys in the file still match.
var catalogue = JsonNode.Parse(File.ReadAllText(args[0]))!.AsObject()
    .ToDictionary(p => Norm(p.Key), p => p.Value!);

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{port}/");

while (true)
{
    var ctx = await listener.GetContextAsync();
    var (req, res) = (ctx.Request, ctx.Response);
    if (req.Url!.AbsolutePath != "/api/books") res.StatusCode = 404;
    else if (req.HttpMethod != "GET") res.StatusCode = 405;
    else
    {
        var answer = new JsonObject();
        foreach (var key in (req.QueryString["bibkeys"] ?? "").Split(',', StringSplitOptions.TrimEntries))
        {
            if (!key.StartsWith("ISBN:", StringComparison.OrdinalIgnoreCase)) continue;
            var isbn = Norm(key[5..]);
            // Like Open Library: the ISBN-10/13 twin finds the same book, and the answer echoes the bibkey as asked.
            if (catalogue.TryGetValue(isbn, out var rec) || catalogue.TryGetValue(Twin(isbn), out rec))
                answer[key] = rec.DeepClone();
        }
        var body = Encoding.UTF8.GetBytes(answer.ToJsonString());
        res.ContentType = "application/json";
        res.ContentLength64 = body.Length;
        await res.OutputStream.WriteAsync(body);
    }
    res.Close();
}

static string Norm(string isbn) => isbn.Replace("-", "").Replace(" ", "").ToUpperInvariant();

static string Twin(string i)
{
    if (i.Length == 13 && i.StartsWith("978"))
    {
        var s = 0;
        for (var k = 0; k < 9; k++) s += (i[3 + k] - '0') * (10 - k);
        var c = (11 - s % 11) % 11;
        return i[3..12] + (c == 10 ? "X" : c.ToString());
    }
    if (i.Length == 10)
    {
        var b = "978" + i[..9];
        var s = 0;
        for (var k = 0; k < 12; k++) s += (b[k] - '0') * (k % 2 == 0 ? 1 : 3);
        return b + (10 - s % 10) % 10;
    }
    return "";
}
