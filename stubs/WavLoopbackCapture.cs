// STAND-IN for the loopback audio device. WASAPI loopback (NAudio's WasapiLoopbackCapture) works
// on Windows only; elsewhere this plays the WAV file named by PLAYBACKPRESENT_LOOPBACK_WAV in real
// time, looping, and delivers it as IEEE float samples as loopback does. No file: silence.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.Wave;

namespace PlaybackPresent.Devices.LoopbackCaptureRecorder;

public sealed class WavLoopbackCapture : IWaveIn
{
    private readonly WaveFileReader? _reader;
    private readonly ISampleProvider? _source;
    private volatile bool _recording;

    public WavLoopbackCapture()
    {
        var path = Environment.GetEnvironmentVariable("PLAYBACKPRESENT_LOOPBACK_WAV");
        if (File.Exists(path))
        {
            _reader = new WaveFileReader(path);
            _source = _reader.ToSampleProvider();
        }

        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(_reader?.WaveFormat.SampleRate ?? 48000,
            _reader?.WaveFormat.Channels ?? 2);
    }

    public WaveFormat WaveFormat { get; set; }

    public event EventHandler<WaveInEventArgs>? DataAvailable;

    public event EventHandler<StoppedEventArgs>? RecordingStopped;

    public void StartRecording()
    {
        _recording = true;
        new Thread(Play) { IsBackground = true, Name = "WavLoopbackCapture" }.Start();
    }

    public void StopRecording() => _recording = false;

    /// <summary>
    /// Every 10 ms, sends the samples that are due by the clock.
    /// </summary>
    private void Play()
    {
        var clock = Stopwatch.StartNew();
        long sent = 0;
        while (_recording)
        {
            Thread.Sleep(10);
            long due = clock.ElapsedTicks * WaveFormat.SampleRate / Stopwatch.Frequency;
            var samples = new float[(due - sent) * WaveFormat.Channels];
            sent = due;
            for (int got = 0, read; _source != null && got < samples.Length; got += read)
            {
                read = _source.Read(samples, got, samples.Length - got);
                if (read > 0) continue;
                if (_reader!.Position == 0) break; // an empty file stays silent
                _reader.Position = 0;
            }

            var bytes = new byte[samples.Length * sizeof(float)];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            DataAvailable?.Invoke(this, new WaveInEventArgs(bytes, bytes.Length));
        }

        RecordingStopped?.Invoke(this, new StoppedEventArgs());
    }

    public void Dispose()
    {
        StopRecording();
    }
}
