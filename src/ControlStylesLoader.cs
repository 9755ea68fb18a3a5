/*
 * Fills an Avalonia Styles collection with the look of a data grid: alternating row backgrounds,
 * hover, selected and overdue row states, column header and cell sizing, coloured text classes,
 * and replacement header templates for sort direction. Selectors are built in code through small
 * local helpers, and most colours come from named resources looked up at runtime through
 * ResourceSetter. When several styles match the same control and property, the one added later
 * wins, so the order of the Add calls decides which state shows.
 */
#pragma warning disable 1591

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

public partial class ControlStylesLoader
{
    /// <summary>
    /// Marked unsafe only because the two sort-header templates take the address of a static
    /// builder method as a function pointer.
    /// </summary>
    public static unsafe void PopulateGridStyles(IServiceProvider serviceProvider, Styles styles)
    {
        // The helpers build a fresh selector on every call, so each style gets its own selector
        // chain.
        static Selector Row() => Selectors.OfType(null, typeof(DataGridRow));
        static Selector RowState(string state) => Selectors.Class(Row(), state);
        // Matches the Border named BackgroundBorder inside the row's template, so a state colour
        // reaches that border as well as the row's own Background.
        static Selector RowBorder(string state) =>
            Selectors.Name(Selectors.OfType(Selectors.Template(RowState(state)), typeof(Border)), "BackgroundBorder");
        static Selector TextClass(string textClass) =>
            Selectors.Class(Selectors.OfType(null, typeof(TextBlock)), textClass);
        // Matches a TextBlock with the given class anywhere inside a selected row. These styles
        // are added after the plain text-class styles so that selection overrides them.
        static Selector SelectedTextClass(string textClass) =>
            Selectors.Class(Selectors.OfType(Selectors.Descendant(RowState(":selected")), typeof(TextBlock)), textClass);

        // NthChild(2, 1) matches positions 2n+1, i.e. rows 1, 3, 5. For row 3, n = 1 gives 2·1+1 =
        // 3.
        var oddRows = new Style { Selector = Selectors.NthChild(Row(), 2, 1) };
        oddRows.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushBackground"));
        styles.Add(oddRows);

        // NthChild(2, 0) matches positions 2n, i.e. rows 2, 4, 6.
        var evenRows = new Style { Selector = Selectors.NthChild(Row(), 2, 0) };
        evenRows.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushBackgroundAlt"));
        styles.Add(evenRows);

        var hoverRow = new Style { Selector = RowState(":pointerover") };
        hoverRow.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushRowHover"));
        styles.Add(hoverRow);

        // The row and its template border are both given the state colour, so it shows whichever
        // of the two paints the background.
        var hoverRowBorder = new Style { Selector = RowBorder(":pointerover") };
        hoverRowBorder.Add(ResourceSetter(Border.BackgroundProperty, "BrushRowHover"));
        styles.Add(hoverRowBorder);

        // Added after the hover styles, so a selected row under the pointer keeps the selected
        // colour.
        var selectedRow = new Style { Selector = RowState(":selected") };
        selectedRow.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushRowSelected"));
        selectedRow.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedRow);

        var selectedRowBorder = new Style { Selector = RowBorder(":selected") };
        selectedRowBorder.Add(ResourceSetter(Border.BackgroundProperty, "BrushRowSelected"));
        styles.Add(selectedRowBorder);

        // Descendant TextBlocks are recoloured directly, so text keeps the selected text colour
        // even where a TextBlock sets its own Foreground.
        var selectedRowText = new Style
        {
            Selector = Selectors.OfType(Selectors.Descendant(RowState(":selected")), typeof(TextBlock))
        };
        selectedRowText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedRowText);

        // Added after the selected styles, so an overdue row keeps the overdue background when
        // selected; a selected row's text colour still applies.
        var overdueRow = new Style { Selector = RowState("overdue") };
        overdueRow.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushRowOverdue"));
        styles.Add(overdueRow);

        var overdueRowBorder = new Style { Selector = RowBorder("overdue") };
        overdueRowBorder.Add(ResourceSetter(Border.BackgroundProperty, "BrushRowOverdue"));
        styles.Add(overdueRowBorder);

        var columnHeader = new Style { Selector = Selectors.OfType(null, typeof(DataGridColumnHeader)) };
        columnHeader.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "BrushBackgroundAlt"));
        columnHeader.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "BrushTextPrimary"));
        // A FontWeight value of 600 is the semi-bold weight.
        columnHeader.Add(new Setter(TemplatedControl.FontWeightProperty, (FontWeight)600));
        columnHeader.Add(new Setter(TemplatedControl.FontSizeProperty, 13d));
        columnHeader.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, "BrushPrimaryBlue"));
        // Thickness order is left, top, right, bottom, so only a 2-unit bottom rule is drawn under
        // each header.
        columnHeader.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 2d)));
        styles.Add(columnHeader);

        var rowHeight = new Style { Selector = Row() };
        rowHeight.Add(new Setter(Layoutable.MinHeightProperty, 32d));
        styles.Add(rowHeight);

        var cell = new Style { Selector = Selectors.OfType(null, typeof(DataGridCell)) };
        // 12 units of horizontal and 8 units of vertical padding.
        cell.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12d, 8d, 12d, 8d)));
        cell.Add(new Setter(TemplatedControl.FontSizeProperty, 13d));
        styles.Add(cell);

        var titleText = new Style { Selector = TextClass("titleText") };
        titleText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushPrimaryBlue"));
        titleText.Add(new Setter(TextBlock.FontWeightProperty, (FontWeight)600));
        styles.Add(titleText);

        var selectedTitleText = new Style { Selector = SelectedTextClass("titleText") };
        selectedTitleText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedTitleText);

        var authorText = new Style { Selector = TextClass("authorText") };
        authorText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushTextSecondary"));
        styles.Add(authorText);

        var selectedAuthorText = new Style { Selector = SelectedTextClass("authorText") };
        selectedAuthorText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedAuthorText);

        var yearText = new Style { Selector = TextClass("yearText") };
        yearText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushTextTertiary"));
        styles.Add(yearText);

        var selectedYearText = new Style { Selector = SelectedTextClass("yearText") };
        selectedYearText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedYearText);

        var ratingText = new Style { Selector = TextClass("ratingText") };
        ratingText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushStarFull"));
        styles.Add(ratingText);

        var selectedRatingText = new Style { Selector = SelectedTextClass("ratingText") };
        selectedRatingText.Add(ResourceSetter(TextBlock.ForegroundProperty, "BrushRowSelectedText"));
        styles.Add(selectedRatingText);

        // A header with the sort-asc class gets a whole replacement template, not just extra
        // setters.
        var sortAscendingHeader = new Style
        {
            Selector = Selectors.Class(Selectors.OfType(null, typeof(DataGridColumnHeader)), "sort-asc")
        };
        // The template content is built only when the template is applied. The builder is passed
        // as a function pointer together with serviceProvider, which the deferred factory uses
        // when it builds the content.
        sortAscendingHeader.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
        {
            Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                (nint)(delegate*<IServiceProvider, object>)&XamlClosure_3.Build_1, serviceProvider)
        }));
        styles.Add(sortAscendingHeader);

        var sortDescendingHeader = new Style
        {
            Selector = Selectors.Class(Selectors.OfType(null, typeof(DataGridColumnHeader)), "sort-desc")
        };
        // Same deferred construction as the ascending header, with the second builder method.
        sortDescendingHeader.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
        {
            Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                (nint)(delegate*<IServiceProvider, object>)&XamlClosure_3.Build_2, serviceProvider)
        }));
        styles.Add(sortDescendingHeader);
    }

    /// <summary>
    /// The Setter holds a DynamicResourceExtension, not a resolved brush, so the value is looked up
    /// by key at runtime and follows changes to that resource.
    /// </summary>
    private static Setter ResourceSetter(AvaloniaProperty property, string resourceKey) =>
        new Setter(property, new DynamicResourceExtension(resourceKey));
}
