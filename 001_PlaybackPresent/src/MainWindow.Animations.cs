using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using PlaybackPresent.Common;
using PlaybackPresent.Settings;

namespace PlaybackPresent;

public partial class MainWindow
{
    #region SpectrumBar Animated Positioning
    // Allow simple scalar animation for horizontal left position so tweening works
    private double _spectrumRightAnimPos;
    private double _spectrumRightAnimTarget;
    private const double SpectrumRightSnapThreshold = 2;
    /// <summary>
    /// At 52 px per tick, a 260 px move takes five ticks.
    /// </summary>
    private const double SpectrumRightStep = 52; // pixels per animation tick
    #endregion
}
