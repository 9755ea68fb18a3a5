/*
 * Builds the settings window's UI in code. A TabControl template places the tab headers on the
 * left, and one data template per settings section stacks labels and controls bound two-way to
 * that section's properties. Page, Label and Bind are the shared helpers. WindowCommand reaches
 * the window's own view model from inside a tab whose DataContext is a section. The constructor
 * also keeps this window from closing while another open window shares its view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Views;

public partial class SettingsWindow
{
    public SettingsWindow()
    {
        // The layout is built before the width is set.
        BuildLayout();
        Width = 700; // beside the tab list, the Database tab's backend choices need this room
        // The backup dialog shares this window's view model, so its close request reaches this window too.
        Closing += (_, e) => e.Cancel |= Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime app
            && app.Windows.Any(w => w != this && w.DataContext == DataContext);
    }

    // The tab headers as a list on the left, the selected tab's content beside it.
    private static IControlTemplate CreateTabControlTemplate() => new FuncControlTemplate<TabControl>((tabs, scope) =>
    {
        // Places the tab strip on the left of the content.
        tabs.TabStripPlacement = Dock.Left;
        // The tab items' styling parent is the TabControl, so their smaller headers are styled there.
        tabs.Styles.Add(new Style(x => x.OfType<TabItem>())
        {
            Setters = { new Setter(FontSizeProperty, 14.0), new Setter(MinHeightProperty, 36.0) }
        });
        // The PART_ItemsPresenter name, registered in the template's name scope, is how the
        // TabControl finds the presenter to fill with its tab items.
        var headers = new ItemsPresenter
        {
            Name = "PART_ItemsPresenter",
            ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel()),
            Margin = new Thickness(8)
        }.RegisterInNameScope(scope);
        // The selected tab's content appears here through this binding to SelectedContent.
        var content = new ContentPresenter { Name = "PART_SelectedContentHost" };
        content[!ContentPresenter.ContentProperty] = tabs[!TabControl.SelectedContentProperty];
        // The headers dock left, and the content, as the last child, fills the remaining space.
        DockPanel.SetDock(headers, Dock.Left);
        return new DockPanel { Children = { headers, content } };
    });

    /// <summary>
    /// Loan period in days: ClipValueToMinMax clamps entries to 1 through 365, so a typed 400 is
    /// stored as 365.
    /// </summary>
    private static IDataTemplate CreateGeneralTabTemplate() => Page(() =>
    [
        Label(Strings.Settings_General_LoanPeriod),
        // Whole days only: a typed fraction would be shown rounded one way and stored rounded the other.
        Bind(new NumericUpDown { Minimum = 1, Maximum = 365, ClipValueToMinMax = true, FormatString = "0", ParsingNumberStyle = System.Globalization.NumberStyles.Integer,
            Width = 160, HorizontalAlignment = HorizontalAlignment.Left },
            NumericUpDown.ValueProperty, "LoanPeriodDays")
    ]);

    /// <summary>
    /// Each item pairs a key with a localised label; SelectedValue is the Key, so Theme stores
    /// System, Light or Dark whatever the display language.
    /// </summary>
    private static IDataTemplate CreateAppearanceTabTemplate() => Page(() =>
    [
        Label(Strings.Settings_Appearance_Theme),
        Bind(new ComboBox
        {
            MinWidth = 220,
            ItemsSource = new KeyValuePair<string, string>[]
            {
                new("System", Strings.Settings_Appearance_System), new("Light", Strings.Settings_Appearance_Light),
                new("Dark", Strings.Settings_Appearance_Dark)
            },
            DisplayMemberBinding = new Binding("Value"),
            SelectedValueBinding = new Binding("Key")
        }, SelectingItemsControl.SelectedValueProperty, "Theme")
    ]);

    /// <summary>
    /// Nine column checkboxes, each bound to its Show property; the Columns label is prepended so
    /// it comes first.
    /// </summary>
    private static IDataTemplate CreateBrowseTabTemplate() => Page(() => new (string Path, string Text)[]
    {
        ("ShowThumbnail", Strings.BookList_Column_Cover), ("ShowAuthors", Strings.BookList_Column_Authors),
        ("ShowSeries", Strings.BookList_Column_Series), ("ShowPublisher", Strings.BookList_Column_Publisher),
        ("ShowYear", Strings.BookList_Column_Year), ("ShowFormat", Strings.BookList_Column_Format),
        ("ShowRating", Strings.BookList_Column_Rating), ("ShowStatus", Strings.BookList_Column_Status),
        ("ShowLoanedTo", Strings.BookList_Column_LoanedTo)
    }.Select(c => (Control)Bind(new CheckBox { Content = c.Text }, ToggleButton.IsCheckedProperty, c.Path))
     .Prepend(Label(Strings.Settings_Browse_Columns)));

    /// <summary>
    /// The lookup base URL as a plain bound text box.
    /// </summary>
    private static IDataTemplate CreateLookupTabTemplate() => Page(() =>
        [Label(Strings.Settings_Lookup_BaseUrl), Bind(new TextBox(), TextBox.TextProperty, "BaseUrl")]);

    private static IDataTemplate CreateImportTabTemplate() => Page(() =>
    [
        Label(Strings.ReaderwareImport_ToolPathLabel),
        Bind(new TextBox(), TextBox.TextProperty, "ReaderwareToolPath")
    ]);

    /// <summary>
    /// The backup folder box shows its placeholder while empty; the two buttons run the window view
    /// model's backup and move commands.
    /// </summary>
    private static IDataTemplate CreateAdvancedTabTemplate() => Page(() =>
    [
        Label(Strings.Settings_Advanced_BackupFolder),
        Bind(new TextBox { PlaceholderText = Strings.Settings_Advanced_BackupFolderWatermark }, TextBox.TextProperty, "BackupFolder"),
        new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(0, 8, 0, 0),
            Children = { WindowCommand(Strings.Menu_Backup, "OpenBackupCommand"), WindowCommand(Strings.Menu_MoveLibrary, "OpenMoveLibraryCommand") }
        }
    ]);

    /// <summary>
    /// A wrapping TextBlock is the content, so the long checkbox text wraps instead of widening the
    /// page.
    /// </summary>
    private static IDataTemplate CreateApplicationAccessTabTemplate() => Page(() =>
    [
        Bind(new CheckBox { Content = new TextBlock { Text = Strings.Settings_ApplicationAccess_AllowNetwork, TextWrapping = TextWrapping.Wrap } },
            ToggleButton.IsCheckedProperty, "AllowNetwork")
    ]);

    /// <summary>
    /// build runs each time the template builds a page, so every page gets its own new controls,
    /// since an Avalonia control can have only one parent.
    /// </summary>
    private static IDataTemplate Page(Func<IEnumerable<Control>> build) => new FuncDataTemplate<object>((_, _) =>
    {
        var page = new StackPanel { Margin = new Thickness(16), Spacing = 8 };
        page.Children.AddRange(build());
        return page;
    });

    private static TextBlock Label(string text) => new() { Text = text, FontWeight = FontWeight.SemiBold };

    /// <summary>
    /// The !property indexer binds the property to the path; TwoWay makes edits write back to the
    /// section object.
    /// </summary>
    private static T Bind<T>(T control, AvaloniaProperty property, string path) where T : Control
    {
        control[!property] = new Binding(path) { Mode = BindingMode.TwoWay };
        return control;
    }

    // The tabs show a settings section; these buttons run the window's own view model commands.
    private static Button WindowCommand(string text, string command) => new()
    {
        Content = text,
        [!Button.CommandProperty] = new Binding("DataContext." + command)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        }
    };
}

/// <summary>AddDeferred is declared on ResourceDictionary only; window resources are one.</summary>
internal static class ResourceDictionaryExtensions
{
    /// <summary>
    /// The interface is cast to the concrete ResourceDictionary, so any other IResourceDictionary
    /// implementation throws InvalidCastException.
    /// </summary>
    public static void AddDeferred(this Avalonia.Controls.IResourceDictionary resources, object key, Func<IServiceProvider?, object> factory) =>
        ((Avalonia.Controls.ResourceDictionary)resources).AddDeferred(key, factory);
}
