using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.Threading;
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

    #region Player modes
    private bool _isMiniOn;
    private bool _isZenOn;

    /// <summary>
    /// Lays out the mode in force; runs whenever the window is maximised.
    /// </summary>
    private void FullCanvasWindowStateController()
    {
        switch (SettingsManager.Current.PlayerMode)
        {
            case PlayerMode.Mini:
                SetMiniCanvas();
                break;
            case PlayerMode.Zen:
                ZenOn();
                break;
            default:
                _isMiniOn = false;
                LeaveZen();
                PlaceMediaCanvas(_fullModeWidth, _fullModeHeight);
                break;
        }
    }

    /// <summary>
    /// The canvas at the mini size, where the full-mode canvas stands; the full-mode values stay.
    /// </summary>
    private void SetMiniCanvas()
    {
        _isMiniOn = true;
        LeaveZen();
        PlaceMediaCanvas(MiniModeWidth, MiniModeHeight);
    }

    /// <summary>
    /// Only the gradient and the spectrum stay: the art, the text and the overlays are hidden.
    /// </summary>
    private void ZenOn()
    {
        _isMiniOn = false;
        _isZenOn = _pendingZenOverlayRestore = true;
        PlaceMediaCanvas(_fullModeWidth, _fullModeHeight);
        SetMediaDetailsVisible(false);
    }

    private void LeaveZen()
    {
        _isZenOn = false;
        if (!_pendingZenOverlayRestore) return;
        _pendingZenOverlayRestore = false;
        SetMediaDetailsVisible(true);
    }

    private void SetMediaDetailsVisible(bool visible) =>
        NowPlaying.IsVisible = HeaderOverlay.IsVisible = BottomRegion.IsVisible = DimOverlay.IsVisible = visible;

    /// <summary>
    /// Sizes the canvas and puts it at the full-mode place, centred where left or top is -1.
    /// </summary>
    private void PlaceMediaCanvas(double width, double height)
    {
        MediaCanvas.Width = width;
        MediaCanvas.Height = height;
        MediaCanvas.HorizontalAlignment = _fullModeLeft < 0 ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        MediaCanvas.VerticalAlignment = _fullModeTop < 0 ? VerticalAlignment.Center : VerticalAlignment.Top;
        MediaCanvas.Margin = new Thickness(Math.Max(_fullModeLeft, 0), Math.Max(_fullModeTop, 0), 0, 0);
    }
    #endregion

    /// <summary>
    /// Fades the window's content in from transparent.
    /// </summary>
    private void FadeTransitionIn()
    {
        _ = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(400),
            Easing = new CubicEaseOut(),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame { Cue = new Cue(0), Setters = { new Setter(OpacityProperty, 0.0) } },
                new KeyFrame { Cue = new Cue(1), Setters = { new Setter(OpacityProperty, 1.0) } }
            }
        }.RunAsync(this);
    }

    private void ApplyMediaCanvasVisualStateFromSettings() => MediaCanvas.Opacity = 1;

    /// <summary>
    /// Fades the media canvas gradient from its present colours to these over _mediaColorAnimDuration.
    /// </summary>
    private void AnimateMediaCanvasGradient(Color baseColor, Color highlightColor)
    {
        var stops = ((LinearGradientBrush)MediaCanvas.Background!).GradientStops;
        _mediaBaseColorStart = stops[0].Color;
        _mediaHighlightColorStart = stops[1].Color;
        _mediaBaseColorEnd = baseColor;
        _mediaHighlightColorEnd = highlightColor;
        _mediaColorAnimStart = DateTime.Now;
        if (_mediaColorTimer == null)
        {
            _mediaColorTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _mediaColorTimer.Tick += (_, _) =>
            {
                double t = Math.Min(1, (DateTime.Now - _mediaColorAnimStart) / _mediaColorAnimDuration);
                stops[0].Color = ColorBlend.Lerp(_mediaBaseColorStart, _mediaBaseColorEnd, t);
                stops[1].Color = ColorBlend.Lerp(_mediaHighlightColorStart, _mediaHighlightColorEnd, t);
                if (t >= 1) _mediaColorTimer.Stop();
            };
        }

        _mediaColorTimer.Start();
    }
}
