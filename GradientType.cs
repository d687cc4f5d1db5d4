/*
 * Three gradient kinds; Linear, being zero, is the default value.
 */
namespace PlaybackPresent
{
    public enum GradientType
    {
        Linear,
        Radial,
        Conical
    }
}
