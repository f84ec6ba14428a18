using System.Globalization;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Reads the file errors of a pair's last run as recorded on the pair.
/// </summary>
public static class RunErrorSummary
{
    /// <summary>
    /// True when every file error of the last run was a file in use or a file that vanished
    /// while being read - errors the next run will most likely not meet again.
    /// </summary>
    public static bool IsTransient(SyncPair? pair)
        => pair is not null
           && pair.LastRunErrorCount > 0
           && pair.LastRunLockedCount + pair.LastRunGoneCount >= pair.LastRunErrorCount;

    /// <summary>
    /// The toast text for a run that finished with file errors: with one error the file is named,
    /// otherwise the count is given.
    /// </summary>
    public static string NotifyText(SyncPair pair, string pairLabel)
    {
        int count = pair?.LastRunErrorCount ?? 0;
        if (count == 1)
        {
            // The example is "path: message", as the engine records the first error.
            string example = pair!.LastRunErrorExample ?? string.Empty;
            return string.Format(CultureInfo.CurrentCulture, Resources.Agent_Notify_FileError_One, pairLabel, example);
        }
        return string.Format(CultureInfo.CurrentCulture, Resources.Agent_Notify_FileErrors, pairLabel,
            count.ToString("N0", CultureInfo.CurrentCulture));
    }
}
