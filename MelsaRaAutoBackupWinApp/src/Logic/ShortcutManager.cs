using System;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Creates and removes the program's Start menu and desktop shortcuts.
/// </summary>
public static class ShortcutManager
{
    /// <summary>The description (tooltip) written into the shortcuts.</summary>
    public static string Description { get; set; } = string.Empty;

    /// <summary>Records the wanted shortcuts in the settings and creates or removes them accordingly.</summary>
    public static void SetConfigured(bool startMenu, bool desktop)
    {
        AppConfig.Settings.StartMenuShortcut = startMenu;
        AppConfig.Settings.DesktopShortcut = desktop;
        AppConfig.Save(true);

        Apply(ShortcutLocation.StartMenu, startMenu);
        Apply(ShortcutLocation.Desktop, desktop);
    }

    /// <summary>
    /// Creates (<paramref name="create"/> true) or removes the shortcut at <paramref name="location"/>.
    /// Returns whether that succeeded; a failure is logged, never thrown.
    /// </summary>
    public static bool Apply(ShortcutLocation location, bool create)
    {
        string link = LinkPath(location);
        try
        {
            if (create)
            {
                // The shortcut points at the installed copy when there is one, else at this file.
                string target = ProgramLocation.InstalledExecutable ?? ProgramLocation.RunningExecutable;
                Directory.CreateDirectory(Path.GetDirectoryName(link)!);
                ShellShortcut.Create(link, target, Description);
                Internals.Log?.Info("ShortcutManager: created '{0}' -> '{1}'", link, target);
            }
            else if (File.Exists(link))
            {
                File.Delete(link);
                Internals.Log?.Info("ShortcutManager: removed '{0}'", link);
            }
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("ShortcutManager.Apply(" + location + ")", ex);
            return false;
        }
    }

    private static string LinkPath(ShortcutLocation location)
    {
        string folder = Environment.GetFolderPath(location == ShortcutLocation.Desktop
            ? Environment.SpecialFolder.DesktopDirectory
            : Environment.SpecialFolder.Programs);
        string name = string.IsNullOrEmpty(ProductVersion.ProductName)
            ? Path.GetFileNameWithoutExtension(ProgramLocation.ExecutableFileName)
            : ProductVersion.ProductName;
        return Path.Combine(folder, name + ".lnk");
    }
}
