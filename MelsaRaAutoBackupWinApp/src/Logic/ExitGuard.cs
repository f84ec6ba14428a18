using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
   /// <summary>
   /// Gates leaving the app (close button, Ctrl+Q, tray-icon Quit) while a backup runs (Rule 44).
   /// A backup must never be left mid-flight. Stopping reuses the app's graceful <b>Cancel</b>
   /// machinery – <see cref="BackupThread.CancelOperation"/> as surfaced by the Agent Screen's Cancel
   /// button (<see cref="BackupStatus.CancelWithoutAsking"/>) – so the file in flight is finished or
   /// rolled back, the destination isn't left half-written, and the run is recorded as Aborted
   /// (red dot). Confirm-for-manual / unattended-only-on-the-automatic-run are already handled by
   /// that cancel path, so exit simply drives it and then exits. State is observed via the
   /// <see cref="BackupStatus"/> singleton and, for automatic runs (which bypass it),
   /// <see cref="BackupAgent.AutomaticRunActive"/> – the Agent Screen/tray rendering source of truth,
   /// so every "is it running" reader stays consistent.
   /// The dialog sequence is delegated to
   /// <see cref="LibEngine.BusinessLogic.ExitDuringRun.MayExitAsync"/>.
   /// </summary>
   internal static class ExitGuard
   {
      private sealed class RunningWork : LibEngine.BusinessLogic.ExitDuringRun.IRunningWork
      {
         /// <summary>
         /// Automatic runs do not go through BackupStatus, so both flags are checked or an
         /// automatic run would allow exit.
         /// </summary>
         public bool IsRunning => BackupStatus.Instance.IsRunning || BackupAgent.AutomaticRunActive;
         public bool CanStop => BackupStatus.Instance.CanCancel;
         public void Stop() => BackupStatus.Instance.CancelWithoutAsking();

         public async Task<bool> WaitUntilStoppedAsync(TimeSpan timeout)
         {
            Cursor previous = Mouse.OverrideCursor;
            // Stores the previous override so the finally block restores it, not just the default
            // cursor.
            Mouse.OverrideCursor = Cursors.Wait;             // wait cursor while the cancel finishes
            try
            {
               // The deadline uses UTC so a clock or time-zone change during the wait cannot
               // stretch or cut it.
               DateTime until = DateTime.UtcNow + timeout;
               // Modal dialog still open (same decision point as the dialog): poll on the UI thread.
               while (IsRunning && DateTime.UtcNow < until)
               {
                  // ConfigureAwait(true) keeps polling on the UI thread, where the cursor and the
                  // dialog live; the 100 ms step keeps the UI responsive.
                  await Task.Delay(100).ConfigureAwait(true);
               }
               // Checked again after the loop, so a run ending at the deadline still counts as
               // stopped.
               return !IsRunning;
            }
            finally
            {
               Mouse.OverrideCursor = previous;
            }
         }
      }

      /// <summary>
      /// Only the wording and buttons of the prompts live here; the order of asking is decided by
      /// ExitDuringRun.
      /// </summary>
      private sealed class Questions : LibEngine.BusinessLogic.ExitDuringRun.IQuestions
      {
         public bool ConfirmStopAndExit() =>
            MessageBoxEx.Show(
                Resources.Exit_RunInProgress_Confirm,
                Resources.Exit_Confirm_Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;

         public void ReportNotStopped() =>
            MessageBoxEx.Show(
                Resources.Exit_RunInProgress_NotStopped,
                Resources.Exit_Confirm_Title,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
      }

      /// <summary>
      /// Gate an exit request that may mutate state (restart/shutdown): returns <c>true</c> ONLY once
      /// nothing can still be running (and confirms the stop) – a restart is never due while a backup
      /// runs. Shared by the Quit paths and the tray-wrapper's restart/shutdown.
      /// </summary>
      public static Task<bool> MayExitAsync() => LibEngine.BusinessLogic.ExitDuringRun.MayExitAsync(
         new RunningWork(), new Questions(), LibEngine.BusinessLogic.ExitDuringRun.StopTimeout);
   }
}
