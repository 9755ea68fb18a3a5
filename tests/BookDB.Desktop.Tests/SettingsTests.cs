/*
 * Tests for the settings window and its database settings. Shown switches to a tab, runs pending
 * UI jobs so that tab's controls exist, and returns the first control of the requested type, so a
 * test edits the window as a user would. The tests check that saving writes and applies edits
 * while cancelling leaves the file untouched, that the connection test reaches the test servers,
 * that unusable server settings are refused, and that the TLS choice maps to each driver's own SSL
 * setting.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BookDB.Desktop.Data;
using BookDB.Desktop.Services;
using BookDB.Desktop.ViewModels;
using BookDB.Desktop.Views;
using BookDB.Models.Enums;
using MySqlConnector;
using Npgsql;
using Strings = BookDB.Desktop.Localization.Resources;

namespace BookDB.Desktop.Tests;

public class SettingsTests
{
    private static T Shown<T>(Window window, SettingsViewModel vm, int tab) where T : Control
    {
        vm.SelectedTabIndex = tab;
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<T>().First();
    }

    [AvaloniaFact]
    public void Edits_in_the_window_are_saved_and_applied_and_cancel_leaves_the_file()
    {
        TestLibrary.Create();
        // Saving once creates the file, so its text can be compared after the cancel.
        AppServices.Settings.Save();
        var original = File.ReadAllText(AppSettings.FilePath);
        var cancelled = new SettingsViewModel();
        var window = new SettingsWindow();
        Dialogs.Show(window, cancelled);
        // This edit must not reach the file, because the window is cancelled.
        Shown<NumericUpDown>(window, cancelled, 0).Value = 30;
        cancelled.CancelCommand.Execute(null);
        Assert.False(window.IsVisible);
        Assert.Equal(original, File.ReadAllText(AppSettings.FilePath));

        // A main window view model lets the saved settings be applied to the book list.
        AppServices.Main = new MainWindowViewModel();
        var vm = new SettingsViewModel();
        window = new SettingsWindow();
        Dialogs.Show(window, vm);
        Shown<NumericUpDown>(window, vm, 0).Value = 21;
        // A fraction is no number of days: shown as 23, it would be stored as 22.
        Shown<NumericUpDown>(window, vm, 0).Text = "22.5";
        // Index 2 of the theme box is Dark, as the assertion below expects.
        Shown<ComboBox>(window, vm, 1).SelectedIndex = 2;
        Shown<CheckBox>(window, vm, 2).IsChecked = true;
        window.GetVisualDescendants().OfType<CheckBox>().Single(c => c.Content as string == Strings.BookList_Column_Publisher).IsChecked = false;
        Shown<TextBox>(window, vm, 3).Text = "http://127.0.0.1:9";
        // This box is the network access switch. With it off, server backends are unavailable on
        // the database tab.
        Shown<CheckBox>(window, vm, 6).IsChecked = false;
        Shown<RadioButton>(window, vm, SettingsViewModel.DatabaseTabIndex);
        Assert.False(vm.ServerBackendsAvailable);
        // Saving goes through the button's bound command, so the binding is exercised too.
        window.GetVisualDescendants().OfType<Button>().First(b => b.Content as string == Strings.Common_Save).Command!.Execute(null);

        Assert.False(window.IsVisible);
        var saved = AppSettings.Load();
        // 21 is stored because the fraction text was not accepted.
        Assert.Equal((21, "Dark", true, false, "http://127.0.0.1:9", false),
            (saved.General.LoanPeriodDays, saved.Appearance.Theme, saved.Browse.ShowThumbnail, saved.Browse.ShowPublisher, saved.Lookup.BaseUrl, saved.ApplicationAccess.AllowNetwork));
        Assert.Equal(ThemeVariant.Dark, Avalonia.Application.Current!.RequestedThemeVariant);
        Assert.False(AppServices.Main.BookList.ShowPublisher);
        // The theme is set on the shared application object, so it is reset for later tests.
        App.ApplyTheme("System");
    }

    [Theory]
    [InlineData(DatabaseBackend.PostgreSql)]
    [InlineData(DatabaseBackend.MySql)]
    public async Task Test_connection_reaches_the_server_and_reports_its_error(DatabaseBackend backend)
    {
        TestLibrary.Create();
        TestLibrary.Server(backend);
        TestLibrary.UseServerSettings(AppServices.Settings.Database, backend);
        var vm = new SettingsViewModel();

        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.True(vm.HasConnectionTestResult);
        Assert.False(vm.IsConnectionTestError, vm.ConnectionTestResult);
        // Success names the database. After a wrong password the error names the user, and the
        // testing flag is cleared.
        Assert.Contains(AppServices.Settings.Database.Name, vm.ConnectionTestResult);

        vm.DatabasePassword = "wrong";
        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.True(vm.IsConnectionTestError);
        Assert.False(vm.IsTestingConnection);
        Assert.Contains(AppServices.Settings.Database.Username, vm.ConnectionTestResult);
    }

    [Theory]
    [InlineData("", "5432", "bookdb", nameof(Strings.Settings_Database_HostRequired))]
    [InlineData("db", "abc", "bookdb", nameof(Strings.Settings_Database_PortInvalid))]
    [InlineData("db", "65536", "bookdb", nameof(Strings.Settings_Database_PortInvalid))]
    [InlineData("db", "5432", " ", nameof(Strings.Settings_Database_NameRequired))]
    public void Server_settings_that_cannot_work_are_shown_and_refused(string host, string port, string name, string error)
    {
        TestLibrary.Create();
        // One unusable field is enough for the matching error; 65536 is one past the highest TCP
        // port.
        var vm = new SettingsViewModel { IsSqliteSelected = false, IsPostgreSqlSelected = true, DatabaseHost = host, DatabasePort = port, DatabaseName = name };

        Assert.Equal(Strings.ResourceManager.GetString(error), vm.DatabaseSettingsError);
        // Save is refused: no settings file appears and the database tab is selected.
        vm.SaveCommand.Execute(null);
        Assert.False(File.Exists(AppSettings.FilePath));
        Assert.Equal(SettingsViewModel.DatabaseTabIndex, vm.SelectedTabIndex);

        (vm.IsPostgreSqlSelected, vm.IsSqliteSelected) = (false, true);
        // Switching back to SQLite clears the error, because the server fields no longer apply.
        Assert.False(vm.HasDatabaseSettingsError);
    }

    [Theory]
    [InlineData(TlsMode.Disable, SslMode.Disable, MySqlSslMode.None)]
    [InlineData(TlsMode.Prefer, SslMode.Prefer, MySqlSslMode.Preferred)]
    [InlineData(TlsMode.Require, SslMode.Require, MySqlSslMode.Required)]
    [InlineData(TlsMode.VerifyFull, SslMode.VerifyFull, MySqlSslMode.VerifyFull)]
    public void Saving_keeps_the_stored_password_and_maps_the_TLS_choice_to_each_driver(TlsMode mode, SslMode pg, MySqlSslMode my)
    {
        TestLibrary.Create();
        // The password exists only in the stored settings; the view model just reports that one is
        // saved.
        AppServices.Settings.Database.Password = "secret";
        var vm = new SettingsViewModel { IsSqliteSelected = false, IsMySqlSelected = true };
        Assert.True(vm.HasSavedDatabasePassword);
        vm.SelectedTlsMode = vm.TlsModes.Single(t => t.Mode == mode);
        Assert.Equal(mode == TlsMode.Disable, vm.IsTlsDisabled);

        vm.SaveCommand.Execute(null);

        var saved = AppSettings.Load().Database;
        // Saving without typing a password keeps the stored one, and the MySQL port saved is 3306.
        Assert.Equal(("secret", 3306), (saved.Password, saved.Port));
        // The same saved settings are turned into connection strings for both drivers, and each
        // driver's builder reports the mapped SSL mode.
        Assert.Equal(my, new MySqlConnectionStringBuilder(Database.FromSettings(saved, "").ConnectionString).SslMode);
        saved.Backend = DatabaseBackend.PostgreSql;
        Assert.Equal(pg, new NpgsqlConnectionStringBuilder(Database.FromSettings(saved, "").ConnectionString).SslMode);
    }
}
