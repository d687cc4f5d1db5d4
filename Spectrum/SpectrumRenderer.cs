using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using PlaybackPresent.ViewModels;

namespace PlaybackPresent.Spectrum;

/// <summary>
/// The gradient the spectrum's bars are painted with, taken from the settings.
/// </summary>
public sealed class SpectrumRenderer
{
    private static readonly (Color Color, double Offset)[] DefaultStops = { (Colors.DeepSkyBlue, 0), (Colors.Red, 1) };

    public GradientType GradientType { get; set; }

    public List<(Color Color, double Offset)> GradientStops { get; } = new(DefaultStops);

    /// <summary>
    /// The brush of the stops as they were at the last ValidateGradientStops.
    /// </summary>
    public IBrush Brush { get; private set; } = Brushes.DeepSkyBlue;

    public void Load(SettingsProps settings)
    {
        GradientType = settings.GradientMode;
        GradientStops.Clear();
        GradientStops.AddRange(settings.SpectrumGradientStops.Select(s => (s.GradientStopColor, s.Offset)));
    }

    /// <summary>
    /// Sorts the stops by offset, keeps the offsets within 0..1 and falls back to the default
    /// gradient when fewer than two stops are left; then builds the brush.
    /// </summary>
    public void ValidateGradientStops()
    {
        for (int i = 0; i < GradientStops.Count; i++)
            GradientStops[i] = (GradientStops[i].Color, System.Math.Clamp(GradientStops[i].Offset, 0, 1));
        GradientStops.Sort((a, b) => a.Offset.CompareTo(b.Offset));
        if (GradientStops.Count < 2)
        {
            GradientStops.Clear();
            GradientStops.AddRange(DefaultStops);
        }

        var stops = GradientStops.Select(s => new ImmutableGradientStop(s.Offset, s.Color)).ToArray();
        Brush = GradientType switch
        {
            GradientType.Radial => new ImmutableRadialGradientBrush(stops, radius: 0.5),
            GradientType.Conical => new ImmutableConicGradientBrush(stops),
            // Bottom to top, so the first stop colours the foot of each bar.
            _ => new ImmutableLinearGradientBrush(stops,
                startPoint: new RelativePoint(0.5, 1, RelativeUnit.Relative),
                endPoint: new RelativePoint(0.5, 0, RelativeUnit.Relative))
        };
    }
}
