/*
 * Builds the person-management tab entirely in code: a fixed-width list column on the left and a
 * detail area on the right that stacks a placeholder, an editor, a merge panel and a cleanup panel
 * in one cell. Every control reads its text, state and commands through string-path bindings on
 * the inherited DataContext, so the view keeps no state of its own. Which detail view is shown
 * depends only on view-model flags such as ShowPlaceholder, IsEditing, IsMerging and
 * IsCleanupOpen. Colors come from resource keys observed through BindResource, and small static
 * helpers supply the buttons, labels, two-way text boxes and bindings used throughout.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Xaml.Interactivity;
using BookDB.Desktop.Behaviors;
using BookDB.Desktop.ViewModels;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Views;

public partial class PersonTabView : UserControl
{
    /// <summary>
    /// The visual tree is built by BuildLayout alone; the constructor does nothing else.
    /// </summary>
    public PersonTabView()
    {
        BuildLayout();
    }

    private void BuildLayout()
    {
        // Registers this control as "Root" in a new NameScope, so name-based lookups against this
        // view can find it.
        Name = "Root";
        var nameScope = new NameScope();
        nameScope.Register("Root", this);

        // Two columns: a fixed 200-pixel list column and a detail column that takes all remaining
        // width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("200,*") };

        grid.Children.Add(BuildPersonList());

        // The divider sits in column 0, right-aligned and 1 pixel wide, so it draws over the
        // list's right edge instead of needing a column of its own.
        var divider = new Border { Width = 1, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(divider, 0);
        BindResource(divider, Border.BackgroundProperty, "BrushBorder");
        grid.Children.Add(divider);

        // A plain Panel lays every child over the same area, and later children draw on top. Each
        // child's visibility is bound to its own flag. If two flags were true at once, both views
        // would render stacked, with the cleanup panel topmost.
        var detail = new Panel();
        Grid.SetColumn(detail, 1);
        detail.Children.Add(BuildPlaceholder());
        detail.Children.Add(BuildEditor());
        detail.Children.Add(BuildMergePanel());
        detail.Children.Add(BuildCleanupPanel());
        grid.Children.Add(detail);

        Content = grid;

        // The scope is attached and completed only after every control has been created. Complete
        // marks registration as finished, so pending name lookups can resolve.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Children of a DockPanel are docked in the order they are added, and the last child fills
    /// what is left. The filter goes on top, the action buttons go at the bottom, and the scrolling
    /// list is added last so it takes the remaining height.
    /// </summary>
    private static Control BuildPersonList()
    {
        var panel = new DockPanel();
        Grid.SetColumn(panel, 0);
        BindResource(panel, Panel.BackgroundProperty, "BrushBackgroundAlt");

        var filter = new TextBox
        {
            Margin = new Thickness(8, 8, 8, 4),
            PlaceholderText = Strings.ManageLookups_Filter_Watermark
        };
        DockPanel.SetDock(filter, Dock.Top);
        // EditBinding makes the filter write FilterText on every keystroke, not only when focus
        // leaves the box.
        filter.Bind(TextBox.TextProperty, EditBinding("FilterText"));
        panel.Children.Add(filter);

        var actions = new StackPanel { Spacing = 4, Margin = new Thickness(8, 4, 8, 8) };
        DockPanel.SetDock(actions, Dock.Bottom);

        var add = CommandButton(Strings.ManageLookups_Add, "AddCommand");
        add.HorizontalAlignment = HorizontalAlignment.Left;
        actions.Children.Add(add);

        // The badge shows CleanupProposalCount and is visible only while HasCleanupProposals is
        // true. It sits inside the cleanup button beside its label.
        var badgeText = new TextBlock { FontSize = 11, Foreground = Brushes.White };
        badgeText.Bind(TextBlock.TextProperty, new Binding("CleanupProposalCount"));
        var badge = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(6, 1),
            VerticalAlignment = VerticalAlignment.Center,
            Child = badgeText
        };
        badge.Bind(IsVisibleProperty, new Binding("HasCleanupProposals"));
        BindResource(badge, Border.BackgroundProperty, "BrushPrimaryBlue");

        var cleanupContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        cleanupContent.Children.Add(new TextBlock
        {
            Text = Strings.ManageLookups_DataCleanup,
            VerticalAlignment = VerticalAlignment.Center
        });
        cleanupContent.Children.Add(badge);

        // Null text makes CommandButton leave Content unset, so the label-plus-badge stack can be
        // assigned as content here.
        var cleanup = CommandButton(null, "OpenCleanupCommand");
        cleanup.HorizontalAlignment = HorizontalAlignment.Left;
        cleanup.Content = cleanupContent;
        actions.Children.Add(cleanup);
        panel.Children.Add(actions);

        // The scanning notice sits in the same scroll content as the list, directly above it, and
        // shows only while IsScanning is true.
        var scanning = new TextBlock
        {
            Text = Strings.ManageLookups_Scanning,
            FontSize = 11,
            Margin = new Thickness(8, 4, 8, 0)
        };
        BindResource(scanning, TextBlock.ForegroundProperty, "BrushTextSecondary");
        scanning.Bind(IsVisibleProperty, new Binding("IsScanning"));

        // The item template ignores both lambda arguments. Each generated item gets its row as
        // DataContext, so BuildPersonListItem can bind by path.
        var list = new ListBox
        {
            Margin = new Thickness(0, 4, 0, 0),
            MinHeight = 200,
            Background = Brushes.Transparent,
            ItemTemplate = new FuncDataTemplate<PersonRow>((_, _) => BuildPersonListItem())
        };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding("Persons"));
        // ListBox.SelectedItem binds two-way by default, so choosing a row writes SelectedPerson,
        // and setting SelectedPerson in the view model moves the selection.
        list.Bind(ListBox.SelectedItemProperty, new Binding("SelectedPerson"));

        var listContent = new StackPanel { Spacing = 0 };
        listContent.Children.Add(scanning);
        listContent.Children.Add(list);
        panel.Children.Add(new ScrollViewer { Content = listContent });

        return panel;
    }

    /// <summary>
    /// The centered hint appears only while ShowPlaceholder is true.
    /// </summary>
    private static Control BuildPlaceholder()
    {
        var hint = new TextBlock
        {
            Text = Strings.ManageLookups_SelectPerson,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(hint, TextBlock.ForegroundProperty, "BrushTextSecondary");
        hint.Bind(IsVisibleProperty, new Binding("ShowPlaceholder"));
        return hint;
    }

    /// <summary>
    /// Lays out the single-person editor as one vertical form. The whole form scrolls and is
    /// visible only while IsEditing is true.
    /// </summary>
    private static Control BuildEditor()
    {
        var form = new StackPanel { Margin = new Thickness(16), Spacing = 8 };

        form.Children.Add(FieldLabel(Strings.ManageLookups_DisplayName));
        var displayName = new TextBox { FontSize = 13 };
        displayName.Bind(TextBox.TextProperty, EditBinding("EditDisplayName"));
        // The behavior is attached to the display-name box, and its Sequence property is fed from
        // FocusRequestSequence, so each change to that number reaches this box.
        var focusBehavior = new FocusWhenChangedBehavior();
        focusBehavior.Bind(FocusWhenChangedBehavior.SequenceProperty, new Binding("FocusRequestSequence"));
        Interaction.GetBehaviors(displayName).Add(focusBehavior);
        form.Children.Add(displayName);

        form.Children.Add(FieldLabel(Strings.ManageLookups_SortName));
        var sortRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var sortName = new TextBox { FontSize = 13, MinWidth = 180 };
        sortName.Bind(TextBox.TextProperty, EditBinding("EditSortName"));
        sortRow.Children.Add(sortName);
        // The use-suggested button and the hint text below are bound to the same
        // HasSortNameSuggestion flag, so they appear and disappear together.
        var useSuggested = CommandButton(Strings.ManageLookups_UseSuggested, "UseSuggestedSortNameCommand");
        useSuggested.FontSize = 11;
        useSuggested.Padding = new Thickness(4);
        useSuggested.Bind(IsVisibleProperty, new Binding("HasSortNameSuggestion"));
        sortRow.Children.Add(useSuggested);
        form.Children.Add(sortRow);

        var suggestion = new TextBlock { FontSize = 11, TextWrapping = TextWrapping.Wrap };
        BindResource(suggestion, TextBlock.ForegroundProperty, "BrushTextSecondary");
        suggestion.Bind(IsVisibleProperty, new Binding("HasSortNameSuggestion"));
        // StringFormat puts SuggestedSortName into the localized format string. For example, with
        // a format like "Suggested: {0}" and the value "Doe, Jane", the text reads "Suggested:
        // Doe, Jane".
        suggestion.Bind(TextBlock.TextProperty, new Binding("SuggestedSortName")
        {
            StringFormat = Strings.ManageLookups_SortNameSuggestionHint
        });
        form.Children.Add(suggestion);

        var usage = new TextBlock { FontSize = 12 };
        BindResource(usage, TextBlock.ForegroundProperty, "BrushTextSecondary");
        // BookCount is formatted the same way. A count of 3 with a format like "Used in {0} books"
        // displays "Used in 3 books".
        usage.Bind(TextBlock.TextProperty, new Binding("BookCount")
        {
            StringFormat = Strings.ManageLookups_UsedInBooks
        });
        form.Children.Add(usage);

        var error = new TextBlock { FontSize = 12 };
        BindResource(error, TextBlock.ForegroundProperty, "BrushDestructive");
        error.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        // The message text and its visibility are bound separately. The converter hides the line
        // whenever ErrorMessage is null or empty, so no blank red line takes up space.
        error.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
        form.Children.Add(error);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Save is styled as the accent action. Discard, Delete and StartMerge are plain buttons
        // bound to their own commands.
        buttons.Children.Add(CommandButton(Strings.Common_Save, "SaveCommand", accent: true));
        buttons.Children.Add(CommandButton(Strings.Common_Discard, "DiscardCommand"));
        buttons.Children.Add(CommandButton(Strings.ManageLookups_Delete, "DeleteCommand"));
        buttons.Children.Add(CommandButton(Strings.ManageLookups_Merge, "StartMergeCommand"));
        form.Children.Add(buttons);

        // A 1-pixel filled rectangle serves as a horizontal rule between the name editor and the
        // author and bio parts.
        var rule = new Rectangle { Height = 1, Margin = new Thickness(0, 8) };
        BindResource(rule, Shape.FillProperty, "BrushBorder");
        form.Children.Add(rule);

        var filterToAuthor = CommandButton(Strings.ManageLookups_FilterToAuthor, "FilterToAuthorCommand", accent: true);
        filterToAuthor.HorizontalAlignment = HorizontalAlignment.Left;
        // Shown only when CanFilterToAuthor is true.
        filterToAuthor.Bind(IsVisibleProperty, new Binding("CanFilterToAuthor"));
        form.Children.Add(filterToAuthor);

        var bio = new StackPanel { Spacing = 4 };
        var bioHeading = new TextBlock
        {
            Text = Strings.Person_Section_Bio,
            FontSize = 12,
            FontWeight = FontWeight.SemiBold
        };
        BindResource(bioHeading, TextBlock.ForegroundProperty, "BrushTextSecondary");
        bio.Children.Add(bioHeading);

        bio.Children.Add(FieldLabel(Strings.Person_Label_Bio));
        // AcceptsReturn lets Enter insert line breaks, and the fixed 80-pixel height keeps a long
        // bio from stretching the form.
        var bioText = new TextBox
        {
            FontSize = 13,
            AcceptsReturn = true,
            Height = 80,
            TextWrapping = TextWrapping.Wrap
        };
        bioText.Bind(TextBox.TextProperty, EditBinding("EditBio"));
        bio.Children.Add(bioText);

        bio.Children.Add(FieldLabel(Strings.Person_Label_Born));
        bio.Children.Add(EditField("EditBorn"));
        bio.Children.Add(FieldLabel(Strings.Person_Label_Birthplace));
        bio.Children.Add(EditField("EditBirthplace"));
        bio.Children.Add(FieldLabel(Strings.Person_Label_Died));
        bio.Children.Add(EditField("EditDied"));
        bio.Children.Add(FieldLabel(Strings.Person_Label_DeathPlace));
        bio.Children.Add(EditField("EditDeathPlace"));
        bio.Children.Add(FieldLabel(Strings.Person_Label_Website));
        bio.Children.Add(EditField("EditWebsite"));

        // The bio fields have their own SaveBioCommand, separate from the SaveCommand used by the
        // name fields above.
        var saveBio = CommandButton(Strings.Person_Bio_SaveButton, "SaveBioCommand", accent: true);
        saveBio.HorizontalAlignment = HorizontalAlignment.Left;
        saveBio.Margin = new Thickness(0, 4, 0, 0);
        bio.Children.Add(saveBio);

        // Only the top edge of the border is drawn, acting as a separator. The whole bio section
        // is hidden unless ShowBio is true.
        var bioSection = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 8, 0, 0),
            Margin = new Thickness(0, 4, 0, 0),
            Child = bio
        };
        bioSection.Bind(IsVisibleProperty, new Binding("ShowBio"));
        BindResource(bioSection, Border.BorderBrushProperty, "BrushBorder");
        form.Children.Add(bioSection);

        var editor = new ScrollViewer { Content = form };
        editor.Bind(IsVisibleProperty, new Binding("IsEditing"));
        return editor;
    }

    /// <summary>
    /// Shows the merge source and target side by side, with an arrow between them and confirm and
    /// cancel buttons below. The panel is visible only while IsMerging is true.
    /// </summary>
    private static Control BuildMergePanel()
    {
        var content = new StackPanel { Margin = new Thickness(16), Spacing = 8 };

        content.Children.Add(new TextBlock
        {
            Text = Strings.Person_Merge_Heading,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // With "*,Auto,*" the two cards split the width equally, and the arrow column takes only
        // the arrow's own width.
        var pair = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
            RowDefinitions = new RowDefinitions("Auto")
        };
        // The source card goes in column 0 and the target card in column 2, each bound to its own
        // view-model property.
        pair.Children.Add(MergeCard(0, "MergeSource", BuildMergeSourceCard));
        var arrow = new TextBlock
        {
            Text = Strings.Person_Merge_Arrow,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(8, 0)
        };
        Grid.SetColumn(arrow, 1);
        pair.Children.Add(arrow);
        pair.Children.Add(MergeCard(2, "MergeTarget", BuildMergeTargetCard));
        content.Children.Add(pair);

        var confirmBody = new TextBlock
        {
            Text = Strings.ManageLookups_MergeConfirmBody,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 0)
        };
        BindResource(confirmBody, TextBlock.ForegroundProperty, "BrushTextSecondary");
        content.Children.Add(confirmBody);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(CommandButton(Strings.ManageLookups_ConfirmMerge, "ConfirmMergeCommand", accent: true));
        buttons.Children.Add(CommandButton(Strings.ManageLookups_CancelMerge, "CancelMergeCommand"));
        content.Children.Add(buttons);

        var panel = new ScrollViewer { Content = content };
        panel.Bind(IsVisibleProperty, new Binding("IsMerging"));
        return panel;
    }

    /// <summary>
    /// Wraps a ContentControl bound to contentPath in a bordered card placed at the given grid
    /// column. The FuncDataTemplate&lt;PersonRow&gt; matches only PersonRow content, so when the
    /// bound value is null the card shows nothing. buildItem runs each time the template builds a
    /// control.
    /// </summary>
    private static Border MergeCard(int column, string contentPath, Func<Control> buildItem)
    {
        var presenter = new ContentControl
        {
            ContentTemplate = new FuncDataTemplate<PersonRow>((_, _) => buildItem())
        };
        presenter.Bind(ContentControl.ContentProperty, new Binding(contentPath));

        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8),
            Child = presenter
        };
        Grid.SetColumn(card, column);
        BindResource(card, Border.BorderBrushProperty, "BrushBorder");
        return card;
    }

    /// <summary>
    /// Overlays the proposals view and the ignored view in one Panel, each gated by its own flag.
    /// The outer panel itself shows only while IsCleanupOpen is true.
    /// </summary>
    private static Control BuildCleanupPanel()
    {
        var panel = new Panel();
        panel.Bind(IsVisibleProperty, new Binding("IsCleanupOpen"));
        panel.Children.Add(BuildProposalsView());
        panel.Children.Add(BuildIgnoredView());
        return panel;
    }

    /// <summary>
    /// DockPanel order is significant here. Header and selection dock at the top. Bottom-docked
    /// children stack upward in the order they are added, so from the bottom they run: footer,
    /// separator, duplicates, separator, apply row. The DataGrid is added last and fills the space
    /// left between the top and bottom groups.
    /// </summary>
    private static Control BuildProposalsView()
    {
        var view = new DockPanel();
        view.Bind(IsVisibleProperty, new Binding("IsShowingProposals"));

        var header = new StackPanel { Margin = new Thickness(16, 16, 16, 8), Spacing = 8 };
        DockPanel.SetDock(header, Dock.Top);
        header.Children.Add(new TextBlock
        {
            Text = Strings.ManageLookups_DataCleanupTitle,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        });
        var description = new TextBlock
        {
            Text = Strings.ManageLookups_DataCleanupDesc,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        BindResource(description, TextBlock.ForegroundProperty, "BrushTextSecondary");
        header.Children.Add(description);
        // The no-cleanup message appears only while HasNoCleanupProposals is true.
        var empty = new TextBlock { Text = Strings.ManageLookups_NoCleanup, FontSize = 13 };
        BindResource(empty, TextBlock.ForegroundProperty, "BrushTextSecondary");
        empty.Bind(IsVisibleProperty, new Binding("HasNoCleanupProposals"));
        header.Children.Add(empty);
        view.Children.Add(header);

        var selection = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(16, 0, 16, 8)
        };
        DockPanel.SetDock(selection, Dock.Top);
        selection.Children.Add(CommandButton(Strings.ManageLookups_SelectAll, "SelectAllCommand"));
        selection.Children.Add(CommandButton(Strings.ManageLookups_DeselectAll, "DeselectAllCommand"));
        view.Children.Add(selection);

        // The star column holds the ignored-count summary, and the Auto column keeps Close at the
        // right edge.
        var footer = new Grid
        {
            Margin = new Thickness(16, 8, 16, 16),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        DockPanel.SetDock(footer, Dock.Bottom);
        var ignoredInfo = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The ignored summary and its view-ignored button show only while HasIgnoredProposals is
        // true.
        ignoredInfo.Bind(IsVisibleProperty, new Binding("HasIgnoredProposals"));
        var ignoredCount = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        ignoredCount.Bind(TextBlock.TextProperty, new Binding("IgnoredSummary"));
        BindResource(ignoredCount, TextBlock.ForegroundProperty, "BrushTextSecondary");
        ignoredInfo.Children.Add(ignoredCount);
        ignoredInfo.Children.Add(CommandButton(Strings.Person_Cleanup_ViewIgnored, "ShowIgnoredCommand"));
        footer.Children.Add(ignoredInfo);
        var close = CommandButton(Strings.Common_Close, "CloseCleanupCommand");
        Grid.SetColumn(close, 1);
        close.HorizontalAlignment = HorizontalAlignment.Right;
        footer.Children.Add(close);
        view.Children.Add(footer);

        // A new separator instance is made for each use because a control can have only one
        // parent.
        view.Children.Add(DuplicatesSeparator());

        var duplicates = new StackPanel { Margin = new Thickness(16, 8), Spacing = 4 };
        DockPanel.SetDock(duplicates, Dock.Bottom);
        duplicates.Bind(IsVisibleProperty, new Binding("HasSuspectedDuplicates"));
        duplicates.Children.Add(new TextBlock
        {
            Text = Strings.ManageLookups_SuspectedDuplicates,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        });
        var duplicatesDescription = new TextBlock
        {
            Text = Strings.ManageLookups_SuspectedDuplicatesDesc,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        BindResource(duplicatesDescription, TextBlock.ForegroundProperty, "BrushTextSecondary");
        duplicates.Children.Add(duplicatesDescription);
        // Each suspected-duplicate pair gets its control from BuildDuplicatePairItem through the
        // typed template. MaxHeight 180 on the scroller keeps a long duplicate list from squeezing
        // the proposals grid.
        var duplicateList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SuspectedDuplicatePair>((_, _) => BuildDuplicatePairItem())
        };
        duplicateList.Bind(ItemsControl.ItemsSourceProperty, new Binding("SuspectedDuplicates"));
        duplicates.Children.Add(new ScrollViewer { MaxHeight = 180, Content = duplicateList });
        view.Children.Add(duplicates);

        view.Children.Add(DuplicatesSeparator());

        var applyRow = new Grid { Margin = new Thickness(16, 8) };
        DockPanel.SetDock(applyRow, Dock.Bottom);
        var apply = CommandButton(Strings.Common_Apply, "ApplyCleanupCommand", accent: true);
        apply.HorizontalAlignment = HorizontalAlignment.Right;
        applyRow.Children.Add(apply);
        view.Children.Add(applyRow);

        // The grid is editable overall, but every column except SortName is marked read-only, so a
        // user can change only the sort name.
        var proposals = new DataGrid
        {
            Margin = new Thickness(16, 0),
            IsReadOnly = false,
            CanUserResizeColumns = true,
            CanUserReorderColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            SelectionMode = DataGridSelectionMode.Single,
            AutoGenerateColumns = false
        };
        proposals.Bind(DataGrid.ItemsSourceProperty, new Binding("CleanupProposals"));
        proposals.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Column_CurrentName,
            Binding = new Binding("CurrentName"),
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        proposals.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Column_ProposedName,
            Binding = new Binding("ProposedName"),
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        // A TwoWay binding writes each edited sort name back into its CleanupProposalRow.
        proposals.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Column_SortName,
            Binding = new Binding("SortName") { Mode = BindingMode.TwoWay },
            IsReadOnly = false,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        // Template columns have no cell binding, so SortMemberPath is what lets this column sort
        // by ApplyChecked.
        proposals.Columns.Add(new DataGridTemplateColumn
        {
            Header = Strings.Person_Column_Apply,
            Width = DataGridLength.Auto,
            SortMemberPath = "ApplyChecked",
            CellTemplate = new FuncDataTemplate<CleanupProposalRow>((_, _) => BuildApplyCell())
        });
        proposals.Columns.Add(new DataGridTemplateColumn
        {
            Header = Strings.Person_Cleanup_Ignore,
            Width = DataGridLength.Auto,
            CellTemplate = new FuncDataTemplate<CleanupProposalRow>((_, _) => BuildIgnoreCell())
        });
        // The grid is added last so it becomes the DockPanel's fill child.
        view.Children.Add(proposals);

        return view;
    }

    /// <summary>
    /// Read-only list of ignored proposals with a back button. It is visible only while
    /// IsShowingIgnored is true.
    /// </summary>
    private static Control BuildIgnoredView()
    {
        var view = new DockPanel();
        view.Bind(IsVisibleProperty, new Binding("IsShowingIgnored"));

        var header = new StackPanel { Margin = new Thickness(16, 16, 16, 8), Spacing = 8 };
        DockPanel.SetDock(header, Dock.Top);
        header.Children.Add(new TextBlock
        {
            Text = Strings.Person_Cleanup_IgnoredTitle,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        });
        view.Children.Add(header);

        var footer = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(16, 8, 16, 16),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        DockPanel.SetDock(footer, Dock.Bottom);
        footer.Children.Add(CommandButton(Strings.Person_Cleanup_BackToProposals, "BackToProposalsCommand"));
        view.Children.Add(footer);

        var ignored = new DataGrid
        {
            Margin = new Thickness(16, 0),
            IsReadOnly = true,
            CanUserReorderColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            SelectionMode = DataGridSelectionMode.Single,
            AutoGenerateColumns = false
        };
        ignored.Bind(DataGrid.ItemsSourceProperty, new Binding("IgnoredProposals"));
        ignored.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Cleanup_Column_Person,
            Binding = new Binding("PersonName"),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        // Kind has a fixed 100-pixel width. Person and Content split the remaining width 1:2, so
        // with 450 pixels left, Person gets 150 and Content gets 300.
        ignored.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Cleanup_Column_Kind,
            Binding = new Binding("Kind"),
            Width = new DataGridLength(100)
        });
        ignored.Columns.Add(new DataGridTextColumn
        {
            Header = Strings.Person_Cleanup_Column_Content,
            Binding = new Binding("Content"),
            Width = new DataGridLength(2, DataGridLengthUnitType.Star)
        });
        // Each row's unignore control comes from BuildUnignoreCell, with the IgnoredProposalRow as
        // its DataContext.
        ignored.Columns.Add(new DataGridTemplateColumn
        {
            Header = Strings.Person_Cleanup_Unignore,
            Width = DataGridLength.Auto,
            CellTemplate = new FuncDataTemplate<IgnoredProposalRow>((_, _) => BuildUnignoreCell())
        });
        view.Children.Add(ignored);

        return view;
    }

    /// <summary>
    /// Returns a bottom-docked separator that shows only while HasSuspectedDuplicates is true,
    /// matching the duplicates block it frames.
    /// </summary>
    private static Separator DuplicatesSeparator()
    {
        var separator = new Separator { Margin = new Thickness(16, 4) };
        DockPanel.SetDock(separator, Dock.Bottom);
        separator.Bind(IsVisibleProperty, new Binding("HasSuspectedDuplicates"));
        return separator;
    }

    /// <summary>
    /// Binds Command to commandPath on the DataContext and adds the "accent" style class on
    /// request. When text is null, Content is left empty so the caller can set richer content.
    /// </summary>
    private static Button CommandButton(string? text, string commandPath, bool accent = false)
    {
        var button = new Button();
        if (accent)
            button.Classes.Add("accent");
        if (text != null)
            button.Content = text;
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Small 12-point label placed above each form field.
    /// </summary>
    private static TextBlock FieldLabel(string text) => new() { Text = text, FontSize = 12 };

    /// <summary>
    /// A 13-point text box bound two-way to path through EditBinding.
    /// </summary>
    private static TextBox EditField(string path)
    {
        var box = new TextBox { FontSize = 13 };
        box.Bind(TextBox.TextProperty, EditBinding(path));
        return box;
    }

    /// <summary>
    /// TwoWay with the PropertyChanged trigger writes the source on every text change, so the view
    /// model sees each keystroke.
    /// </summary>
    private static Binding EditBinding(string path) =>
        new(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

    /// <summary>
    /// GetResourceObservable looks up key through the control's resource chain and pushes a new
    /// value whenever that resource changes, so bound colors follow theme or resource updates.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));
}
