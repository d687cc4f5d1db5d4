using Avalonia.Media;

namespace PlaybackPresent;

public partial class MainWindow
{
    #region Corner Smoothing System
    
    /// <summary>
    /// At 58 px per tick, a 290 px change spans five ticks.
    /// </summary>
    private const double BorderAnimSpeed = 58; // pixels per animation tick
    #endregion
}
