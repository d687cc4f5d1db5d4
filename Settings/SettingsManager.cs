using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using PlaybackPresent.ViewModels;

namespace PlaybackPresent.Settings;

public enum PlayerMode
{
    Full,
    Mini,
    Zen
}

/// <summary>
/// Holds the one settings object of the program, read from and written to a JSON file in the
/// user's config folder. Every change of a setting is saved at once.
/// </summary>
public static class SettingsManager
{
    private static SettingsProps? _current;

    // Enums stand in the file by name, so that it can be written by hand.
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "PlaybackPresent", "settings.json");

    public static SettingsProps Current => _current ??= Load();

    /// <summary>
    /// Reads the settings file; a missing or unreadable file gives the defaults.
    /// </summary>
    public static SettingsProps Load()
    {
        SettingsProps settings;
        try
        {
            settings = JsonSerializer.Deserialize<SettingsProps>(File.ReadAllText(FilePath), Options) ?? new SettingsProps();
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            settings = new SettingsProps();
        }

        settings.PropertyChanged += (_, _) => Save(settings);
        return settings;
    }

    public static void Save(SettingsProps settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, Options));
    }
}
