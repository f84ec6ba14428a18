using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Keeps two runs apart: one batch at a time, and never two runs on the same pair.
/// </summary>
public static class RunConflict
{
    /// <summary>True while a run (interactive or automatic) is in progress.</summary>
    public static bool Active => BackupStatus.Instance.IsRunning || BackupAgent.AutomaticRunActive;

    /// <summary>
    /// True when a run is in progress, in which case the user is told that the job cannot start now.
    /// <paramref name="caller"/> names the blocked action in the log.
    /// </summary>
    public static bool Blocks(string caller)
    {
        if (!Active) return false;

        Internals.Log?.Info("{0}: another job is running - not starting", caller);
        MessageBoxEx.Show(Resources.RunConflict_AlreadyRunning, Resources.ApplicationName,
            MessageBoxButton.OK, MessageBoxImage.Information);
        return true;
    }

    /// <summary>
    /// Takes every pair of <paramref name="pairs"/> for one run. Returns the hold, which releases the
    /// pairs when disposed, or null when another run holds one of them (then none is taken; a
    /// <paramref name="manual"/> start says so to the user).
    /// </summary>
    public static IDisposable? TryHoldPairs(IEnumerable<SyncPair> pairs, bool manual)
    {
        var guards = new List<PairRunGuard>();
        foreach (var pair in (pairs ?? Enumerable.Empty<SyncPair>()).Where(p => p is not null))
        {
            var guard = PairRunGuard.TryAcquire(pair.ID);
            if (guard is null)
            {
                guards.ForEach(g => g.Dispose());
                Internals.Log?.Info("Pair '{0}' is already being run - not starting", pair.Name ?? string.Empty);
                if (manual)
                    MessageBoxEx.Show(Resources.RunConflict_AlreadyRunning, Resources.ApplicationName,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }
            guards.Add(guard);
        }
        return new Hold(guards);
    }

    private sealed class Hold : IDisposable
    {
        private readonly List<PairRunGuard> _guards;

        public Hold(List<PairRunGuard> guards) => _guards = guards;

        public void Dispose() => _guards.ForEach(g => g.Dispose());
    }
}
