namespace PlaybackPresent.Spectrum;

/// <summary>
/// Steadies the frames of the FFT before they are drawn: each bar keeps Smoothing of its previous
/// value, and a peak holds for HoldFrames frames before it falls.
/// </summary>
public sealed class SpectrumDebouncer
{
    private readonly object _gate = new();
    private bool _ready;
    private float[]? _previous;
    private int[] _hold = System.Array.Empty<int>();

    /// <summary>
    /// The weight (0..1) of the previous frame in each new one.
    /// </summary>
    public double Smoothing { get; set; }

    public int HoldFrames { get; set; }

    /// <summary>
    /// The aggregator is set up: frames are taken from now on, starting afresh.
    /// </summary>
    public void FFTMetadataReady()
    {
        lock (_gate)
        {
            _ready = true;
            _previous = null;
        }
    }

    /// <summary>
    /// Gives the frame to draw, or null while the aggregator is not ready. A frame of another
    /// length than the last starts afresh.
    /// </summary>
    public float[]? Process(float[] frame)
    {
        lock (_gate)
        {
            if (!_ready) return null;
            if (_previous == null || _previous.Length != frame.Length)
            {
                _previous = (float[])frame.Clone();
                _hold = new int[frame.Length];
                return (float[])frame.Clone();
            }

            for (int i = 0; i < frame.Length; i++)
            {
                float value = (float)(Smoothing * _previous[i] + (1 - Smoothing) * frame[i]);
                if (value >= _previous[i]) _hold[i] = HoldFrames;
                else if (_hold[i] > 0)
                {
                    _hold[i]--;
                    value = _previous[i];
                }

                _previous[i] = value;
            }

            return (float[])_previous.Clone();
        }
    }
}
