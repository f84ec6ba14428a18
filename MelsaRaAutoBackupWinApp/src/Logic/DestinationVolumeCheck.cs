using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// Pre-overwrite check: a pair backs up to a pinned backup drive, so running it writes there -
    /// if a DIFFERENT volume holds that letter (e.g. a WSL disk that grabbed it) every scheduled
    /// run would back up to the wrong drive or not at all. This warns and refuses the run.
    /// Safe drives never warn – only a wrong volume does.
    /// </summary>
    public static class DestinationVolumeCheck
    {
        /// <summary>
        /// Manual paths (Backup / Preview / File compare / Watch diff / Move across): warn and refuse;
        /// <c>true</c> only if every pair is safe.
        /// </summary>
        public static bool ConfirmBeforeRun(IEnumerable<SyncPair> pairs)
        {
            // Collect every pair first so each wrong one is logged, even though the dialog below
            // names only the first.
            List<(SyncPair Pair, DestinationVolumeResult Result)> wrong = FindWrongVolumes(pairs);
            if (wrong.Count == 0)
            {
                return true;
            }

            (SyncPair pair, DestinationVolumeResult result) = wrong[0];
            // Names the pair by its Name, else by its backup path; the expected drive falls back
            // to the pair's Right path when no volume is known.
            MessageBoxEx.Show(
                string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Resources.Run_WrongVolume_Msg,
                    string.IsNullOrWhiteSpace(pair.Name) ? pair.Right : pair.Name,
                    result.Found?.DisplayName ?? string.Empty,
                    result.Expected?.DisplayName ?? pair.Right ?? string.Empty),
                Resources.Run_WrongVolume_Title,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // One wrong pair refuses the whole run, including the pairs that were safe.
            return false;
        }

        /// <summary>Every pair whose backup destination is held by a different disk.</summary>
        public static List<(SyncPair Pair, DestinationVolumeResult Result)> FindWrongVolumes(IEnumerable<SyncPair> pairs)
        {
            var wrong = new List<(SyncPair, DestinationVolumeResult)>();
            // A null sequence yields an empty list, so ConfirmBeforeRun treats it as all safe and
            // returns true.
            if (pairs == null)
            {
                return wrong;
            }

            // Null entries are skipped rather than counted as wrong.
            foreach (SyncPair pair in pairs.Where(p => p != null))
            {
                DestinationVolumeResult result = DestinationVolumeGuard.Check(pair);
                // Only WrongVolume refuses; any other state from the guard lets the pair run.
                if (result.State == DestinationVolumeState.WrongVolume)
                {
                    MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Warning(
                        "Run refused for '{0}': '{1}' holds a different volume than the pair's backup drive.",
                        new object[] { pair.Name, pair.Right });
                    wrong.Add((pair, result));
                }
            }
            return wrong;
        }
    }
}
