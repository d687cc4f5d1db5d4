using Avalonia;
using System;

namespace PlaybackPresent;

/// <summary>
/// Entry point that starts Avalonia with the classic desktop lifetime.
/// </summary>
class Program
{
	// Initialization code. Don't use any Avalonia, third-party APIs or any
	// SynchronizationContext-reliant code before AppMain is called: things aren't initialized
	// yet and stuff might break.
	[STAThread]
    public static void Main(string[] args)
    {
        // Blocks until the desktop lifetime ends, normally when the main window closes.
        BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);
    }

	// Avalonia configuration, don't remove; also used by visual designer.
	public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
