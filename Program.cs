using System;
using Avalonia;
using Avalonia.Win32;

namespace PlaybackPresent;

internal class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-dependent code until AfterSetup is called.
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args, Avalonia.Controls.ShutdownMode.OnLastWindowClose);

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp() => AppBuilder
        .Configure<App>()
        .UsePlatformDetect()
        .WithInterFont()
        .UseSkia()     // Skia rendering backend
        .LogToTrace()  // Logging
        .With(new SkiaOptions
              {
                  MaxGpuResourceSizeBytes = 1024*1024*1024, // Create 1GB of Skia Cache
              }); 
}
