/*
 * Follows the system's current media session and shows it in the window. A session switch or a
 * property change both end in UpdateFromSessionAsync, which reads the track off the UI thread and
 * then, on the UI thread, fills the view model, brings back an auto-hidden window and restarts the
 * auto-hide countdown. LoadAlbumArtAsync shows the thumbnail and derives the gradient colours from
 * it. _lastArtSignature is shared by both paths: clearing it makes the next art load count as new.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using PlaybackPresent.Services;
using PlaybackPresent.Settings;
using PlaybackPresent.ViewModels;
using SkiaSharp;
using Windows.Media.Control;

namespace PlaybackPresent;

public partial class MainWindow
{
    private readonly PlaybackItemViewModel _nowPlaying = new();

    private void OnCurrentSessionChanged(GlobalSystemMediaTransportControlsSessionManager sender,
        CurrentSessionChangedEventArgs args)
    {
        // The old session is unsubscribed before it is replaced, so its later changes stop
        // updating the view.
        if (_currentSession != null) _currentSession.MediaPropertiesChanged -= OnMediaPropertiesChanged;
        _currentSession = sender.GetCurrentSession();
        Dispatcher.UIThread.Post(LoadSettings); // the gradient shows only with a session
        // Fire and forget; a null session clears the view.
        _ = UpdateFromSessionAsync(_currentSession);
    }

    private void OnMediaPropertiesChanged(GlobalSystemMediaTransportControlsSession sender,
        MediaPropertiesChangedEventArgs args) => _ = UpdateFromSessionAsync(sender);

    /// <summary>
    /// Shows the session's track, follows its changes and starts loading its art; no session
    /// clears what is shown.
    /// </summary>
    private async Task UpdateFromSessionAsync(GlobalSystemMediaTransportControlsSession? session)
    {
        if (session != null)
        {
            // Removing before adding keeps one handler per session, since this runs again on every
            // property change of the same session; without it, each change would add a handler and
            // every update would repeat.
            session.MediaPropertiesChanged -= OnMediaPropertiesChanged;
            session.MediaPropertiesChanged += OnMediaPropertiesChanged;
        }

        // The properties are awaited before switching to the UI thread; a null session gives null
        // properties and so the clearing branch below.
        var properties = session == null ? null : await session.TryGetMediaPropertiesAsync();
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (session == null || properties == null)
            {
                _nowPlaying.Title = _nowPlaying.Description = "";
                _nowPlaying.CurrentPlaybackStatus = PlaybackStatus.Idle;
                _nowPlaying.PercentComplete = 0;
                AlbumArt.Source = null;
                // Forgetting the signature lets the same art, shown again later, pass the
                // duplicate check in LoadAlbumArtAsync.
                _lastArtSignature = null;
                return;
            }

            var timeline = session.GetTimelineProperties();
            double length = (timeline.EndTime - timeline.StartTime).TotalSeconds;
            _nowPlaying.Title = properties.Title;
            _nowPlaying.Description = properties.Artist;
            // Any status other than Playing or Paused, Stopped included, shows as Idle.
            _nowPlaying.CurrentPlaybackStatus = session.GetPlaybackInfo().PlaybackStatus switch
            {
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing => PlaybackStatus.Playing,
                GlobalSystemMediaTransportControlsSessionPlaybackStatus.Paused => PlaybackStatus.Paused,
                _ => PlaybackStatus.Idle
            };
            // For example, start 0 s, end 200 s and position 50 s give 25; a zero or negative
            // length gives 0 rather than dividing by it.
            _nowPlaying.PercentComplete = length > 0 ? timeline.Position.TotalSeconds / length * 100 : 0;

            // A media change brings an auto-hidden window back.
            if (_didAutoHide)
            {
                _didAutoHide = false;
                _ = FadeWindowInAsync(force: true);
            }

            // Any media change restarts the countdown, so the window hides only after a quiet
            // period.
            RestartAutoHideTimer();
            LoadCurrentAlbumArt();
        });
    }

    /// <summary>
    /// Shows the session's square thumbnail, from SmtcThumbCache when it holds it, and fades the
    /// background to the art's colours unless custom colours are set.
    /// </summary>
    private async Task LoadAlbumArtAsync(GlobalSystemMediaTransportControlsSession session)
    {
        var thumbnail = (await session.TryGetMediaPropertiesAsync()).Thumbnail;
        if (thumbnail == null)
        {
            _lastArtSignature = null;
            await Dispatcher.UIThread.InvokeAsync(() => AlbumArt.Source = null);
            return;
        }

        var art = await LoadThumbnailViaTranscodeAsync(thumbnail);
        byte[] image;
        // The image bytes are read into memory once and then used for the signature, the decoding
        // and the colour work.
        using (var source = await thumbnail.OpenReadAsync())
        using (var buffer = new MemoryStream())
        {
            await source.AsStreamForRead().CopyToAsync(buffer);
            image = buffer.ToArray();
        }

        var signature = Convert.ToHexString(SHA256.HashData(image));
        // The same image as last time stops here, so it is neither shown again nor analysed again.
        if (signature == _lastArtSignature) return;
        _lastArtSignature = signature;
        // The cache is consulted only when the transcode gave no bitmap; on a miss the raw bytes
        // are decoded and cached under the signature.
        if (art == null && !SmtcThumbCache.TryGet(signature, out art))
        {
            art = new Bitmap(new MemoryStream(image));
            SmtcThumbCache.Add(signature, art);
        }

        await Dispatcher.UIThread.InvokeAsync(() => AlbumArt.Source = art);

        // Colour work runs at most once per SmtcColorWorkMinMs. The signature is already stored,
        // so art that arrives inside that window keeps the previous colours until different art
        // comes.
        if ((DateTime.Now - _lastSmtcColorWork).TotalMilliseconds < SmtcColorWorkMinMs) return;
        _lastSmtcColorWork = DateTime.Now;
        // Decoding and scanning the image run on the thread pool, off the UI thread.
        var (baseColor, highlightColor) = await Task.Run(() => ArtColors(image));
        _artBaseColor = baseColor;
        _artHighlightColor = highlightColor;
        // With both custom colours set, the art's colours are stored but not shown.
        if (!_customBackgroundColor.HasValue || !_customHighlightColor.HasValue)
            await Dispatcher.UIThread.InvokeAsync(() => AnimateMediaCanvasGradient(baseColor, highlightColor));
    }

    /// <summary>
    /// The art's average colour, darkened, as the base; its most vivid colour as the highlight.
    /// </summary>
    private static (Color Base, Color Highlight) ArtColors(byte[] image)
    {
        using var decoded = SKBitmap.Decode(image);
        // Shrinking to 16×16 leaves 256 pixels to scan, whatever the art's size.
        using var small = decoded.Resize(new SKImageInfo(16, 16), SKFilterQuality.Medium);
        double red = 0, green = 0, blue = 0, bestVividness = -1;
        var vivid = SKColors.White;
        foreach (var pixel in small.Pixels)
        {
            red += pixel.Red;
            green += pixel.Green;
            blue += pixel.Blue;
            pixel.ToHsv(out _, out var saturation, out var value);
            // Vividness is saturation times value. The strict comparison keeps the first pixel
            // among equals, and the start value of -1 makes the first pixel always count.
            if (saturation * value <= bestVividness) continue;
            bestVividness = saturation * value;
            vivid = pixel;
        }

        // Dividing by twice the pixel count halves the average, which is what darkens the base.
        // For example, red summed to 256 × 200 = 51200, divided by 512, gives 100.
        int count = small.Pixels.Length * 2;
        // The highlight keeps the vivid pixel's colour at alpha 0x99 (153 of 255).
        return (Color.FromRgb((byte)(red / count), (byte)(green / count), (byte)(blue / count)),
            Color.FromArgb(0x99, vivid.Red, vivid.Green, vivid.Blue));
    }

    /// <summary>
    /// A setting changed (in the settings window or elsewhere): apply it at once.
    /// </summary>
    private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e) => Dispatcher.UIThread.Post(() =>
    {
        // The settings load first, so the updates that follow read the new values.
        LoadSettings();
        UpdateSpectrumBarCount();
        UpdateSpectrumFftBandwidth();
        UpdateSpectrumWindowHeightScale();
        InitializeHeatmapService();
        if (WindowState == WindowState.Maximized) FullCanvasWindowStateController();
    });

    /// <summary>
    /// Counts VisibilityTimeout (ms; -1 is off) from now to the auto-hide.
    /// </summary>
    private void RestartAutoHideTimer()
    {
        _fadeTimer.Stop();
        // A negative timeout turns auto-hide off; the Stop above has already cancelled any pending
        // countdown.
        if (SettingsManager.Current.VisibilityTimeout < 0) return;
        // Math.Max turns a timeout of 0 into 1 ms.
        _fadeTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, SettingsManager.Current.VisibilityTimeout));
        _fadeTimer.Start();
    }

    private void AutoHide()
    {
        _fadeTimer.Stop();
        // The flag marks the minimising as automatic, so the next media change in
        // UpdateFromSessionAsync fades the window back in.
        _didAutoHide = true;
        WindowState = WindowState.Minimized;
    }
}
