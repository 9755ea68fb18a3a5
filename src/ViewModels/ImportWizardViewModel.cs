/*
 * Drives a four-step CSV import: choose a file, map its columns to book fields, review new books
 * against known ones, and see the result. Setting FilePath parses the whole file at once into a
 * header and data rows. The header seeds Mappings by name match, and the data rows are kept in
 * _rows. Show(step) then swaps the step view and sets which buttons are visible and enabled. Next
 * counts the ISBNs already in the library before the review step. StartImport hands the mapped
 * rows to the library on a worker thread and then moves to the result step.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.Views.ImportSteps;
using BookDB.Models.Enums;
using CsvHelper;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.ViewModels;

/// <summary>A book field a CSV column can go into; Field null ignores the column.</summary>
public sealed record ImportFieldOption(SearchField? Field, string Label)
{
    public override string ToString() => Label;
}

public partial class ImportColumnMapping(string header, ImportFieldOption field) : ObservableObject
{
    public string Header { get; } = header;
    [ObservableProperty] private ImportFieldOption _field = field;
}

public partial class ImportWizardViewModel : DialogViewModel
{
    /// <summary>
    /// Option 0 is the Ignore entry. Match skips it when searching and falls back to it when
    /// nothing matches, so its position matters.
    /// </summary>
    public static IReadOnlyList<ImportFieldOption> FieldOptions { get; } =
        [new(null, Strings.Import_Ignore), .. SearchConditionViewModel.AvailableFields.Select(f => new ImportFieldOption(f.Field, f.Label))];

    [ObservableProperty] private string _stepTitle = "";
    [ObservableProperty] private string _stepIndicator = "";
    [ObservableProperty] private object? _currentStepView;
    [ObservableProperty] private bool _showCancelButton;
    [ObservableProperty] private bool _showBackButton;
    [ObservableProperty] private bool _canGoBack;
    [ObservableProperty] private bool _showNextButton;
    [ObservableProperty] private bool _canGoNext;
    [ObservableProperty] private bool _showImportButton;
    [ObservableProperty] private bool _showCloseButton;

    [ObservableProperty] private string _filePath = "";
    [ObservableProperty] private string _fileError = "";
    [ObservableProperty] private List<ImportColumnMapping> _mappings = [];
    [ObservableProperty] private int _newCount;
    [ObservableProperty] private int _knownCount;
    [ObservableProperty] private ImportResult? _result;

    private List<string[]> _rows = [];
    private int _step;

    /// <summary>With a CSV already chosen (the Readerware export) it starts at the mapping step when Title is matched.</summary>
    public ImportWizardViewModel(string? csvPath = null)
    {
        // Setting FilePath here runs OnFilePathChanged, which parses the file and sets CanGoNext
        // by the step-0 rule. With no path the value stays "" and nothing is parsed.
        FilePath = csvPath ?? "";
        // A readable file whose header has a Title match skips the file step; otherwise the wizard
        // opens on step 0.
        Show(CanGoNext && Mappings.Any(m => m.Field.Field == SearchField.Title) ? 1 : 0);
    }

    /// <summary>Reads the whole file; the header must hold distinct, non-empty, non-numeric names.</summary>
    partial void OnFilePathChanged(string value)
    {
        // Every change reparses from scratch, so old rows and old errors never outlive a new path.
        _rows = [];
        FileError = "";
        try
        {
            // The path is trimmed, so a pasted path with surrounding spaces still opens. An empty
            // path makes StreamReader throw, which lands in the catch with no message.
            using var parser = new CsvParser(new StreamReader(value.Trim()), CultureInfo.InvariantCulture);
            while (parser.Read())
                _rows.Add(parser.Record!);
            var header = _rows.Count > 0 ? _rows[0] : [];
            // The first record must look like a header. For example, "1,2,3" is rejected as
            // numeric and "Title,Author,title" as a duplicate ignoring case, so a file without a
            // header row doesn't get its first book used as column names.
            if (header.Length == 0 || header.Any(h => h.Trim() == "" || double.TryParse(h, out _) || h.Any(char.IsControl))
                || header.Distinct(StringComparer.OrdinalIgnoreCase).Count() < header.Length)
                throw new InvalidDataException();
            // Only data rows stay in _rows, and their cells line up with Mappings by index.
            _rows.RemoveAt(0);
            Mappings = header.Select(h => new ImportColumnMapping(h, Match(h))).ToList();
        }
        catch (Exception)
        {
            _rows = [];
            Mappings = [];
            // Any failure, from I/O or from the header checks, clears the mapping. The message is
            // suppressed only when the box is blank.
            FileError = value.Trim() == "" ? "" : Strings.Import_FileUnreadable;
        }
        UpdateCanGoNext();
    }

    partial void OnMappingsChanged(List<ImportColumnMapping> value)
    {
        // Each new mapping list gets handlers, so choosing another field for a column reevaluates
        // CanGoNext. For example, unmapping the only Title column at step 1 disables Next.
        foreach (var m in value)
            m.PropertyChanged += (_, _) => UpdateCanGoNext();
    }

    /// <summary>The field whose name or label matches, ignoring case, spaces and a plural s ("Authors" → Author).</summary>
    private static ImportFieldOption Match(string header)
    {
        // Key keeps letters and digits, lowercases them and strips trailing s's. "Authors" and
        // "author" both give "author", and "Book Title" gives "booktitle".
        static string Key(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant().TrimEnd('s');
        // Both the enum name and the localized label are compared, and the first option in list
        // order wins.
        return FieldOptions.Skip(1).FirstOrDefault(o => Key(o.Field.ToString()!) == Key(header) || Key(o.Label) == Key(header)) ?? FieldOptions[0];
    }

    /// <summary>
    /// Step 0 only needs a parsed header; later steps need some column mapped to Title.
    /// </summary>
    private void UpdateCanGoNext() =>
        CanGoNext = _step == 0 ? Mappings.Count > 0 : Mappings.Any(m => m.Field.Field == SearchField.Title);

    private void Show(int step)
    {
        _step = step;
        // The step must be 0 to 3, since the title array and the view switch are indexed by it.
        StepTitle = new[] { Strings.Import_Step1Title, Strings.Import_Step2Title, Strings.Import_Step3Title, Strings.Import_Step4Title }[step];
        StepIndicator = string.Format(Strings.Import_StepIndicator, step + 1, 4);
        CurrentStepView = step switch
        {
            0 => new FileStepView(),
            1 => new MappingStepView(),
            2 => new ReviewStepView(),
            _ => new ResultStepView()
        };
        // Cancel and Back show on steps 0 to 2, but Back is enabled only on 1 and 2. Next shows on
        // 0 and 1, Import on 2 and Close on 3.
        ShowCancelButton = ShowBackButton = step < 3;
        CanGoBack = step is 1 or 2;
        ShowNextButton = step < 2;
        ShowImportButton = step == 2;
        ShowCloseButton = step == 3;
        // The CanGoNext rule depends on the step, so it is rerun for the new one.
        UpdateCanGoNext();
    }

    /// <summary>Each row as field → cell; cells of columns mapped to the same field are joined with "; ".</summary>
    private List<IReadOnlyDictionary<SearchField, string>> MappedRows() =>
        _rows.Select(r => (IReadOnlyDictionary<SearchField, string>)Mappings
            .Select((m, i) => (m.Field.Field, Cell: i < r.Length ? r[i] : ""))
            .Where(x => x.Field != null && x.Cell.Trim() != "")
            .GroupBy(x => x.Field!.Value)
            .ToDictionary(g => g.Key, g => string.Join("; ", g.Select(x => x.Cell))))
            .ToList();

    [RelayCommand]
    private async Task PickFile()
    {
        // The top level is found through the step view now showing, so that view must be attached
        // to a window.
        var files = await TopLevel.GetTopLevel(CurrentStepView as Visual)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Strings.Import_Step1Title,
            FileTypeFilter = [new("CSV") { Patterns = ["*.csv"] }, FilePickerFileTypes.All]
        });
        // A cancelled picker or a file without a local path leaves FilePath unchanged. A new path
        // reparses the file and rebuilds the mapping.
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            FilePath = path;
    }

    [RelayCommand]
    private void Cancel() => RequestClose();

    [RelayCommand]
    private void Back() => Show(_step - 1);

    [RelayCommand]
    private void Next()
    {
        // Only leaving the mapping step computes the review counts, using the mapping as chosen.
        if (_step == 1)
        {
            var known = AppServices.Library.GetIsbns();
            // A row counts as known when its ISBN cell, trimmed and normalized, is in the library.
            // Rows without a mapped ISBN or with a blank cell count as new. For example, 10 rows
            // with 3 known ISBNs give KnownCount 3 and NewCount 7.
            KnownCount = MappedRows().Count(r => r.TryGetValue(SearchField.Isbn, out var isbn) && known.Contains(Library.NormalizeIsbn(isbn.Trim())));
            NewCount = _rows.Count - KnownCount;
        }
        Show(_step + 1);
    }

    [RelayCommand]
    private async Task StartImport()
    {
        var rows = MappedRows();
        // The rows are built before the worker starts, so the worker gets a finished list; the
        // library import then runs off the UI thread.
        Result = await Task.Run(() => AppServices.Library.ImportBooks(rows));
        Show(3);
        // The main list is reloaded while the wizard still shows the result. Without a main view
        // model this step is skipped.
        if (AppServices.Main is { } main)
            await main.BookList.ReloadAsync();
    }

    [RelayCommand]
    private void Close() => RequestClose();
}
