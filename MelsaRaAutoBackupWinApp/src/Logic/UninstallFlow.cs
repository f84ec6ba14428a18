using System.Windows;

using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Runs the uninstall flow: the dialog first, then the real work, and a message box about how it ended.
/// </summary>
public static class UninstallFlow
{
    /// <summary>
    /// Returns whether the uninstall flow was entered, not whether it completed or was confirmed;
    /// the result of Run is ignored here.
    /// </summary>
    public static bool RunIfRequested(bool requested, Window? owner = null)
    {
        if (!requested) return false;

        Shared.Lib.Base.Logging.Internals.Log?.Info("UninstallFlow: started with {0}.", "/UNINSTALL");
        Run(owner);

        return true;
    }

    /// <returns>True when the uninstall ran (not when it was cancelled).</returns>
    public static bool Run(Window? owner = null)
    {
        try
        {
            var dialog = new UninstallDialog { Owner = owner };

            // without an owner no main window is open yet, so closing the dialog must not end the app.
            var app = Application.Current;
            // Captured before the change so the finally block can put back exactly what was there,
            // whatever mode that was.
            var oldShutdownMode = app?.ShutdownMode;

            if (app != null && owner == null)
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            bool? confirmed;
            try
            {
                confirmed = dialog.ShowDialog();
            }
            finally
            {
                // Restored even when ShowDialog throws, so a failed dialog never leaves the app
                // stuck in explicit-shutdown mode.
                if (app != null && owner == null && oldShutdownMode.HasValue)
                    app.ShutdownMode = oldShutdownMode.Value;
            }

            // Null (closed without a result) and false both count as cancel; only an explicit true
            // goes on to remove anything.
            if (confirmed != true)
            {
                Shared.Lib.Base.Logging.Internals.Log?.Info("UninstallFlow: the user cancelled.");
                return false;
            }

            // The dialog has closed by now, so its checkbox value is read after ShowDialog returns
            // and still holds the user's choice.
            var result = Uninstall.Perform(dialog.RemoveSettingsAndLogs);

            Report(result, owner);

            return true;
        }

        catch (Exception ex)
        {
            // Any failure, including one inside Uninstall.Perform or Report, is logged and
            // reported as "did not run" instead of surfacing to the caller.
            Shared.Lib.Base.Logging.Internals.Log?.Error("UninstallFlow.Run", ex);
            return false;
        }
    }

    private static void Report(Uninstall.Result result, Window? owner)
    {
        // Checked in this order: removal after close wins over a pending restart, and the plain
        // done text is the fallback.
        string message = result.ProgramFolderRemovedAfterClose ? Properties.Resources.Uninstall_Done_AfterClose
                       : result.ProgramFolderScheduled         ? Properties.Resources.Uninstall_Done_RestartPending
                       :                                         Properties.Resources.Uninstall_Done;

        // without an owner no main window is open yet, so closing the box must not end the app.
        var app = Application.Current;
        var oldShutdownMode = app?.ShutdownMode;

        // Same guard as in Run, because the message box may be the only window open when no owner
        // was passed.
        if (app != null && owner == null)
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

        try
        {
            Shared.Lib.UI.Dialogs.MessageBoxEx.Show(message, Properties.Resources.Uninstall_Title,
                                                    MessageBoxButton.OK, MessageBoxImage.Information, false);
        }
        finally
        {
            if (app != null && owner == null && oldShutdownMode.HasValue)
                app.ShutdownMode = oldShutdownMode.Value;
        }
    }
}
