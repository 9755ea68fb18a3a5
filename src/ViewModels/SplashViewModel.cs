/*
 * Holds the app name, the version and the progress and status text that the start-up steps set
 * together through Report.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BookDB.Desktop.ViewModels;

/// <summary>What the splash shows while the start steps run.</summary>
public partial class SplashViewModel : ObservableObject
{
    public string AppName => Localization.Resources.About_AppName;
    public string VersionText => AboutViewModel.Version;

    [ObservableProperty] private double _progressValue;
    [ObservableProperty] private string _statusText = "";

    public void Report(double progress, string status) => (ProgressValue, StatusText) = (progress, status);
}
