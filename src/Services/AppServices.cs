using BookDB.Desktop.Data;
using BookDB.Desktop.ViewModels;

namespace BookDB.Desktop.Services;

/// <summary>What the running program shares: its settings, its open library and its main window's view model.</summary>
public static class AppServices
{
    public static AppSettings Settings { get; set; } = new();
    public static Library Library { get; set; } = null!;
    public static MainWindowViewModel? Main { get; set; }
}
