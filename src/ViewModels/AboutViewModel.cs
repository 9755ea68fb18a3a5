using System.Reflection;
using BookDB.Desktop.Services;
using CommunityToolkit.Mvvm.Input;

namespace BookDB.Desktop.ViewModels;

/// <summary>The About window: name, version and copyright, both read from the assembly the project file stamps.</summary>
public partial class AboutViewModel : DialogViewModel
{
    private static readonly Assembly Assembly = typeof(AboutViewModel).Assembly;

    /// <summary>The version the project file sets, e.g. "1.0.0".</summary>
    public static string Version => Assembly.GetName().Version?.ToString(3) ?? "";

    public string VersionText => string.Format(Localization.Resources.About_Version, Version);

    public string Copyright => Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

    [RelayCommand]
    private void Close() => RequestClose();
}
