/*
 * Builds the settings window's layout in code. A DockPanel holds a header, a footer with Save and
 * Cancel buttons, and a tab control that fills the rest. The buttons and the selected tab are
 * bound to members of the window's DataContext. Seven tabs take their content from deferred
 * data-template resources, each shown in a ContentControl bound to a property path on the
 * DataContext. The database tab instead holds a DatabaseSettingsView bound to Database. The
 * templates are registered before any tab is created, because CreateTemplatedTab looks them up by
 * key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.Behaviors;

namespace BookDB.Desktop.Views;

public partial class SettingsWindow : Window {
    private void BuildLayout() {
        Title = BookDB.Desktop.Localization.Resources.Settings_WindowTitle;
        Width = 620;
        MinWidth = 520;
        Height = 640;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        CanResize = true;

        // Deferred entries are built only when a key is first resolved, so each template factory
        // runs at the FindResource call in CreateTemplatedTab. These keys must be registered
        // before the tabs below are created.
        Resources.AddDeferred("GeneralTabTemplate", _ => CreateGeneralTabTemplate());
        Resources.AddDeferred("AppearanceTabTemplate", _ => CreateAppearanceTabTemplate());
        Resources.AddDeferred("LookupTabTemplate", _ => CreateLookupTabTemplate());
        Resources.AddDeferred("ImportTabTemplate", _ => CreateImportTabTemplate());
        Resources.AddDeferred("AdvancedTabTemplate", _ => CreateAdvancedTabTemplate());
        Resources.AddDeferred("BrowseTabTemplate", _ => CreateBrowseTabTemplate());
        Resources.AddDeferred("ApplicationAccessTabTemplate", _ => CreateApplicationAccessTabTemplate());

        Interaction.GetBehaviors(this).Add(new LinearTabOrderBehavior());

        var root = new DockPanel { Margin = new Thickness(0, 0, 0, 0) };
        Content = root;

        var header = new Border {
            Padding = new Thickness(16, 12, 16, 12),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = new TextBlock {
                Text = BookDB.Desktop.Localization.Resources.Settings_WindowTitle,
                FontSize = 14,
                FontWeight = FontWeight.SemiBold
            }
        };
        DockPanel.SetDock(header, Dock.Top);
        // DynamicResourceExtension keeps the brush tied to the resource key, so the header picks
        // up a new brush when the resource changes, for example on a theme switch.
        header[!Border.BackgroundProperty] = new DynamicResourceExtension("BrushBackgroundAlt");
        header[!Border.BorderBrushProperty] = new DynamicResourceExtension("BrushBorder");
        root.Children.Add(header);

        var buttons = new StackPanel {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8
        };
        var saveButton = new Button { Content = BookDB.Desktop.Localization.Resources.Common_Save };
        saveButton.Classes.Add("accent");
        // A Binding with no Source resolves against the inherited DataContext, so the window's
        // DataContext supplies SaveCommand and CancelCommand.
        saveButton[!Button.CommandProperty] = new Binding("SaveCommand");
        buttons.Children.Add(saveButton);
        var cancelButton = new Button { Content = BookDB.Desktop.Localization.Resources.Common_Cancel };
        cancelButton[!Button.CommandProperty] = new Binding("CancelCommand");
        buttons.Children.Add(cancelButton);

        var footer = new Border {
            Padding = new Thickness(16, 12, 16, 12),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = buttons
        };
        DockPanel.SetDock(footer, Dock.Bottom);
        footer[!Border.BorderBrushProperty] = new DynamicResourceExtension("BrushBorder");
        root.Children.Add(footer);

        var tabs = new TabControl {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Template = CreateTabControlTemplate()
        };
        tabs[!TabControl.SelectedIndexProperty] = new Binding("SelectedTabIndex");
        // The tabs appear in the order they are added here, not in the order the templates were
        // registered. The third argument is a path on the DataContext: "General" makes the tab's
        // content DataContext.General, which GeneralTabTemplate then renders.
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_General, "GeneralTabTemplate", "General"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_Appearance, "AppearanceTabTemplate", "Appearance"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_Browse, "BrowseTabTemplate", "Browse"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_Lookup, "LookupTabTemplate", "Lookup"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_Import, "ImportTabTemplate", "Import"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_Advanced, "AdvancedTabTemplate", "Advanced"));
        tabs.Items.Add(CreateTemplatedTab(BookDB.Desktop.Localization.Resources.Settings_Tab_ApplicationAccess, "ApplicationAccessTabTemplate", "ApplicationAccess"));

        // This tab skips the template mechanism and binds a concrete view's DataContext to the
        // Database property.
        var databaseView = new DatabaseSettingsView();
        databaseView[!DataContextProperty] = new Binding("Database");
        tabs.Items.Add(new TabItem {
            Header = BookDB.Desktop.Localization.Resources.Settings_Tab_Database,
            Content = databaseView
        });

        // The tabs are added last because a DockPanel gives its last child the remaining space,
        // here the area between the header and the footer.
        root.Children.Add(tabs);
    }

    /// <summary>
    /// FindResource resolves the key against this window's resources, triggering the deferred
    /// factory on first use. If the key is missing or the resource is not an IDataTemplate, the as
    /// cast leaves ContentTemplate null. The host's Content is bound to contentPath so that the
    /// template renders that sub-object.
    /// </summary>
    private TabItem CreateTemplatedTab(string header, string templateKey, string contentPath) {
        var host = new ContentControl {
            ContentTemplate = this.FindResource(templateKey) as IDataTemplate
        };
        host[!ContentControl.ContentProperty] = new Binding(contentPath);
        return new TabItem { Header = header, Content = host };
    }
}
