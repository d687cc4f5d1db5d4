/*
 * At startup, loads the app's XAML, then appends a Fluent theme whose resource overrides set a red
 * accent and dark red chrome, overflow-menu and tooltip colours, and finally forces the dark theme
 * variant.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

using Avalonia.Platform;
using Avalonia.Themes.Fluent;

namespace PlaybackPresent;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        // The keys in Resources replace the Fluent theme's default values for those names.
        var fluentTheme = new FluentTheme()
        {
            Resources =
            {
                ["SystemAccentColor"] = Avalonia.Media.Colors.Red,
                ["SystemChromeLow"] = Avalonia.Media.Color.FromRgb(74,33,37),
                ["SystemChromeMedium"] = Avalonia.Media.Color.FromRgb(47,21,23),
                ["SystemChromeHigh"] = Avalonia.Media.Color.FromRgb(22,11,12),

                ["DynamicOverflowDropDownBackground"] = Avalonia.Media.Color.FromRgb(47,21,23),
                ["ToolTipBackground"] = Avalonia.Media.Color.FromRgb(47,21,23),
                ["TooltipBorderBrush"] = Avalonia.Media.Color.FromRgb(160,60,65),
                ["TooltipBorderThickness"] = "2",
            }
        };
        Styles.Add(fluentTheme);

        // Fixes the variant to Dark, so the operating system's light or dark setting is ignored.
        this.RequestedThemeVariant = ThemeVariant.Dark;
    }
}
