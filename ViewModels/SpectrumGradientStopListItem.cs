using System.Text.Json.Serialization;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PlaybackPresent.ViewModels;

/// <summary>
/// One stop of the spectrum gradient. ColorHex and GradientStopColor are one colour in two forms.
/// </summary>
public partial class SpectrumGradientStopListItem : ObservableObject
{
    [ObservableProperty]
    [property: JsonIgnore]
    [NotifyPropertyChangedFor(nameof(ColorHex), nameof(ColorAsBrush))]
    private Color gradientStopColor = Colors.White;

    [ObservableProperty] private double offset;

    /// <summary>
    /// A text that does not parse as a colour leaves the colour as it was.
    /// </summary>
    public string ColorHex
    {
        get => $"#{GradientStopColor.ToUInt32():X8}";
        set
        {
            if (Color.TryParse(value, out var color)) GradientStopColor = color;
        }
    }

    [JsonIgnore] public IBrush ColorAsBrush => new ImmutableSolidColorBrush(GradientStopColor);
}
