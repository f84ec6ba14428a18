using System;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Tells whether this start is a recovery start: the program copy a recovery deployment placed
/// in a backup destination, started from there.
/// </summary>
public static class RecoveryLaunch
{
    /// <summary>True once <see cref="Detect"/> found a recovery start.</summary>
    public static bool IsActive { get; private set; }

    /// <summary>The destination root the program was started from; null without a recovery start.</summary>
    public static string? DestinationRoot { get; private set; }

    /// <summary>The launch configuration of that destination; null without a recovery start.</summary>
    public static RecoveryLaunchConfig? Config { get; private set; }

    /// <summary>
    /// Looks whether the running program sits in the program folder of a recovery deployment whose
    /// destination root carries a valid launch configuration, and remembers the result.
    /// </summary>
    public static bool Detect()
    {
        IsActive = false;
        DestinationRoot = null;
        Config = null;
        try
        {
            string? exe = ProgramLocation.RunningExecutable;
            string? programFolder = string.IsNullOrEmpty(exe) ? AppContext.BaseDirectory : Path.GetDirectoryName(exe);
            programFolder = programFolder?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.IsNullOrEmpty(programFolder) || !RecoveryDeployment.IsProgramFolder(Path.GetFileName(programFolder)))
                return false;

            string? root = Path.GetDirectoryName(programFolder);
            if (string.IsNullOrEmpty(root))
                return false;

            var config = RecoveryLaunchConfig.TryLoad(root);
            if (config is null)
                return false;

            DestinationRoot = root;
            Config = config;
            IsActive = true;
            Internals.Log?.Info("Recovery start from '{0}' (backup '{1}')", root, config.PairName ?? string.Empty);
            return true;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("RecoveryLaunch.Detect", ex);
            return false;
        }
    }
}
