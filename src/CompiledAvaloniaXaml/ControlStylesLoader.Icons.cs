/*
 * Builds the SVG icons that styles use, each as a new SvgImage per call and never shared. Every
 * public Build method passes an asset file name and one of two CSS resource keys to CreateIcon.
 * CreateIcon makes a context from the service provider and pushes the image onto it as parent. It
 * then loads the SVG from the icon folder and binds the image's Css property to the named dynamic
 * resource, so the styling follows that resource when it changes. The push and pop must stay
 * paired around this work.
 */
namespace CompiledAvaloniaXaml;

using System;
using System.Globalization;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Svg.Skia;

public partial class ControlStylesLoader
{
    private partial class XamlClosure_4
    {
        private const string IconFolder = "avares://BookDB.Desktop/Assets/Icons/";
        /// <summary>
        /// These keys are resolved at runtime through DynamicResourceExtension rather than read
        /// here.
        /// </summary>
        private const string IconCss = "IconCss";
        private const string IconCssAccent = "IconCssAccent";

        /// <summary>
        /// Six icons use the accent key (table-edit, book-arrow-clockwise, folder-arrow-right, both
        /// person arrows and book); the other fourteen use IconCss.
        /// </summary>
        public static object BuildTableEditIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "table-edit.svg", IconCssAccent);

        public static object BuildBookArrowClockwiseIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "book-arrow-clockwise.svg", IconCssAccent);

        public static object BuildFolderArrowRightIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "folder-arrow-right.svg", IconCssAccent);

        public static object BuildPersonArrowRightIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "person-arrow-right.svg", IconCssAccent);

        public static object BuildPersonArrowLeftIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "person-arrow-left.svg", IconCssAccent);

        public static object BuildSearchIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "search.svg", IconCss);

        public static object BuildFilterIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "filter.svg", IconCss);

        public static object BuildBarcodeScannerIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "barcode-scanner.svg", IconCss);

        public static object BuildPrintIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "print.svg", IconCss);

        public static object BuildArrowExitIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "arrow-exit.svg", IconCss);

        public static object BuildTextBulletListSquareIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "text-bullet-list-square.svg", IconCss);

        public static object BuildPeopleListIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "people-list.svg", IconCss);

        public static object BuildChartMultipleIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "chart-multiple.svg", IconCss);

        public static object BuildWrenchScrewdriverIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "wrench-screwdriver.svg", IconCss);

        public static object BuildSettingsIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "settings.svg", IconCss);

        public static object BuildKeyboardIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "keyboard.svg", IconCss);

        public static object BuildBookQuestionMarkIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "book-question-mark.svg", IconCss);

        public static object BuildBookIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "book.svg", IconCssAccent);

        public static object BuildDocumentArrowDownIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "document-arrow-down.svg", IconCss);

        public static object BuildGlobeIcon(IServiceProvider serviceProvider)
            => CreateIcon(serviceProvider, "globe.svg", IconCss);

        // Builds an SVG icon from the app's icon assets and binds its CSS to a theme resource.
        private static SvgImage CreateIcon(IServiceProvider serviceProvider, string fileName, string cssResourceKey)
        {
            // The same context serves both the source conversion and the resource lookup below.
            var context = CreateContext(serviceProvider);
            var icon = new SvgImage();
            // The icon is pushed as parent so the converter and the resource extension see it as
            // the object being built; PopParent below must balance this.
            context.PushParent(icon);
            // The null-forgiving cast assumes the converter always yields an SvgSource for this
            // URI.
            icon.Source = (SvgSource)new SvgSourceTypeConverter().ConvertFrom(context, CultureInfo.InvariantCulture, IconFolder + fileName)!;

            var cssResource = new DynamicResourceExtension(cssResourceKey);
            // ProvideValue uses the target property to shape the binding it returns for Css.
            context.ProvideTargetProperty = SvgImage.CssProperty;
            var cssBinding = cssResource.ProvideValue(context);
            // Cleared straight after, so a later use of the context does not inherit a stale
            // target.
            context.ProvideTargetProperty = null;
            icon.Bind(SvgImage.CssProperty, cssBinding);

            context.PopParent();
            return icon;
        }
    }
}
