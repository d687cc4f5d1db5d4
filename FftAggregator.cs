using System;
using NAudio.Dsp;

namespace PlaybackPresent
{
	/// <summary>
	/// Aggregates audio samples into FFT buffers and produces normalized spectrum data
	/// </summary>
	public sealed class FftAggregator
	{
		private readonly float[] _window;
		private readonly int _bars;
		private int _filled;

		public FftAggregator(int fftSize, int bars)
		{
			FftSize = fftSize;
			_bars = bars;
			_window = new float[fftSize];
		}

		public int FftSize { get; }

		/// <summary>
		/// Adds mono samples. Each time the window is full, its spectrum goes to onFrame and the
		/// window slides on by half its length.
		/// </summary>
		public void Add(ReadOnlySpan<float> samples, Action<float[]> onFrame)
		{
			foreach (var sample in samples)
			{
				_window[_filled++] = sample;
				if (_filled < FftSize) continue;
				onFrame(Spectrum());
				Array.Copy(_window, FftSize / 2, _window, 0, FftSize / 2);
				_filled = FftSize / 2;
			}
		}

		/// <summary>
		/// One value from 0 to 1 per bar: the loudest bin of the bar, from -80 dB to full scale.
		/// </summary>
		private float[] Spectrum()
		{
			var bins = new Complex[FftSize];
			for (int i = 0; i < FftSize; i++)
				bins[i].X = (float)(_window[i] * FastFourierTransform.HannWindow(i, FftSize));
			FastFourierTransform.FFT(true, (int)Math.Log2(FftSize), bins);

			var bars = new float[_bars];
			for (int bar = 0; bar < _bars; bar++)
			{
				var (first, end) = BinsOfBar(bar, _bars, FftSize);
				double loudest = 0;
				for (int k = first; k < end; k++)
					loudest = Math.Max(loudest, Math.Sqrt(bins[k].X * bins[k].X + bins[k].Y * bins[k].Y));
				// The FFT divides by its length and the Hann window halves a tone: a full-scale sine gives 1/4.
				double db = 20 * Math.Log10(Math.Max(loudest * 4, 1e-9));
				bars[bar] = (float)Math.Clamp((db + 80) / 80, 0, 1);
			}

			return bars;
		}

		/// <summary>
		/// The bins [first, end) of a bar: the bars split bin 1 to the Nyquist bin on a log scale,
		/// and each bar has at least one bin.
		/// </summary>
		public static (int First, int End) BinsOfBar(int bar, int bars, int fftSize)
		{
			double half = fftSize / 2.0;
			int first = (int)Math.Pow(half, (double)bar / bars);
			int end = (int)Math.Pow(half, (double)(bar + 1) / bars);
			return (first, Math.Max(end, first + 1));
		}
	}
}
