using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using PlaybackPresent.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaybackPresent.Tests;

/// <summary>
/// Starts the real App headless, with its settings, media session file and no audio in a fresh
/// folder, and keeps the windows it opens.
/// </summary>
public static class TestApp
{
    public static readonly string Folder = Directory.CreateTempSubdirectory("playbackpresent-tests").FullName;
    public static readonly string SessionFile = Path.Combine(Folder, "session.json");
    public static readonly List<Window> Opened = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        Environment.SetEnvironmentVariable("PLAYBACKPRESENT_SESSION_FILE", SessionFile);
        Environment.SetEnvironmentVariable("PLAYBACKPRESENT_LOOPBACK_WAV", null);
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => Opened.Add((Window)s!));
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static MainWindow Main => Opened.OfType<MainWindow>().Distinct().Single();

    public static T Find<T>(string name) where T : Control => Main.FindControl<T>(name)!;

    /// <summary>
    /// Runs the UI thread's jobs until the condition holds, for at most five seconds.
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
        for (var until = DateTime.Now.AddSeconds(5); !condition() && DateTime.Now < until;)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }

        Assert.True(condition());
    }
}
