/*
 * Starts the app in a fixed order, with the splash showing progress at each step. Settings are
 * loaded and published on AppServices, the database is opened and its schema ensured, then the
 * library is published and the main view model loads its first page of books. RunAsync runs that
 * load behind the splash; on failure it shows a dialog that can retry the same load. The main
 * window opens only when a view model comes back; otherwise the app shuts down.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop;

/// <summary>The start: settings, the library (its schema created when new), the first page of books, then the main window.</summary>
public static class Startup
{
    public static async Task<MainWindowViewModel> LoadAsync(SplashViewModel splash)
    {
        splash.Report(10, Strings.Startup_LoadingSettings);
        var settings = await Task.Run(AppSettings.Load);
        // Published first, as the later steps and the view models read AppServices.Settings.
        AppServices.Settings = settings;
        App.ApplyTheme(settings.Appearance.Theme);

        splash.Report(35, Strings.Startup_OpeningDatabase);
        // Any backend other than SQLite needs the network, so it is refused here when network
        // access is off.
        if (settings.Database.Backend != DatabaseBackend.Sqlite && !settings.ApplicationAccess.AllowNetwork)
            throw new InvalidOperationException(Strings.Settings_ApplicationAccess_NetworkDisabled);
        var db = Database.FromSettings(settings.Database, settings.SqlitePath);
        await Task.Run(db.EnsureSchema);
        AppServices.Library = new Library(db);

        splash.Report(70, Strings.Startup_LoadingBooks);
        var main = new MainWindowViewModel();
        // ReloadAsync reads AppServices.Library, so the library must be set before the first page
        // loads.
        await main.BookList.ReloadAsync();
        AppServices.Main = main;
        splash.Report(100, Strings.Startup_Ready);
        return main;
    }

    public static async Task RunAsync(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var splash = new SplashViewModel();
        var splashWindow = new SplashWindow(splash);
        splashWindow.Show();
        MainWindowViewModel? main;
        try
        {
            main = await LoadAsync(splash);
        }
        catch (Exception ex)
        {
            splashWindow.Hide();
            // The retry callback reuses the same splash view model, so a second attempt reports
            // progress the same way.
            var failure = new StartupFailureViewModel(ex.Message, () => LoadAsync(splash));
            await Dialogs.ShowDialog(new StartupFailureDialog(), failure);
            main = failure.Result;
        }
        if (main == null)
        {
            desktop.Shutdown();
            return;
        }
        var window = new MainWindow { DataContext = main };
        desktop.MainWindow = window;
        desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
        window.Show();
        splashWindow.Close();
    }
}
