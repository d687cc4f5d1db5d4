/*
 * Observable playback item with a title, description, completion percentage and status, each
 * generated as a change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PlaybackPresent.ViewModels;

public partial class PlaybackItemViewModel : BaseViewModel
{
    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private string description;

    [ObservableProperty]
    private double percentComplete;

    [ObservableProperty]
    private PlaybackStatus currentPlaybackStatus;
}
