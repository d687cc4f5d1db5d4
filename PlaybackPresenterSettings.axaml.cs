/*
 * Avalonia settings window that binds to a SettingsProps view model, either one the caller
 * supplies or a new default one.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using PlaybackPresent.ViewModels;

namespace PlaybackPresent;
public partial class PlaybackPresenterSettings : Window {
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
    public PlaybackPresenterSettings(SettingsProps vm) {
        // The view model is assigned before the XAML loads, so the controls it creates inherit
        // this DataContext.
        this.DataContext = vm;
        this.InitializeComponent();
    }

    public PlaybackPresenterSettings() {
        this.DataContext = new SettingsProps();
        this.InitializeComponent();
    }
}
