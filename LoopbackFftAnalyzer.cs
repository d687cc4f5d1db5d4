using System;
using PlaybackPresent.Devices.LoopbackCaptureRecorder;

namespace PlaybackPresent;

/// <summary>
/// Runs what the machine plays through an FftAggregator and raises SpectrumFrame with each frame
/// (on the capture thread).
/// </summary>
public sealed class LoopbackFftAnalyzer : IDisposable
{
    private readonly LoopbackRecorder _recorder;
    private FftAggregator? _aggregator;

    public LoopbackFftAnalyzer()
    {
        _recorder = new LoopbackRecorder();
        _recorder.SamplesAvailable += OnSamples;
        _recorder.Start();
    }

    public Action<float[]>? SpectrumFrame { get; set; }

    public int FftSize => _aggregator?.FftSize ?? 0;

    public void SetNewFftAggregator(int fftSize, int bars) => _aggregator = new FftAggregator(fftSize, bars);

    private void OnSamples(float[] mono) => _aggregator?.Add(mono, frame => SpectrumFrame?.Invoke(frame));

    public void Dispose()
    {
        _recorder.SamplesAvailable -= OnSamples;
        _recorder.Dispose();
    }
}
