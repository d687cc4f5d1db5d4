using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace PlaybackPresent.Spectrum;

/// <summary>
/// Draws the audio spectrum as bars. Frames come from the capture thread through PushFrame; each
/// bar moves to its new height in MainWindow.BarAnimationSteps steps on the UI thread.
/// </summary>
public class SpectrumControl : Control
{
    private readonly object _gate = new();
    private float[]? _pending;
    private float[] _shown = Array.Empty<float>();
    private float[] _step = Array.Empty<float>();
    private int _stepsLeft;

    public SpectrumControl()
    {
        new DispatcherTimer(TimeSpan.FromMilliseconds(16), DispatcherPriority.Render, (_, _) => Step()).Start();
    }

    public SpectrumDebouncer Debouncer { get; } = new();

    public bool EnableBarCornerSmoothing { get; set; }

    public SpectrumRenderer Renderer { get; set; } = new();

    /// <summary>
    /// The height multiplier of the bars (sensitivity).
    /// </summary>
    public double Multiplier { get; private set; } = 1;

    /// <summary>
    /// The number of bars; frames of another length are dropped.
    /// </summary>
    public int BarCount
    {
        get => _shown.Length;
        set
        {
            if (value == _shown.Length) return;
            _shown = new float[value];
            _stepsLeft = 0;
            InvalidateVisual();
        }
    }

    /// <summary>
    /// Takes a frame of bar values (0..1) from any thread.
    /// </summary>
    public void PushFrame(float[] frame)
    {
        var steady = Debouncer.Process(frame);
        if (steady == null) return;
        lock (_gate) _pending = steady;
    }

    /// <summary>
    /// Sets the multiplier and applies it at once to the bars shown.
    /// </summary>
    public void GlobalMultiplierChange(double previous, double next)
    {
        Multiplier = next;
        InvalidateVisual();
    }

    private void Step()
    {
        float[]? next;
        lock (_gate)
        {
            next = _pending;
            _pending = null;
        }

        if (next != null && next.Length == _shown.Length)
        {
            _stepsLeft = Math.Max(1, MainWindow.BarAnimationSteps);
            _step = new float[next.Length];
            for (int i = 0; i < next.Length; i++) _step[i] = (next[i] - _shown[i]) / _stepsLeft;
        }

        if (_stepsLeft == 0) return;
        for (int i = 0; i < _shown.Length; i++) _shown[i] += _step[i];
        _stepsLeft--;
        InvalidateVisual();
    }

    public override void Render(DrawingContext context)
    {
        if (_shown.Length == 0) return;
        double width = Bounds.Width / _shown.Length, gap = Math.Min(2, width / 4), height = Bounds.Height;
        for (int i = 0; i < _shown.Length; i++)
        {
            double barHeight = Math.Clamp(_shown[i] * Multiplier, 0, 1) * height;
            if (barHeight <= 0) continue;
            double radius = EnableBarCornerSmoothing ? Math.Min((width - gap) / 2, barHeight) : 0;
            var bar = new Rect(i * width + gap / 2, height - barHeight, width - gap, barHeight);
            context.DrawRectangle(Renderer.Brush, null, new RoundedRect(bar, new CornerRadius(radius, radius, 0, 0)));
        }
    }
}
