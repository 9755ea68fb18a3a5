/*
 * Builds in code the item and cell controls of the person tab: list items, merge cards, checkbox
 * and button cells, and duplicate-pair rows. Each control binds by path to its DataContext, so the
 * items must expose DisplayName, SortName, BookCount, ApplyChecked, First and Second, and the
 * command properties named here. PersonCard, SecondaryText and RowButton are the shared pieces the
 * builders combine.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Views;

public partial class PersonTabView
{
    private static Control BuildPersonListItem()
    {
        var item = new StackPanel();
        var name = new TextBlock { FontSize = 13, TextTrimming = TextTrimming.CharacterEllipsis };
        name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        item.Children.Add(name);
        item.Children.Add(SecondaryText("SortName", null));
        return item;
    }

    private static Control BuildMergeSourceCard() => PersonCard();

    private static Control BuildMergeTargetCard()
    {
        // The person that stays shows in the accent colour.
        var card = PersonCard();
        // Child 0 of PersonCard is the name TextBlock, so only the name is recoloured; this
        // depends on PersonCard adding the name first.
        BindResource((TextBlock)card.Children[0], TextBlock.ForegroundProperty, "BrushPrimaryBlue");
        return card;
    }

    private static Control BuildApplyCell()
    {
        var check = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
        // TwoWay, so ticking the box writes back to ApplyChecked on the row.
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("ApplyChecked") { Mode = BindingMode.TwoWay });
        return check;
    }

    private static Control BuildIgnoreCell() => RowButton(Strings.Person_Cleanup_Ignore, "IgnoreCommand");

    private static Control BuildUnignoreCell() => RowButton(Strings.Person_Cleanup_Unignore, "UnignoreCommand");

    private static Control BuildDuplicatePairItem()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Thickness(0, 2) };
        // The null entry becomes a fixed separator text between the first and second person's
        // names.
        foreach (var path in new[] { "First.DisplayName", null, "Second.DisplayName" })
        {
            var text = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
            if (path == null)
                text.Text = Strings.Person_Merge_Arrow;
            else
                text.Bind(TextBlock.TextProperty, new Binding(path));
            row.Children.Add(text);
        }
        row.Children.Add(RowButton(Strings.ManageLookups_Merge, "MergeCommand"));
        return row;
    }

    private static StackPanel PersonCard()
    {
        var card = new StackPanel { Spacing = 2 };
        var name = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        card.Children.Add(name);
        card.Children.Add(SecondaryText("SortName", null));
        // The localised pattern is the binding's StringFormat, so the bare book count is shown
        // inside that text.
        card.Children.Add(SecondaryText("BookCount", Strings.ManageLookups_UsedInBooks));
        return card;
    }

    private static TextBlock SecondaryText(string path, string? format)
    {
        var text = new TextBlock { FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis };
        // A null format shows the bound value as it is.
        text.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
        BindResource(text, TextBlock.ForegroundProperty, "BrushTextSecondary");
        return text;
    }

    private static Button RowButton(string text, string commandPath)
    {
        var button = CommandButton(text, commandPath);
        // The small padding keeps the button within a list row's height.
        button.Padding = new Thickness(6, 2);
        button.VerticalAlignment = VerticalAlignment.Center;
        return button;
    }
}
