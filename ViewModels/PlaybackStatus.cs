/*
 * Three playback states; Idle is zero, so an unset value reads Idle.
 */
namespace PlaybackPresent.ViewModels
{
    public enum PlaybackStatus
    {
        Idle,
        Playing,
        Paused
    }
}
