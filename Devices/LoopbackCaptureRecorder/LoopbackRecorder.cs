using System;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace PlaybackPresent.Devices.LoopbackCaptureRecorder;

/// <summary>
/// Captures what the machine plays: WASAPI loopback on Windows, elsewhere the WAV stand-in of
/// stubs/. Hands the samples on as mono floats.
/// </summary>
public sealed class LoopbackRecorder : IDisposable
{
    private readonly IWaveIn _capture;

    public LoopbackRecorder()
    {
        _capture = OperatingSystem.IsWindows() ? new WasapiLoopbackCapture() : new WavLoopbackCapture();
        _capture.DataAvailable += OnDataAvailable;
    }

    public event Action<float[]>? SamplesAvailable;

    public void Start() => _capture.StartRecording();

    /// <summary>
    /// Loopback delivers interleaved IEEE floats; the channels are averaged.
    /// </summary>
    private void OnDataAvailable(object? sender, WaveInEventArgs e)
    {
        var samples = MemoryMarshal.Cast<byte, float>(e.Buffer.AsSpan(0, e.BytesRecorded));
        int channels = _capture.WaveFormat.Channels;
        var mono = new float[samples.Length / channels];
        for (int i = 0; i < mono.Length; i++)
        {
            for (int c = 0; c < channels; c++) mono[i] += samples[i * channels + c];
            mono[i] /= channels;
        }

        SamplesAvailable?.Invoke(mono);
    }

    public void Dispose()
    {
        _capture.DataAvailable -= OnDataAvailable;
        _capture.StopRecording();
        _capture.Dispose();
    }
}
