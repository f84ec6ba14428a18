namespace MelsaRa.AutoBackup.LibEngine.Windows;

/// <summary>Where a program shortcut gets created.</summary>
public enum ShortcutLocation
{
    /// <summary>The user's Start menu Programs folder - Start menu and taskbar search.</summary>
    StartMenu,

    /// <summary>The user's Desktop.</summary>
    Desktop,
}
