using System;

namespace PlaybackPresent.Spectrum.HeatMap;

/// <summary>
/// Turns the spectrum into heat: each bar's energy accumulates and decays from frame to frame, so
/// that a steady tone settles near gain / (1 - decay), about 10.
/// </summary>
public sealed class HeatmapSpectrumService : IDisposable
{
    public bool Enabled { get; set; }

    public float[]? CurrentHeatmap { get; private set; }

    public void ProcessSpectrum(float[] spectrum, float decay = 0.9f, float gain = 1.0f)
    {
        var heat = CurrentHeatmap;
        if (heat == null || heat.Length != spectrum.Length) heat = new float[spectrum.Length];
        for (int i = 0; i < spectrum.Length; i++) heat[i] = heat[i] * decay + spectrum[i] * gain;
        CurrentHeatmap = heat;
    }

    public void Dispose()
    {
        Enabled = false;
        CurrentHeatmap = null;
    }
}
