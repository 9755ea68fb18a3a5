/*
 * Tests for the help link in the database settings and for the About window. The help test records
 * the HelpViewModel of the opened window and posts Close so the dialog shuts once it is running;
 * the About test shows the window and closes it through the view model.
 */
using Avalonia.Headless.XUnit;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;

namespace BookDB.Desktop.Tests;

public class HelpAboutTests
{
    [AvaloniaFact]
    public void The_database_settings_help_link_opens_help_on_remote_databases()
    {
        TestLibrary.Create();
        HelpViewModel? help = null;
        void OnOpened(Avalonia.Controls.Window w) { help = w.DataContext as HelpViewModel; Avalonia.Threading.Dispatcher.UIThread.Post(w.Close); }
        Dialogs.Opened += OnOpened;
        try
        {
            new SettingsViewModel().OpenRemoteDatabasesHelpCommand.Execute(null);
        }
        finally
        {
            Dialogs.Opened -= OnOpened;
        }

        Assert.NotNull(help);
        // The link opens help on the remote databases tab, with its text loaded.
        Assert.Equal(HelpViewModel.RemoteDatabasesTab, help.SelectedTabIndex);
        Assert.Contains("PostgreSQL", help.RemoteDatabasesContent);
        Assert.StartsWith("# Getting started", help.GettingStartedContent);
    }

    [AvaloniaFact]
    public void About_shows_the_assembly_version_and_OK_closes_it()
    {
        var about = new AboutViewModel();
        var window = new AboutWindow();
        Dialogs.Show(window, about);

        // The version is formatted to three parts, as major.minor.build.
        Assert.Contains(typeof(App).Assembly.GetName().Version!.ToString(3), about.VersionText);
        Assert.Contains("BookDB", about.Copyright);
        about.CloseCommand.Execute(null);
        Assert.False(window.IsVisible);
    }
}
