using Avalonia.Media;

namespace PlaybackPresent.Common;

public static class ColorBlend
{
    /// <summary>
    /// The colour a fraction t (0..1) of the way from one colour to another, channel by channel.
    /// </summary>
    public static Color Lerp(Color from, Color to, double t) => Color.FromArgb(
        (byte)(from.A + (to.A - from.A) * t), (byte)(from.R + (to.R - from.R) * t),
        (byte)(from.G + (to.G - from.G) * t), (byte)(from.B + (to.B - from.B) * t));
}
