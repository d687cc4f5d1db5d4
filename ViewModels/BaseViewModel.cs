/*
 * Base for view models: an observable IsBusy flag that raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PlaybackPresent.ViewModels;

public partial class BaseViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;
}
