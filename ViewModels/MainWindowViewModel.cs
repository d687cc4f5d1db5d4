/*
 * View model holding the settings object; App builds the shared instance from
 * SettingsManager.Current.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PlaybackPresent.Settings;

namespace PlaybackPresent.ViewModels;

public class MainWindowViewModel : BaseViewModel
{
    public SettingsProps? SettingsProperties { get; set; }
    
    public MainWindowViewModel()
    {
    }

}
