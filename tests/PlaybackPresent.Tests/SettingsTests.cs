/*
 * Checks settings persistence and the pieces that keep colour data valid. It covers
 * SettingsManager saving and loading, gradient-stop editing on SettingsProps, the renderer's stop
 * validation, and the run-on-startup flag, which a fresh SettingsProps reads back.
 */
using System.IO;
using Avalonia.Media;
using PlaybackPresent.Settings;
using PlaybackPresent.Spectrum;
using PlaybackPresent.ViewModels;
using Avalonia.Headless.XUnit;
using Xunit;

namespace PlaybackPresent.Tests;

public class SettingsTests
{
    [AvaloniaFact]
    public void Settings_file_round_trips_and_falls_back_to_defaults()
    {
        var saved = new SettingsProps { PlayerMode = PlayerMode.Zen, FftSize = 1024, WindowPosX = 40, GradientMode = GradientType.Radial };
        // The new object already holds two default stops, so the added one becomes the third, at
        // index 2.
        saved.SpectrumGradientStops.Add(new SpectrumGradientStopListItem { ColorHex = "#FF112233", Offset = 0.5 });
        SettingsManager.Save(saved);
        var loaded = SettingsManager.Load();
        Assert.Equal((PlayerMode.Zen, 1024, 40.0, GradientType.Radial), (loaded.PlayerMode, loaded.FftSize, loaded.WindowPosX, loaded.GradientMode));
        Assert.Equal(Color.Parse("#112233"), loaded.SpectrumGradientStops[2].GradientStopColor);
        Assert.Equal(3, loaded.SpectrumGradientStops.Count);

        // Unparseable JSON makes Load fall back to defaults instead of throwing: no mode, 32 bars
        // and a timeout of -1.
        File.WriteAllText(SettingsManager.FilePath, "{ not json");
        var defaults = SettingsManager.Load();
        Assert.Equal((null, 32, -1), (defaults.PlayerMode, defaults.SpectrumBarCount, defaults.VisibilityTimeout));
        File.Delete(SettingsManager.FilePath);
        Assert.Equal(2, SettingsManager.Load().SpectrumGradientStops.Count);
    }

    [AvaloniaFact]
    public void Gradient_stops_add_delete_and_take_only_valid_hex()
    {
        var settings = new SettingsProps();
        // Delete on a fresh object, before any selection is made, leaves both default stops in
        // place.
        settings.DeleteSelectedGradientStopCommand.Execute(null);
        Assert.Equal(2, settings.SpectrumGradientStops.Count);

        settings.AddSpectrumGradientStopCommand.Execute(null);
        settings.SelectedGradientStopIndex = 0;
        // After a third stop is added, deleting index 0 leaves Red then White, in that order.
        settings.DeleteSelectedGradientStopCommand.Execute(null);
        Assert.Equal(new[] { Colors.Red, Colors.White },
            new[] { settings.SpectrumGradientStops[0].GradientStopColor, settings.SpectrumGradientStops[1].GradientStopColor });

        var stop = settings.SpectrumGradientStops[0];
        // Invalid hex is ignored and the last valid colour stays. Valid ARGB hex updates the
        // colour and is kept exactly as typed.
        stop.ColorHex = "not a colour";
        Assert.Equal(Colors.Red, stop.GradientStopColor);
        stop.ColorHex = "#FF0000FF";
        Assert.Equal(Colors.Blue, stop.GradientStopColor);
        Assert.Equal("#FF0000FF", stop.ColorHex);
    }

    [AvaloniaFact]
    public void Renderer_sorts_and_clamps_stops_and_needs_two()
    {
        var renderer = new SpectrumRenderer();
        renderer.GradientStops.Clear();
        // Validation clamps offsets 1.5 and -1.0 to 1.0 and 0.0, then sorts the stops by offset.
        renderer.GradientStops.AddRange(new[] { (Colors.Red, 1.5), (Colors.Blue, -1.0), (Colors.Lime, 0.5) });
        renderer.ValidateGradientStops();
        Assert.Equal(new[] { (Colors.Blue, 0.0), (Colors.Lime, 0.5), (Colors.Red, 1.0) }, renderer.GradientStops);
        Assert.IsType<Avalonia.Media.Immutable.ImmutableLinearGradientBrush>(renderer.Brush);

        renderer.GradientStops.RemoveRange(1, 2);
        // One remaining stop is too few, so validation replaces the list with DeepSkyBlue at 0 and
        // Red at 1.
        renderer.ValidateGradientStops();
        Assert.Equal(new[] { (Colors.DeepSkyBlue, 0.0), (Colors.Red, 1.0) }, renderer.GradientStops);
    }

    [AvaloniaFact]
    public void Run_on_startup_writes_and_removes_the_autostart_entry()
    {
        var settings = new SettingsProps { RunOnStartup = true };
        // A new SettingsProps reads the flag from outside the instance, so a value set on one
        // object must show on the next.
        Assert.True(new SettingsProps().RunOnStartup);
        settings.RunOnStartup = false;
        Assert.False(new SettingsProps().RunOnStartup);
    }
}
