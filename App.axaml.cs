/*
 * Creates the main window once the framework has initialized. A desktop lifetime takes it as its
 * main window; otherwise it is shown directly.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using PlaybackPresent.Settings;
using PlaybackPresent.ViewModels;

namespace PlaybackPresent;

public partial class App : Avalonia.Application
{
    /// <summary>
    /// The one view model that the main window and the settings window share.
    /// </summary>
    public static MainWindowViewModel MainWindowViewModel { get; } = new() { SettingsProperties = SettingsManager.Current };

    public override void OnFrameworkInitializationCompleted()
    {
        base.OnFrameworkInitializationCompleted();
        
        var window = new MainWindow();
        
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The desktop lifetime shows this window when it starts.
            desktop.MainWindow = window;
        }
        else
        {
            // Without a desktop lifetime, nothing else shows the window, so it is shown here.
            window.Show();
        }
    }
}
