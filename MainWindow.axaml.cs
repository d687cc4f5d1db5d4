using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using NAudio.Wave;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Rendering.Composition;
using Avalonia.Styling;
using Avalonia.Threading;
using NAudio.CoreAudioApi;
using PlaybackPresent.Services;
using PlaybackPresent.Spectrum;
using PlaybackPresent.ViewModels;
using Windows.Media.Control;
using Windows.Storage.Streams;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using PlaybackPresent.Settings;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using PlaybackPresent.Spectrum.HeatMap;
using Vector = Avalonia.Vector;

namespace PlaybackPresent;

public partial class MainWindow : Window
{
    /// <summary>
    /// Null until DeferredStart's RequestAsync completes.
    /// </summary>
    private GlobalSystemMediaTransportControlsSessionManager? _smtc;
    private GlobalSystemMediaTransportControlsSession? _currentSession;
    private string? _lastArtSignature;
    private LoopbackFftAnalyzer? _fft;
    /// <summary>
    /// Holds SpectrumSensitivity / 100, at least 0.25 (150 gives 1.5). The previous value is handed to Spectrum
    /// when it changes.
    /// </summary>
    private double _barHeightScale = 1.0; // Multiplier for easier maintenance or for animations
    
    // Heatmap service for audio spectrum visualization
    private HeatmapSpectrumService? _heatmapService;
    
    // Minimum bar height when heatmap is enabled (ensures visibility even during silence)
    // All bars will have at least this much energy for a smooth, continuous heatmap wave
    private const float HeatmapMinimumBarHeight = 0.5f;
    
    // Reference to settings window to reduce need to keep opening and closing it
    private PlaybackPresenterSettings? _settingsWindow = null;
    /// <summary>
    /// Assigned only when the settings window is created.
    /// </summary>
    private ViewModels.MainWindowViewModel? _viewModel; // cached reference to single instance

    private bool _didAutoHide = false;
    
    // Track mouse hover state over the media canvas
    private bool _isHoveringMediaCanvas = false;
    
    private DispatcherTimer _fadeTimer = new DispatcherTimer();
    
    private DispatcherTimer _modeTransitionDebounceTimer = new DispatcherTimer();
    
    // Throttle heavy WPF/MediaColor operations on worker thread (fixed cost regardless of track length)
    private DateTime _lastSmtcColorWork = DateTime.MinValue;
    private const double SmtcColorWorkMinMs = 280; // Only re-run thumbnail processing at most this often
    
    // Store full size and position for mini mode toggle
    private double _fullModeWidth = 1952;
    private double _fullModeHeight = 790;
    private double _fullModeLeft = -1;
    private double _fullModeTop = -1;
    
    // Store color information for animated backgrounds
    private Color? _artBaseColor;
    private Color? _artHighlightColor;
    
    // Store custom gradient colors from settings
    private Color? _customBackgroundColor;
    private Color? _customHighlightColor;
    
    public MainWindow()
    {
        InitializeComponent();
        DataContext = _nowPlaying;
        SettingsManager.Current.PropertyChanged += OnSettingsChanged;
        _fadeTimer.Tick += (_, _) => AutoHide();
        // Window state changes arrive only through PropertyChanged, so they are filtered to
        // WindowStateProperty.
        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty)
                OnStateChanged(this, EventArgs.Empty);
        };
        this.InvalidateVisual();
        
        // Every open ends maximized; the mode layouts are applied inside that state.
        this.Opened += (s, e) => WindowState = WindowState.Maximized;
        // DeferredStart is async void and is not awaited, so the constructor returns while the
        // media session request is still pending.
        DeferredStart();
    }

    /// <summary>
    /// Connect to the system media session manager, start the audio analyzer and apply the settings
    /// </summary>
    private async void DeferredStart()
    {
        _smtc = await GlobalSystemMediaTransportControlsSessionManager.RequestAsync();
        _smtc.CurrentSessionChanged += OnCurrentSessionChanged;
        // Can be null when no app exposes a media session. It is passed on to
        // UpdateFromSessionAsync as is.
        _currentSession = _smtc.GetCurrentSession();
        

        // Clear the in-memory LRU cache on startup to ensure fresh SMTC thumbnails.
        SmtcThumbCache.Clear();

        _fft = new LoopbackFftAnalyzer();
        // The heatmap path is used only when the service exists, is enabled and has a non-empty
        // heatmap. Otherwise the raw FFT frame is pushed.
        _fft.SpectrumFrame = data =>
        {
            // Apply heatmap effect if enabled
            if (_heatmapService != null && _heatmapService.Enabled)
            {
                // Process the spectrum through the heatmap service
                // Use default parameter values from HeatmapSpectrumService
                _heatmapService.ProcessSpectrum(data);
                
                // Get the visualization data
                var heatmap = _heatmapService.CurrentHeatmap;
                if (heatmap != null && heatmap.Length > 0)
                {
                    // Convert heat values to bar heights
                    float[] heatData = new float[data.Length];
                    // Stops at the shorter of the two arrays.
                    for (int i = 0; i < Math.Min(heatData.Length, heatmap.Length); i++)
                    {
                        // Scale heat value (0.0-~10.0) to bar height (0.0-1.0)
                        // Applying a soft S-curve to make low values more visible 
                        // and high values more prominent
                        float rawHeat = heatmap[i];
                        // Maps heat h to 1 - e^(-0.15h): h=0 gives 0, h=5 gives about 0.53, h=10
                        // gives about 0.78. Any heat below about 4.6 ends at the 0.5 floor.
                        float scaledHeat = 1.0f - (float)Math.Exp(-rawHeat * 0.15f);
                        
                        // Set minimum bar height to ensure bars are always visible
                        // This creates the continuous heatmap wave effect even during silence
                        heatData[i] = Math.Max(HeatmapMinimumBarHeight, Math.Min(1.0f, scaledHeat));
                    }
                    
                    // Use the processed heatmap data instead of raw FFT
                    Spectrum.PushFrame(heatData);
                    // Returning here stops the raw frame from also being pushed.
                    return;
                }
            }
            
            // Fall back to standard FFT visualization if heatmap is disabled
            Spectrum.PushFrame(data);
        };
        

        // LoadSettings runs after _fft and _currentSession are assigned, because it sizes the
        // aggregator from _fft and checks the session.
        LoadSettings();
        SpectrumDebouncer.FFTMetadataReady();
        
        // Initialize heatmap service after settings are loaded
        InitializeHeatmapService();

        // The task is discarded, so the steps below run without waiting for the session update.
        _ = UpdateFromSessionAsync(_currentSession);
        
        // Set initial canvas visual settings
        UpdateSpectrumBarCount();
        UpdateSpectrumFftBandwidth();
        UpdateSpectrumWindowHeightScale();
    }
    
    
    /// <summary>
    /// Handle unloading the main window, including cleanup
    /// </summary>
    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        
        // SMTC disposal
        if (_smtc != null)
        {
            // Detaching stops the manager from calling into this window after unload.
            _smtc.CurrentSessionChanged -= OnCurrentSessionChanged;
        }
        
        if (_currentSession != null)
        {
            // Only the session held at unload is detached.
            _currentSession.MediaPropertiesChanged -= OnMediaPropertiesChanged;
        }
        
        _heatmapService?.Dispose();
 
        
        _fft?.Dispose();
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        
        // Select the canvas that represents the current mode 
        switch (SettingsManager.Current.PlayerMode)
        {
            // A missing mode is saved as Full, and this pass does not fade in.
            case null:
                SettingsManager.Current.PlayerMode = PlayerMode.Full;
                break;
            
            
            case PlayerMode.Mini:
                SetMiniCanvas();
                await Task.Delay(25); // Allow the template to attach its parts
                FadeWindowIn();
                break;
            
            case PlayerMode.Full:
                await Task.Delay(25); // Allow the template to attach its parts
                FadeWindowIn();
                break;
            
            case PlayerMode.Zen:
                ZenOn();
                break;
        }
    }
    
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Select the canvas that represents the current mode 
        switch (SettingsManager.Current.PlayerMode)
        {
            case null:
                SettingsManager.Current.PlayerMode = PlayerMode.Full;
                break;
            
            
            case PlayerMode.Mini:
                SetMiniCanvas();
                FadeWindowIn();
                break;
            
            case PlayerMode.Full:
                FadeWindowIn();
                break;
            
            case PlayerMode.Zen:
                ZenOn();
                break;
        }
    }
    
    
    /// <summary>
    /// The fade-in transition for the window.
    /// </summary>
    public async Task FadeWindowInAsync(bool force = false)
    {
        // force bypasses the minimized check.
        if (!force && WindowState == WindowState.Minimized)
            return; // don't fade while minimized unless forced

        FadeTransitionIn();

        // tiny delay before revealing the window
        await Task.Delay(35);

        // Setting Topmost to true and then false brings the window to the front without leaving it
        // always on top.
        WindowState = WindowState.Maximized;
        Topmost = true;
        Topmost = false;
    }

    /// <summary>
    /// Wrapper for FadeWindowInAsync that allows it to be called from synchronous contexts such as OnOpened
    /// </summary>
    public void FadeWindowIn() => _ = FadeWindowInAsync();

    /// <summary>
    /// The art is replaced with a pretty thumbnail image to make the minimized UI look decent and interesting.
    /// </summary>
    public static async Task<Bitmap?> LoadThumbnailViaTranscodeAsync(IRandomAccessStreamReference thumbRef)
    {
        // A null reference gives null without opening a stream.
        if (thumbRef is null) return null;

        using var src = await thumbRef.OpenReadAsync();
        
        return null; // Leave this null and the UI will fallback to the normal square thumbnail image
    }

    /// <summary>
    /// Open the settings window.
    /// </summary>
    public void OpenSettingsWindow()
    {
        // Reconfigure the window if it doesn't yet exist
        // Open something directly to the right of the media canvas if possible
        if (_settingsWindow == null || _settingsWindow.IsLoaded == false)
        {
            // A closed settings window is no longer loaded, so a new one replaces it.
            // The window edits the settings the main window reads, within this screen's size.
            var screen = (Screens.ScreenFromWindow(this) ?? Screens.Primary)?.Bounds;
            if (screen is { } bounds)
            {
                SettingsManager.Current.ScreenWidth = SettingsManager.Current.SliderMaxValue = bounds.Width;
                SettingsManager.Current.ScreenHeight = bounds.Height;
            }
            _settingsWindow = new PlaybackPresenterSettings(SettingsManager.Current);
            // Opens at the main window's right edge, at the same top position.
            _settingsWindow.Position = new PixelPoint(Position.X + (int)Bounds.Width, Position.Y);

            // Cache reference to shared ViewModel (most recent created instance)
            _viewModel = App.MainWindowViewModel; // both windows share the same instance
        }

        // Show the settings window (non-modal)
        _settingsWindow.Show();
    }
    
    
    /// <summary>
    /// Handle the auto-load logic for the settings
    /// </summary>
    private void LoadSettings()
    {
        // Handle the side bar initialization
        Canvas.SetLeft(SpectrumBar, -SpectrumBar.Width - 1);
        // Parks the bar one pixel past its own width off the left edge. The animation target is
        // set to the same spot so no slide starts.
        _spectrumRightAnimTarget = -SpectrumBar.Width - 1;
        
        // Load all of the settings objects
        SpectrumBorder.IsVisible = SettingsManager.Current.AudioSpectrumEnabled;
        _fullModeWidth = SettingsManager.Current.WindowWidth;
        _fullModeLeft = SettingsManager.Current.WindowPosX ?? -1;
        _fullModeTop = SettingsManager.Current.WindowPosY ?? -1;
        _customBackgroundColor = Color.TryParse(SettingsManager.Current.MediaBackgroundColor ?? "", out var background) ? background : null;
        _customHighlightColor = Color.TryParse(SettingsManager.Current.MediaHighlightColor ?? "", out var highlight) ? highlight : null;
        RestartAutoHideTimer();
        
        // Handle the debouncer stuff
        SpectrumDebouncer.Smoothing = SettingsManager.Current.SpectrumSmoothing;
        SpectrumDebouncer.HoldFrames = SettingsManager.Current.SpectrumHoldFrames;

        
        // Spectrum Bar Width - ensure it's a multiple of 4
        int newBarCount = (int)Math.Round(SettingsManager.Current.SpectrumBarCount / 4.0) * 4;
        if (newBarCount < 4) newBarCount = 4;
        
        // Only update if the value actually changed to prevent flickering
        int currentBarCount = (int)Math.Round(SpectrumBar.Width / 8.0);
        // Each bar takes 8 px, so 32 bars make a 256 px wide bar. The current count is read back
        // from that width.
        if (newBarCount != currentBarCount)
        {
            SpectrumBar.Width = newBarCount * 8.0;
        }
        
        // Only recreate FFT aggregator if bar count actually changed
        // This prevents flickering on startup when the values are the same
        if (_fft != null)
        {
            // Store the last known values to detect actual changes
            int fftSize = SettingsManager.Current.FftSize ?? 4096;
            
            // If the bar count changes, update it immediately to prevent flickering
            // This is especially important at startup
            if (_lastBarCountForAggregator != newBarCount)
            {
                // The aggregator is rebuilt only when the bar count changes. A changed FFT size
                // alone does not rebuild it here.
                _fft.SetNewFftAggregator(fftSize: fftSize, bars: newBarCount);
                _lastBarCountForAggregator = newBarCount;
            }
        }
        
        // Spectrum Bar transparency is controlled by the canvas Opacity property
        SpectrumBar.Opacity = SettingsManager.Current.SpectrumAlpha / 100.0;
        
        // Spectrum Border
        // Only show border when something is actually moving in the spectrum bar
        SpectrumBorder.Opacity = SettingsManager.Current.SpectrumAlpha / 100.0;
        
        // Set this value scaled to the spectrum fft bandwidth for consistency
        double widthScale = SettingsManager.Current.SpectrumBarCount / 31.41;
        SpectrumBorder.BorderThickness = new Thickness(SettingsManager.Current.SpectrumBorderWidth * widthScale ?? 15);
        

        SpectrumBar.ClipToBounds = true;
        
        // Animation Speed
        // This is a global property that cannot be edited on a per-canvas basis
        BarAnimationSteps = SettingsManager.Current.BarAnimationSpeed ?? 15;

        // Media Player Background Gradient
        // Check if we have custom gradient colors loaded
        if (_customBackgroundColor.HasValue && _customHighlightColor.HasValue)
        {
            // Always use custom gradient colors from settings
            AnimateMediaCanvasGradient(_customBackgroundColor.Value, _customHighlightColor.Value);
            
            // Always enable media canvas animation
            MediaCanvas.IsVisible = true;
            // Custom colours from settings take precedence over colours taken from the artwork.
            ApplyMediaCanvasVisualStateFromSettings();
        }
        else
        {
            // Fallback to original logic if custom colors are not set
            // Only show the background gradient if we have a thumbnail present since it is indirectly tied to the media
            var ourSession = _currentSession;
            if (ourSession == null)
            {
                MediaCanvas.Opacity = 0; // Hide the background regardless of animation settings
            }
            else
            {
                MediaCanvas.IsVisible = true; // Always true here to allow a "static" gradient with 0 animation speed
                ApplyMediaCanvasVisualStateFromSettings();
            }
        }

        Spectrum.Opacity = SettingsManager.Current.SpectrumAlpha / 100.0;
        Spectrum.ClipToBounds = true;
        
        Spectrum.EnableBarCornerSmoothing = SettingsManager.Current.SpectrumSmoothCorners == true;
        
        // Load PlayerMode settings
        if (SettingsManager.Current.PlayerMode == null)
            SettingsManager.Current.PlayerMode = PlayerMode.Full;
        else if (SettingsManager.Current.PlayerMode == PlayerMode.Zen)
            ZenOn();
        
        // Settings are transferred before the gradient stops are validated.
        TransferSettingsToSpectrumRenderer();
        _customSpectrumRenderer.ValidateGradientStops();
    }

    /// <summary>
    /// Update the spectrum window height based on the global scale settings.
    /// This is used to allow custom bar heights to update immediately without requiring a new audio sample cycle to occur.
    /// </summary>
    public void UpdateSpectrumWindowHeightScale()
    {
        // The previous scale is read before the field is overwritten, so the spectrum can rescale
        // from old to new.
        double prevScale = _barHeightScale;
        double scale = SettingsManager.Current.SpectrumSensitivity / 100.0;
        
        // The clamped value is both stored and passed on, so the next change rescales from it.
        if (scale < 0.25) scale = 0.25;
        _barHeightScale = scale;

        Spectrum.GlobalMultiplierChange(prevScale, scale);
    }

    
    private const double MiniModeWidth = 800;
    private const double MiniModeHeight = 110;
    private bool _pendingZenOverlayRestore;
    
    /// <summary>
    /// Update the window state for the media player depending on the selected mode 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnStateChanged(object? sender, EventArgs e)
    {
        // For whatever reason the window properties getter gets reset after the Topmost state is toggled
        switch (WindowState)
        {
            // A Normal state is always turned back into Maximized. After that, the mini and zen
            // layouts are reapplied from their flags.
            case WindowState.Normal:
                // the OS restore path: just force Restored back
                WindowState = WindowState.Maximized;
                
                // Are we in mini/normal mode?
                if (_isMiniOn)
                {
                    SetMiniCanvas();
                }
                
                if(_isZenOn)
                {
                    ZenOn();
                }
                
                break;
            
            case WindowState.Maximized:
                FullCanvasWindowStateController();
                break;

            // FullScreen and Minimized are deliberately left alone.
            case WindowState.FullScreen:
                break;
            
            case WindowState.Minimized:
                break;
        }
    }
    
    #region Mouse Events and Handlers

    /// <summary>
    /// Handle mouse events when the cursor enters the top region
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTopMouseEnter(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        DimOverlay.Opacity = 0.0;  // Spectrum stays visible
        HeaderOverlay.Opacity = 0.5;
    }


    /// <summary>
    /// Handle mouse events when the cursor enters the bottom region
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnBottomRegionMouseEnter(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        DimOverlay.Opacity = 0.0;  // Spectrum stays visible
        BottomRegion.Opacity = 0.5;
    }


    /// <summary>
    /// Handle mouse events while the cursor is over the top region
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTopMouseOver(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        DimOverlay.Opacity = 0.0;  // Spectrum stays visible
        HeaderOverlay.Opacity = 0.5;
    }


    /// <summary>
    /// Handle mouse/cursor events while the cursor is over the bottom controls region
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnBottomMouseOver(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        // Check if cursor is near bottom of the Spectrum canvas - then fade out
        var pos = e.GetPosition(MediaCanvas);
        // Reacts only within the bottom 120 px of the media canvas.
        if (pos.Y > (MediaCanvas.Bounds.Height - 120))
        {
            DimOverlay.Opacity = 0.0;  // Spectrum stays visible
            BottomRegion.Opacity = 0.5;
        }
    }


    /// <summary>
    /// Handle mouse leave events for both top and bottom regions - fade out overlay
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnRegionMouseLeave(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        // Reset overlay to mostly invisible, keeping only subtle effect
        HeaderOverlay.Opacity = 0;
        DimOverlay.Opacity = 0;
        // Leaving any region clears all three overlays.
        BottomRegion.Opacity = 0;
    }
    #endregion
}
