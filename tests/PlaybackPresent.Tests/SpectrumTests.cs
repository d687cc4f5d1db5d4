/*
 * Checks the path from samples to bars. FftAggregator turns a block of samples into bar levels,
 * SpectrumDebouncer smooths them, HeatmapSpectrumService accumulates heat, and LoopbackFftAnalyzer
 * feeds a WAV file through the same aggregation. Sine tones at 48 kHz give a known bar to expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using PlaybackPresent.Spectrum;
using PlaybackPresent.Spectrum.HeatMap;
using Xunit;

namespace PlaybackPresent.Tests;

public class SpectrumTests
{
    private const int Rate = 48000, FftSize = 4096, Bars = 32;

    private static float[] Sine(double frequency, int count) =>
        Enumerable.Range(0, count).Select(i => (float)Math.Sin(2 * Math.PI * frequency * i / Rate)).ToArray();

    /// <summary>
    /// The bar that holds the FFT bin of a frequency.
    /// </summary>
    private static int BarOf(double frequency)
    {
        // For 440 Hz, 440 × 4096 / 48000 ≈ 37.5 rounds to bin 38. For 3000 Hz the bin is exactly
        // 256.
        int bin = (int)Math.Round(frequency * FftSize / Rate);
        return Enumerable.Range(0, Bars).Single(bar =>
            FftAggregator.BinsOfBar(bar, Bars, FftSize) is var (first, end) && bin >= first && bin < end);
    }

    private static int Loudest(float[] frame) => Array.IndexOf(frame, frame.Max());

    [Theory]
    [InlineData(440)]
    [InlineData(3000)]
    public void A_sine_peaks_in_the_bar_of_its_frequency(double frequency)
    {
        float[]? frame = null;
        new FftAggregator(FftSize, Bars).Add(Sine(frequency, FftSize), f => frame = f);
        Assert.Equal(BarOf(frequency), Loudest(frame!));
        Assert.True(frame![BarOf(frequency)] > 0.95f);
        // At most three bars may exceed 0.5, so the tone must not spread across the spectrum.
        Assert.True(frame.Count(v => v > 0.5f) <= 3);
    }

    [Fact]
    public void Debouncer_drops_frames_until_ready_then_smooths_and_holds_peaks()
    {
        var debouncer = new SpectrumDebouncer { Smoothing = 0.5, HoldFrames = 2 };
        // Frames that arrive before FFTMetadataReady are dropped and return null.
        Assert.Null(debouncer.Process(new[] { 1f }));
        debouncer.FFTMetadataReady();
        Assert.Equal(new[] { 0f }, debouncer.Process(new[] { 0f }));
        // With Smoothing 0.5, each output is half the previous value plus half the input: 0 → 0.5
        // → 0.75.
        Assert.Equal(new[] { 0.5f }, debouncer.Process(new[] { 1f }));
        Assert.Equal(new[] { 0.75f }, debouncer.Process(new[] { 1f }));
        // A drop holds the peak for HoldFrames (2) frames, then smoothing resumes: 0.75 × 0.5 =
        // 0.375.
        Assert.Equal(new[] { 0.75f }, debouncer.Process(new[] { 0f }));
        Assert.Equal(new[] { 0.75f }, debouncer.Process(new[] { 0f }));
        Assert.Equal(new[] { 0.375f }, debouncer.Process(new[] { 0f }));
        // A frame with a different bar count starts over from the raw input.
        Assert.Equal(new[] { 1f, 0f }, debouncer.Process(new[] { 1f, 0f }));
    }

    [Fact]
    public void Heat_rises_towards_ten_and_decays()
    {
        var heatmap = new HeatmapSpectrumService();
        for (int i = 0; i < 100; i++) heatmap.ProcessSpectrum(new[] { 1f, 0f });
        // A bar fed 1 on every frame approaches 10 without passing it. One zero frame then takes
        // it to between 8.9 and 9.
        Assert.InRange(heatmap.CurrentHeatmap![0], 9.9f, 10f);
        Assert.Equal(0f, heatmap.CurrentHeatmap[1]);
        heatmap.ProcessSpectrum(new[] { 0f, 0f });
        Assert.InRange(heatmap.CurrentHeatmap[0], 8.9f, 9f);
    }

    [Fact]
    public void Analyzer_turns_the_stand_in_capture_into_frames()
    {
        var wav = Path.Combine(TestApp.Folder, "tone.wav");
        using (var writer = new WaveFileWriter(wav, WaveFormat.CreateIeeeFloatWaveFormat(Rate, 2)))
            foreach (var sample in Sine(3000, Rate / 2)) writer.WriteSamples(new[] { sample, sample }, 0, 2);
        // The environment variable points the analyzer at a half-second stereo float WAV of a 3000
        // Hz tone.
        Environment.SetEnvironmentVariable("PLAYBACKPRESENT_LOOPBACK_WAV", wav);

        float[]? frame = null;
        using (var analyzer = new LoopbackFftAnalyzer())
        {
            // ??= keeps the first frame, and the loop waits up to 100 × 20 ms, which is two
            // seconds.
            analyzer.SpectrumFrame = f => frame ??= f;
            analyzer.SetNewFftAggregator(fftSize: FftSize, bars: Bars);
            for (int i = 0; i < 100 && frame == null; i++) Thread.Sleep(20);
        }

        // The variable is cleared before asserting so that later tests do not pick up the WAV.
        Environment.SetEnvironmentVariable("PLAYBACKPRESENT_LOOPBACK_WAV", null);
        Assert.Equal(BarOf(3000), Loudest(frame!));
    }
}
