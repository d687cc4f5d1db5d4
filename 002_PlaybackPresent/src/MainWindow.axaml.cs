using Avalonia;
using Avalonia.Controls;
using System;

namespace PlaybackPresent;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds the default layout once the window is actually shown.
    /// </summary>
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        
        UIManager.CreateDefaultLayout(this);
    }
}
