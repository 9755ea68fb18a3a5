/*
 * Loads the help window's Markdown pages from the app's embedded Avalonia assets, each read once
 * into a string when the view model is built. SelectedTabIndex picks the page shown, and a caller
 * can set it at construction to open on a given tab.
 */
using Avalonia.Platform;
using BookDB.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BookDB.Desktop.ViewModels;

/// <summary>The help window's six tabs, each a Markdown file shipped under Assets/Help.</summary>
public partial class HelpViewModel : DialogViewModel
{
    /// <summary>The tab the "Remote databases" links open on.</summary>
    public const int RemoteDatabasesTab = 5;

    [ObservableProperty] private int _selectedTabIndex;

    public string GettingStartedContent { get; } = Read("getting-started");
    public string KeyboardShortcutsContent { get; } = Read("keyboard-shortcuts");
    public string FieldGlossaryContent { get; } = Read("field-glossary");
    public string ImportGuideContent { get; } = Read("import-guide");
    public string DataSourcesContent { get; } = Read("data-sources");
    public string RemoteDatabasesContent { get; } = Read("remote-databases");

    private static string Read(string name)
    {
        // The name becomes Assets/Help/<name>.md inside the app's resources, and the whole file is
        // returned as one string.
        using var reader = new StreamReader(AssetLoader.Open(new Uri($"avares://BookDB.Desktop/Assets/Help/{name}.md")));
        return reader.ReadToEnd();
    }
}
