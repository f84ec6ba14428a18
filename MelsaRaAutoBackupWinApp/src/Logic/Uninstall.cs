using System;
using System.Diagnostics;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Logging;
using Microsoft.Win32;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Removes the program from this computer: autostart, shortcuts, the installed program folder
/// and, on request, the settings and logs. Backups at their destinations are kept.
/// </summary>
public static class Uninstall
{
    public sealed class Result
    {
        /// <summary>The program folder is removed once this process has ended.</summary>
        public bool ProgramFolderRemovedAfterClose { get; set; }

        /// <summary>The program folder could not be removed now; it is removed at the next sign-in.</summary>
        public bool ProgramFolderScheduled { get; set; }
    }

    public static Result Perform(bool removeSettingsAndLogs)
    {
        var result = new Result();

        AutostartManager.ApplyAutostartMode(AutostartMode.Disabled);
        ShortcutManager.Apply(ShortcutLocation.StartMenu, false);
        ShortcutManager.Apply(ShortcutLocation.Desktop, false);

        if (removeSettingsAndLogs)
        {
            // Nothing may write the configuration back from here on, not even a running instance.
            AppConfig.MarkConfigurationRemoved();
            string? dataFolder = Path.GetDirectoryName(AppConfig.LoggingFilenamePath);
            if (!string.IsNullOrEmpty(dataFolder))
                DeleteBestEffort(dataFolder);
        }

        if (ProgramLocation.InstalledExecutable is not null)
        {
            string folder = ProgramLocation.PermanentFolder;
            if (!ProgramLocation.RunsFromPermanentLocation && TryDelete(folder))
            {
                Internals.Log?.Info("Uninstall: removed '{0}'.", folder);
            }
            else if (ProgramLocation.RunsFromPermanentLocation && RemoveAfterClose(folder))
            {
                result.ProgramFolderRemovedAfterClose = true;
            }
            else
            {
                result.ProgramFolderScheduled = RemoveAtNextSignIn(folder);
            }
        }

        Internals.Log?.Info("Uninstall: done (settings and logs removed: {0}).", removeSettingsAndLogs);
        return result;
    }

    private static bool TryDelete(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("Uninstall: '{0}' could not be removed now: {1}", folder, ex.Message);
            return false;
        }
    }

    /// <summary>Deletes every file and folder it can; files in use (the open log) stay.</summary>
    private static void DeleteBestEffort(string folder)
    {
        try
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                try { File.Delete(file); }
                catch (Exception ex) { Internals.Log?.Debug("Uninstall: '{0}' stays: {1}", file, ex.Message); }
            }
            try { Directory.Delete(folder, true); }
            catch (Exception ex) { Internals.Log?.Debug("Uninstall: '{0}' stays: {1}", folder, ex.Message); }
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("Uninstall: the settings and logs in '{0}' could not be removed: {1}", folder, ex.Message);
        }
    }

    /// <summary>A hidden command processor removes the folder once this process has let go of it.</summary>
    private static bool RemoveAfterClose(string folder)
    {
        if (!OperatingSystem.IsWindows()) return false;
        try
        {
            string quoted = "\"" + folder.TrimEnd('\\') + "\"";
            var info = new ProcessStartInfo("cmd.exe",
                "/c for /l %i in (1,1,30) do (ping -n 3 127.0.0.1 >nul & rmdir /s /q " + quoted + " 2>nul & if not exist " + quoted + " exit)")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            return Process.Start(info) is not null;
        }
        catch (Exception ex)
        {
            Internals.Log?.Warning("Uninstall: the removal after closing could not be started: {0}", ex.Message);
            return false;
        }
    }

    /// <summary>Leaves a one-time command in the user's RunOnce key that removes the folder at the next sign-in.</summary>
    private static bool RemoveAtNextSignIn(string folder)
    {
        if (!OperatingSystem.IsWindows()) return false;
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");
            key.SetValue(Path.GetFileNameWithoutExtension(ProgramLocation.ExecutableFileName) + "Uninstall",
                "cmd.exe /c rmdir /s /q \"" + folder.TrimEnd('\\') + "\"");
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Uninstall: the removal at the next sign-in could not be scheduled", ex);
            return false;
        }
    }
}
