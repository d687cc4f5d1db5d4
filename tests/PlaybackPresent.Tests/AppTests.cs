/*
 * Drives the one headless app that TestApp starts. Each test changes settings, the settings window
 * or the session file, then polls with WaitFor until the main window's named controls show the
 * result. All tests share that window and SettingsManager.Current and run one at a time, so a test
 * that changes PlayerMode sets it back to Full.
 */
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using PlaybackPresent.Settings;
using PlaybackPresent.Spectrum;
using PlaybackPresent.ViewModels;
using Xunit;
using static PlaybackPresent.Tests.TestApp;

namespace PlaybackPresent.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void App_shows_the_main_window_in_full_mode()
    {
        WaitFor(() => Main.WindowState == WindowState.Maximized);
        Assert.True(Main.IsVisible);
        Assert.Equal(PlayerMode.Full, SettingsManager.Current.PlayerMode);
        Assert.Equal(1952, Find<Border>("MediaCanvas").Width);
        Assert.True(Find<DockPanel>("NowPlaying").IsVisible);

        // Applied with no media session: border scaled by bar count / 31.41, corners smoothed.
        var settings = SettingsManager.Current;
        // With 32 bars and a border width of 10, the expected left thickness is 10 × 32 / 31.41 ≈
        // 10.188, checked to three decimal places.
        Assert.Equal((double)settings.SpectrumBorderWidth! * settings.SpectrumBarCount / 31.41,
            Find<Border>("SpectrumBorder").BorderThickness.Left, 3);
        Assert.True(Find<SpectrumControl>("Spectrum").EnableBarCornerSmoothing);
    }

    [AvaloniaFact]
    public void Each_mode_lays_out_the_canvas_and_restore_reapplies_mini()
    {
        var canvas = Find<Border>("MediaCanvas");
        try
        {
            SettingsManager.Current.PlayerMode = PlayerMode.Mini;
            WaitFor(() => canvas.Width == 800 && canvas.Height == 110);

            SettingsManager.Current.PlayerMode = PlayerMode.Zen;
            // Zen keeps the full 1952 width but hides both the now-playing panel and the header
            // overlay.
            WaitFor(() => canvas.Width == 1952 && !Find<DockPanel>("NowPlaying").IsVisible);
            Assert.False(Find<Border>("HeaderOverlay").IsVisible);

            SettingsManager.Current.PlayerMode = PlayerMode.Mini;
            WaitFor(() => canvas.Width == 800 && Find<DockPanel>("NowPlaying").IsVisible);
            // Breaking the width and un-maximising checks that restoring the window maximises it
            // again and reapplies the Mini width of 800.
            canvas.Width = 1;
            Main.WindowState = WindowState.Normal;
            WaitFor(() => Main.WindowState == WindowState.Maximized && canvas.Width == 800);
        }
        finally
        {
            // This reset is in finally so that a failed step still leaves Full mode for the other
            // tests.
            SettingsManager.Current.PlayerMode = PlayerMode.Full;
        }

        WaitFor(() => canvas.Width == 1952);
    }

    [AvaloniaFact]
    public void Settings_window_edits_reach_the_main_window_and_the_file()
    {
        Main.OpenSettingsWindow();
        // The newest settings window is last in Opened. Its DataContext must be the live settings
        // object, or edits would not reach the main window.
        var settings = (SettingsProps)Opened.OfType<PlaybackPresenterSettings>().Last().DataContext!;
        Assert.Same(SettingsManager.Current, settings);

        settings.SpectrumBarCount = 64;
        // 64 bars give a 512-wide bar canvas, 8 per bar, and the new count is written to the
        // settings file straight away.
        WaitFor(() => Find<Canvas>("SpectrumBar").Width == 512);
        Assert.Equal(64, Find<SpectrumControl>("Spectrum").BarCount);
        Assert.Contains("\"SpectrumBarCount\": 64", File.ReadAllText(SettingsManager.FilePath));

        settings.SpectrumGradientStops[0].ColorHex = "#FF00FF00";
        WaitFor(() => Find<SpectrumControl>("Spectrum").Renderer.GradientStops[0].Color == Colors.Lime);
    }

    [AvaloniaFact]
    public void Session_file_is_shown_followed_and_cleared()
    {
        var nowPlaying = (PlaybackItemViewModel)Main.DataContext!;
        // Position 50 of duration 100 gives PercentComplete 50, and the artist shows as
        // Description.
        File.WriteAllText(SessionFile, """{"title":"One","artist":"A","status":"Playing","position":50,"duration":100}""");
        WaitFor(() => nowPlaying.Title == "One");
        Assert.Equal("A", nowPlaying.Description);
        Assert.Equal(PlaybackStatus.Playing, nowPlaying.CurrentPlaybackStatus);
        Assert.Equal(50, nowPlaying.PercentComplete);

        File.WriteAllText(SessionFile, """{"title":"Two","artist":"B","status":"Paused"}""");
        WaitFor(() => nowPlaying.Title == "Two" && nowPlaying.CurrentPlaybackStatus == PlaybackStatus.Paused);

        File.Delete(SessionFile);
        WaitFor(() => nowPlaying.Title == "" && nowPlaying.CurrentPlaybackStatus == PlaybackStatus.Idle);
    }
}
