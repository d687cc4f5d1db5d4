using System;
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Rendering.Composition;
using Avalonia.Styling;
using Avalonia.Threading;
using PlaybackPresent.Spectrum;
using Windows.Media.Control;
using Windows.Storage.Streams;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using PlaybackPresent.Services;
using Avalonia.Controls.Primitives;
using PlaybackPresent.Devices.LoopbackCaptureRecorder;
using PlaybackPresent.Settings;
using Point = Avalonia.Point;
using Vector = Avalonia.Vector;
using Color = Avalonia.Media.Color;
using Brush = Avalonia.Media.Brush;
using Avalonia.VisualTree;
using PlaybackPresent.Spectrum.HeatMap;



namespace PlaybackPresent;

public partial class MainWindow
{
    #region Spectrum bar
    
    /// <summary>
    /// Starts loading the album art of the current session, if there is one
    /// </summary>
    private void LoadCurrentAlbumArt()
    {
        // Capturing the field keeps the null check and the load on the same session, even if a
        // session change replaces the field.
        var ourSession = _currentSession; // capture
        if (ourSession == null)
        {
            return; // no session, do not attempt to show album art
        }

        // The task is discarded. The art loads without blocking the caller.
        _ = LoadAlbumArtAsync(ourSession);
    }

    /// <summary>
    /// The steps in which a bar moves to a new height; global to all spectrum controls.
    /// </summary>
    public static int BarAnimationSteps { get; set; } = 15;

    private SpectrumDebouncer SpectrumDebouncer => Spectrum.Debouncer;

    private int _lastBarCountForAggregator;
    private readonly SpectrumRenderer _customSpectrumRenderer = new();

    private void InitializeHeatmapService()
    {
        _heatmapService ??= new HeatmapSpectrumService();
        _heatmapService.Enabled = SettingsManager.Current.HeatmapEnabled;
    }

    private void UpdateSpectrumBarCount() => Spectrum.BarCount = _lastBarCountForAggregator;

    /// <summary>
    /// Rebuilds the aggregator when the FFT size alone changed (LoadSettings rebuilds it for a new
    /// bar count).
    /// </summary>
    private void UpdateSpectrumFftBandwidth()
    {
        int fftSize = SettingsManager.Current.FftSize ?? 4096;
        if (_fft != null && _fft.FftSize != fftSize)
            _fft.SetNewFftAggregator(fftSize: fftSize, bars: _lastBarCountForAggregator);
    }

    private void TransferSettingsToSpectrumRenderer()
    {
        _customSpectrumRenderer.Load(SettingsManager.Current);
        Spectrum.Renderer = _customSpectrumRenderer;
    }

    #region Smooth Gradient Updates
    
    // Animation system for media canvas gradient colors
    private DispatcherTimer? _mediaColorTimer;
    /// <summary>
    /// Start and end match, so the colour stays fixed until a new target is set.
    /// </summary>
    private Color _mediaBaseColorStart = Color.Parse("#0E1020");
    private Color _mediaBaseColorEnd = Color.Parse("#0E1020");
    /// <summary>
    /// Alpha 0x66 is 102/255, about 40% white.
    /// </summary>
    private Color _mediaHighlightColorStart = Color.Parse("#66FFFFFF");
    private Color _mediaHighlightColorEnd = Color.Parse("#66FFFFFF");
    private DateTime _mediaColorAnimStart;
    /// <summary>
    /// The fade between gradient colours lasts 600 ms.
    /// </summary>
    private TimeSpan _mediaColorAnimDuration = TimeSpan.FromMilliseconds(600); // Same duration as bar colors
    
    #endregion

    #endregion
}
