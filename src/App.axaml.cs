using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using CompiledAvaloniaXaml;

namespace BookDB.Desktop;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        var provider = ControlStylesLoader.CreateRootProvider(this);
        ControlStylesLoader.PopulateControlStyles(provider, Styles);
        ControlStylesLoader.PopulateGridStyles(provider, Styles);
        ControlStylesLoader.PopulateIcons(provider, (ResourceDictionary)Resources);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The splash closes before the main window exists, so the program ends only when told.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            _ = Startup.RunAsync(desktop);
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Applies the Appearance setting: System, Light or Dark.</summary>
    public static void ApplyTheme(string theme)
    {
        if (Current != null)
            Current.RequestedThemeVariant = theme switch { "Light" => ThemeVariant.Light, "Dark" => ThemeVariant.Dark, _ => ThemeVariant.Default };
    }
}
