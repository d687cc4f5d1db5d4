using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using PlaybackPresent.Settings;

namespace PlaybackPresent;

public partial class PlaybackPresenterSettings : Window
{
}
