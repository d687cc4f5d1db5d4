namespace PlaybackPresent
{
	/// <summary>
	/// Aggregates audio samples into FFT buffers and produces normalized spectrum data
	/// </summary>
	public sealed class FftAggregator
	{
	}
}
