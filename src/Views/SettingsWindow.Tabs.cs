using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace BookDB.Desktop.Views;

public partial class SettingsWindow
{
    public SettingsWindow() => BuildLayout();

    private static IControlTemplate? CreateTabControlTemplate() => null;
    private static IDataTemplate CreateGeneralTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateAppearanceTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateBrowseTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateLookupTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateImportTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateAdvancedTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
    private static IDataTemplate CreateApplicationAccessTabTemplate() => new FuncDataTemplate<object>((_, _) => new TextBlock());
}

/// <summary>AddDeferred is declared on ResourceDictionary only; window resources are one.</summary>
internal static class ResourceDictionaryExtensions
{
    public static void AddDeferred(this Avalonia.Controls.IResourceDictionary resources, object key, Func<IServiceProvider?, object> factory) =>
        ((Avalonia.Controls.ResourceDictionary)resources).AddDeferred(key, factory);
}
