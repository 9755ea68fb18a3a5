namespace CompiledAvaloniaXaml;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

public partial class ControlStylesLoader
{
    /// <summary>The icon resource keys the views look up, each built on first use.</summary>
    private static readonly (string Key, Func<IServiceProvider, object> Build)[] Icons =
    [
        ("Icon.Add", XamlClosure_4.BuildAddIcon), ("Icon.Edit", XamlClosure_4.BuildEditIcon),
        ("Icon.Delete", XamlClosure_4.BuildDeleteIcon), ("Icon.Open", XamlClosure_4.BuildOpenIcon),
        ("Icon.DismissCircle", XamlClosure_4.BuildDismissCircleIcon), ("Icon.DocumentCopy", XamlClosure_4.BuildDocumentCopyIcon),
        ("Icon.Clipboard", XamlClosure_4.BuildClipboardIcon), ("Icon.ArrowImport", XamlClosure_4.BuildArrowImportIcon),
        ("Icon.DatabaseLink", XamlClosure_4.BuildDatabaseLinkIcon), ("Icon.TableEdit", XamlClosure_4.BuildTableEditIcon),
        ("Icon.BookArrowClockwise", XamlClosure_4.BuildBookArrowClockwiseIcon), ("Icon.FolderArrowRight", XamlClosure_4.BuildFolderArrowRightIcon),
        ("Icon.PersonArrowRight", XamlClosure_4.BuildPersonArrowRightIcon), ("Icon.PersonArrowLeft", XamlClosure_4.BuildPersonArrowLeftIcon),
        ("Icon.Search", XamlClosure_4.BuildSearchIcon), ("Icon.Filter", XamlClosure_4.BuildFilterIcon),
        ("Icon.Book", XamlClosure_4.BuildBookIcon),
    ];

    /// <summary>The service provider the style and icon builders run under: the application is its root and only parent.</summary>
    public static IServiceProvider CreateRootProvider(Application app)
    {
        var context = new BuildContext(null, app);
        context.PushParent(app);
        return context;
    }

    /// <summary>
    /// Registers the icons as deferred resources. Each builder gets the root provider so its Css
    /// DynamicResource finds the application's IconCss through the parent stack.
    /// </summary>
    public static void PopulateIcons(IServiceProvider serviceProvider, ResourceDictionary resources)
    {
        foreach (var (key, build) in Icons)
            resources.AddDeferred(key, _ => build(serviceProvider));
    }

    private partial class XamlClosure_4
    {
        public static BuildContext CreateContext(IServiceProvider serviceProvider) =>
            new(serviceProvider, serviceProvider.GetService(typeof(IRootObjectProvider)) is IRootObjectProvider r ? r.RootObject : null);

        public static object BuildAddIcon(IServiceProvider sp) => CreateIcon(sp, "add.svg", IconCss);
        public static object BuildEditIcon(IServiceProvider sp) => CreateIcon(sp, "edit.svg", IconCss);
        public static object BuildDeleteIcon(IServiceProvider sp) => CreateIcon(sp, "delete.svg", IconCss);
        public static object BuildOpenIcon(IServiceProvider sp) => CreateIcon(sp, "open.svg", IconCss);
        public static object BuildDismissCircleIcon(IServiceProvider sp) => CreateIcon(sp, "dismiss-circle.svg", IconCss);
        public static object BuildDocumentCopyIcon(IServiceProvider sp) => CreateIcon(sp, "document-copy.svg", IconCss);
        public static object BuildClipboardIcon(IServiceProvider sp) => CreateIcon(sp, "clipboard.svg", IconCss);
        public static object BuildArrowImportIcon(IServiceProvider sp) => CreateIcon(sp, "arrow-import.svg", IconCss);
        public static object BuildDatabaseLinkIcon(IServiceProvider sp) => CreateIcon(sp, "database-link.svg", IconCss);
    }

    /// <summary>Sort arrows on the column header: the header content with ▲ (sort-asc) or ▼ (sort-desc) beside it.</summary>
    private static class XamlClosure_3
    {
        public static object Build_1(IServiceProvider serviceProvider) => SortedHeader("▲");

        public static object Build_2(IServiceProvider serviceProvider) => SortedHeader("▼");

        private static Control SortedHeader(string arrow)
        {
            var content = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
            content[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
            content[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty);
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            grid.Children.Add(content);
            var mark = new TextBlock { Text = arrow, FontSize = 10, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(mark, 1);
            grid.Children.Add(mark);
            var border = new Border { Child = grid, Padding = new Thickness(12, 0) };
            border[!Border.BackgroundProperty] = new TemplateBinding(BackgroundProperty);
            border[!Border.BorderBrushProperty] = new TemplateBinding(BorderBrushProperty);
            border[!Border.BorderThicknessProperty] = new TemplateBinding(BorderThicknessProperty);
            return border;
        }

        private static readonly AvaloniaProperty BackgroundProperty = Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
        private static readonly AvaloniaProperty BorderBrushProperty = Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
        private static readonly AvaloniaProperty BorderThicknessProperty = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty;
    }

    /// <summary>
    /// The context the hand-written builders run under: type-descriptor context for SVG sources,
    /// value target for markup extensions, and a parent stack that continues into the outer provider.
    /// </summary>
    private sealed class BuildContext(IServiceProvider? outer, object? root) : ITypeDescriptorContext, IUriContext,
        IProvideValueTarget, IAvaloniaXamlIlParentStackProvider, IRootObjectProvider
    {
        private readonly List<object> _parents = [];

        public object? ProvideTargetProperty { get; set; }
        public Uri BaseUri { get; set; } = new("avares://BookDB.Desktop/");
        public object RootObject => root ?? this;
        public object IntermediateRootObject => RootObject;
        public object TargetObject => _parents.LastOrDefault()!;
        public object TargetProperty => ProvideTargetProperty!;

        public IEnumerable<object> Parents => Enumerable.Reverse(_parents).Concat(
            (outer?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlParentStackProvider)?.Parents ?? []);

        public void PushParent(object parent) => _parents.Add(parent);
        public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

        public object? GetService(Type serviceType) =>
            serviceType.IsInstanceOfType(this) && serviceType != typeof(object) ? this : outer?.GetService(serviceType);

        public IContainer? Container => null;
        public object? Instance => null;
        public PropertyDescriptor? PropertyDescriptor => null;
        public bool OnComponentChanging() => false;
        public void OnComponentChanged() { }
    }
}
