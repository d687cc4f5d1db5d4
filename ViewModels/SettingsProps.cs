/*
 * Holds the settings as observable properties. Each change raises PropertyChanged, and
 * SettingsManager saves on that event. Properties marked JsonIgnore are left out of the file;
 * RunOnStartup lives in the registry or an autostart file instead. SpectrumBrush is rebuilt from
 * the gradient stops whenever it is read. Watch subscribes to the stop collection and to each
 * stop, so adding, removing or editing a stop raises SpectrumBrush again.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text.Json.Serialization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using PlaybackPresent.Settings;
using PlaybackPresent.Spectrum;

namespace PlaybackPresent.ViewModels;

/// <summary>
/// Every setting of the program. SettingsManager.Current is the one instance; the settings window
/// edits it and the main window reads it.
/// </summary>
public partial class SettingsProps : BaseViewModel
{
    [ObservableProperty] private PlayerMode? playerMode;
    [ObservableProperty] private double spectrumSmoothing = 0.5;
    [ObservableProperty] private int spectrumHoldFrames = 4;
    [ObservableProperty] private int spectrumBarCount = 32;
    [ObservableProperty] private int? fftSize = 4096;
    [ObservableProperty] private double spectrumAlpha = 100;
    [ObservableProperty] private double? spectrumBorderWidth = 2;
    [ObservableProperty] private int? barAnimationSpeed = 15;
    [ObservableProperty] private bool? spectrumSmoothCorners = true;
    [ObservableProperty] private double spectrumSensitivity = 100;
    [ObservableProperty] private bool heatmapEnabled;
    [ObservableProperty] private bool audioSpectrumEnabled = true;
    /// <summary>
    /// -1 leaves auto-hide off; RestartAutoHideTimer treats any negative value that way.
    /// </summary>
    [ObservableProperty] private int visibilityTimeout = -1;
    [ObservableProperty] private double windowWidth = 1952;
    [ObservableProperty] private double? windowPosX;
    [ObservableProperty] private double? windowPosY;

    /// <summary>
    /// Optional fixed colours of the media canvas gradient ("#RRGGBB"); unset, the art's colours
    /// are used.
    /// </summary>
    [ObservableProperty] private string? mediaBackgroundColor;
    [ObservableProperty] private string? mediaHighlightColor;

    /// <summary>
    /// Changing the mode also raises SpectrumBrush, so bindings fetch a brush of the new type.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SpectrumBrush))]
    private GradientType gradientMode;

    /// <summary>
    /// Assigning a whole new collection raises SpectrumBrush, and OnSpectrumGradientStopsChanged
    /// moves the watchers to it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SpectrumBrush))]
    private ObservableCollection<SpectrumGradientStopListItem> spectrumGradientStops = new()
    {
        new() { GradientStopColor = Colors.DeepSkyBlue, Offset = 0 },
        new() { GradientStopColor = Colors.Red, Offset = 1 }
    };

    /// <summary>
    /// The selection exists only in the UI; -1 means none, which fails the range check in
    /// DeleteSelectedGradientStop.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    private int selectedGradientStopIndex = -1;

    // The screen's size, set by the main window before the settings window opens.
    [ObservableProperty] [property: JsonIgnore] private double screenWidth = 7680;
    [ObservableProperty] [property: JsonIgnore] private double screenHeight = 4320;
    [ObservableProperty] [property: JsonIgnore] private double sliderMaxValue = 7680;

    [JsonIgnore] public int[] FftSizeChoices { get; } = { 512, 1024, 2048, 4096, 8192, 16384 };

    [JsonIgnore] public GradientType[] AllGradientModes { get; } = Enum.GetValues<GradientType>();

    [JsonIgnore]
    public IBrush SpectrumBrush
    {
        // Each read builds a new renderer. The renderer clamps and sorts its own copy of the
        // stops, so the collection itself stays as edited. Fewer than two stops give the default
        // blue-to-red brush.
        get
        {
            var renderer = new SpectrumRenderer();
            renderer.Load(this);
            renderer.ValidateGradientStops();
            return renderer.Brush;
        }
    }

    public SettingsProps()
    {
        // The default collection needs wiring here; a collection assigned later through the
        // property is wired by OnSpectrumGradientStopsChanged.
        Watch(null, SpectrumGradientStops);
    }

    partial void OnSpectrumGradientStopsChanged(ObservableCollection<SpectrumGradientStopListItem>? oldValue,
        ObservableCollection<SpectrumGradientStopListItem> newValue) => Watch(oldValue, newValue);

    /// <summary>
    /// A stop added, removed or edited changes the brush.
    /// </summary>
    private void Watch(ObservableCollection<SpectrumGradientStopListItem>? oldStops,
        ObservableCollection<SpectrumGradientStopListItem> stops)
    {
        if (oldStops != null) oldStops.CollectionChanged -= OnStopsChanged;
        stops.CollectionChanged += OnStopsChanged;
        // Each stop's own PropertyChanged is hooked too, because a colour or offset edit does not
        // raise CollectionChanged.
        foreach (var stop in stops) stop.PropertyChanged += OnStopChanged;
    }

    private void OnStopsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // NewItems and OldItems can be null, for example on a reset, so the empty array keeps the
        // loops valid.
        foreach (SpectrumGradientStopListItem stop in e.NewItems ?? Array.Empty<object>())
            stop.PropertyChanged += OnStopChanged;
        foreach (SpectrumGradientStopListItem stop in e.OldItems ?? Array.Empty<object>())
            stop.PropertyChanged -= OnStopChanged;
        // Every collection change, a move included, raises SpectrumBrush.
        OnPropertyChanged(nameof(SpectrumBrush));
    }

    private void OnStopChanged(object? sender, PropertyChangedEventArgs e) => OnPropertyChanged(nameof(SpectrumBrush));

    [RelayCommand]
    private void AddSpectrumGradientStop() =>
        SpectrumGradientStops.Add(new SpectrumGradientStopListItem { GradientStopColor = Colors.White, Offset = 1 });

    /// <summary>
    /// Removes the selected stop; with none selected it does nothing.
    /// </summary>
    [RelayCommand]
    private void DeleteSelectedGradientStop()
    {
        // The bounds check makes a stale index, such as one past the end after other removals, do
        // nothing.
        if (SelectedGradientStopIndex >= 0 && SelectedGradientStopIndex < SpectrumGradientStops.Count)
            SpectrumGradientStops.RemoveAt(SelectedGradientStopIndex);
    }

    /// <summary>
    /// Whether the program starts at login: the HKCU Run key on Windows, an XDG autostart entry
    /// elsewhere.
    /// </summary>
    [JsonIgnore]
    public bool RunOnStartup
    {
        // On Windows this is true when the Run key holds a value named PlaybackPresent; a missing
        // key makes OpenSubKey null, which gives false. Elsewhere it is true when the desktop file
        // exists.
        get => OperatingSystem.IsWindows()
            ? Registry.CurrentUser.OpenSubKey(RunKey)?.GetValue(nameof(PlaybackPresent)) != null
            : File.Exists(AutostartFile);
        set
        {
            if (OperatingSystem.IsWindows())
            {
                using var key = Registry.CurrentUser.CreateSubKey(RunKey);
                // The path is quoted so that a path with spaces stays one command. DeleteValue
                // with false does not throw when the value is absent.
                if (value) key.SetValue(nameof(PlaybackPresent), $"\"{Environment.ProcessPath}\"");
                else key.DeleteValue(nameof(PlaybackPresent), false);
            }
            else if (value)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AutostartFile)!);
                File.WriteAllText(AutostartFile,
                    $"[Desktop Entry]\nType=Application\nName=PlaybackPresent\nExec=\"{Environment.ProcessPath}\"\n");
            }
            else File.Delete(AutostartFile);
            // The property has no generated field, so it raises the change itself. SettingsManager
            // then saves the JSON file too, although this value is not part of it.
            OnPropertyChanged();
        }
    }

    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// On Linux, .NET maps ApplicationData to the XDG config folder, so this points into its
    /// autostart folder.
    /// </summary>
    private static string AutostartFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "autostart", "PlaybackPresent.desktop");
}
