// Stand-in for the Readerware database conversion tool: turns the HSQLDB .script of a Readerware database into one CSV per table.
using System.Text;
using System.Text.RegularExpressions;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: ReaderwareExport <database folder> <output folder>");
    return 1;
}
var scripts = Directory.Exists(args[0]) ? Directory.GetFiles(args[0], "*.script") : [];
if (scripts.Length != 1)
{
    Console.Error.WriteLine(scripts.Length == 0
        ? $"No Readerware database (.script file) found in {args[0]}"
        : $"Several .script files found in {args[0]}; expected one");
    return 2;
}

const string Name = @"((?:""[^""]*""|[\w.])+)";
var create = new Regex(@"^CREATE\s+(?:[A-Z]+\s+){0,2}TABLE\s+" + Name + @"\s*\((.*)\)", RegexOptions.IgnoreCase);
var insert = new Regex(@"^INSERT\s+INTO\s+" + Name + @"\s+VALUES\s*\((.*)\)\s*$", RegexOptions.IgnoreCase);
string[] constraints = ["CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK"];
var tables = new Dictionary<string, (List<string> Cols, List<List<string?>> Rows)>(StringComparer.OrdinalIgnoreCase);

foreach (var line in File.ReadLines(scripts[0]))
{
    if (create.Match(line) is { Success: true } c)
    {
        var cols = new List<string>();
        foreach (var def in Split(c.Groups[2].Value))
        {
            // A column's name is its first word; table constraints start with an (unquoted) keyword instead.
            var name = def.StartsWith('"') ? def[1..def.IndexOf('"', 1)] : def.Split(' ', '(')[0];
            if (def.StartsWith('"') || !constraints.Contains(name.ToUpperInvariant())) cols.Add(name);
        }
        tables[Bare(c.Groups[1].Value)] = (cols, []);
    }
    else if (insert.Match(line) is { Success: true } i)
    {
        if (tables.TryGetValue(Bare(i.Groups[1].Value), out var t)) t.Rows.Add(Split(i.Groups[2].Value).Select(Value).ToList());
        else Console.Error.WriteLine($"Skipping row for undeclared table {i.Groups[1].Value}");
    }
}

Directory.CreateDirectory(args[1]);
foreach (var (name, t) in tables)
{
    var csv = new StringBuilder(string.Join(',', t.Cols.Select(Field)) + "\r\n");
    foreach (var row in t.Rows) csv.Append(string.Join(',', row.Select(Field))).Append("\r\n");
    File.WriteAllText(Path.Combine(args[1], name + ".csv"), csv.ToString());
    Console.WriteLine($"{name}: {t.Rows.Count} rows");
}
return 0;

// Splits at top-level commas, keeping quoted text and (nested) type arguments like NUMERIC(10,2) intact.
static List<string> Split(string s)
{
    var parts = new List<string>();
    int depth = 0, start = 0;
    char quote = '\0';
    for (var k = 0; k < s.Length; k++)
    {
        var ch = s[k];
        if (quote != '\0') { if (ch == quote) quote = '\0'; } // '' simply closes and reopens
        else if (ch is '\'' or '"') quote = ch;
        else if (ch is '(' or '[') depth++;
        else if (ch is ')' or ']') depth--;
        else if (ch == ',' && depth == 0) { parts.Add(s[start..k].Trim()); start = k + 1; }
    }
    parts.Add(s[start..].Trim());
    return parts;
}

static string? Value(string v) =>
    v.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null
    : v.Length >= 2 && v[0] == '\'' && v[^1] == '\''
        // HSQLDB writes non-ASCII (and a backslash before 'u') as \uXXXX.
        ? Regex.Replace(v[1..^1].Replace("''", "'"), @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString())
        : v;

static string Bare(string n) => n.EndsWith('"') ? n[(n.LastIndexOf('"', n.Length - 2) + 1)..^1] : n[(n.LastIndexOf('.') + 1)..];

static string Field(string? f) =>
    f is null ? "" : f.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? '"' + f.Replace("\"", "\"\"") + '"' : f;
