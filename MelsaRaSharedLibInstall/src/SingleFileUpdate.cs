using MelsaRa.Shared.Lib.Base.Config;
using MelsaRa.Shared.Lib.Base.Logging;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Replaces an installed executable with a newly downloaded one. The downloaded file is started with
/// <see cref="ParameterApplyUpdate"/> and copies itself over the target once the calling process has exited.
/// </summary>
/// <remarks>
/// When the caller is already gone, <see cref="WaitForCaller"/> returns at once and the copy starts straight away.
/// </remarks>
public static class SingleFileUpdate
{
    /// <summary>
    /// The downloaded executable is started with this prefix followed by the quoted path of the
    /// file to replace; Parse strips surrounding blanks and quotes again.
    /// </summary>
    public const string ParameterApplyUpdate = "/APPLYUPDATE:";

    /// <summary>
    /// Carries the caller's process id so the helper can wait for it to exit before copying; a
    /// value that does not parse as an integer is ignored and no wait happens.
    /// </summary>
    public const string ParameterProcessID = "/UPDATEPID:";
    public const string ParameterRestart = "/UPDATERESTART";
    public const string ParameterUnelevate = "/UPDATEUNELEVATE";
    /// <summary>
    /// Appended to the target name when a locked target is renamed aside; CleanUpAfterUpdate
    /// deletes every file that starts with the target name plus this suffix.
    /// </summary>
    public const string PreviousVersionSuffix = ".oo-old";

    /// <summary>
    /// One minute; after that the exchange is tried anyway and its own retries take over.
    /// </summary>
    private const int WaitForCallerTimeoutMs = 60000;
    /// <summary>
    /// 40 attempts with 250 ms between them give the copy about ten seconds after the wait.
    /// </summary>
    private const int ExchangeAttempts = 40;
    private const int ExchangeRetryDelayMs = 250;

    /// <summary>
    /// <see langword="null"/> when these are not update arguments; unrelated arguments are ignored.
    /// </summary>
    public static Request Parse(IEnumerable<string> args)
    {
        if (args == null) {
            return null;
        }
        var request = new Request();
        var hasTarget = false;
        foreach (var argument in args) {
            if (string.IsNullOrWhiteSpace(argument)) {
                continue;
            }
            if (argument.StartsWith(ParameterApplyUpdate, StringComparison.OrdinalIgnoreCase)) {
                // A later apply argument overwrites an earlier one, so the last one wins.
                request.TargetPath = argument[ParameterApplyUpdate.Length..].Trim().Trim('"');
                hasTarget = true;
            } else if (argument.StartsWith(ParameterProcessID, StringComparison.OrdinalIgnoreCase)) {
                if (int.TryParse(argument[ParameterProcessID.Length..].Trim().Trim('"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var pid)) {
                    request.ProcessID = pid;
                }
            } else if (string.Equals(argument, ParameterRestart, StringComparison.OrdinalIgnoreCase)) {
                request.Restart = true;
            } else if (string.Equals(argument, ParameterUnelevate, StringComparison.OrdinalIgnoreCase)) {
                request.Unelevate = true;
            }
        }
        // An apply argument with an empty path counts as no request, so the caller goes on with a
        // normal start.
        return hasTarget && !string.IsNullOrWhiteSpace(request.TargetPath) ? request : null;
    }

    /// <summary>
    /// <see langword="false"/> when the arguments are not a request to run as an updater, so the caller can go on with the regular
    /// start-up.
    /// </summary>
    public static bool TryRunAsUpdater(IEnumerable<string> args)
    {
        var request = Parse(args);
        if (request == null) {
            return false;
        }
        // Once the arguments are update arguments this process is the helper, so a failure is only
        // logged and true is still returned; the caller must not carry on with the normal
        // start-up.
        try {
            RunAsUpdater(request);
        } catch (System.Exception ex) {
            Internals.Log?.Error(ex, "SingleFileUpdate: the update could not be applied");
        }
        return true;
    }

    /// <summary>
    /// <see langword="true"/> when the new file is in place, see <see cref="Parse"/> for the arguments it accepts.
    /// </summary>
    public static bool RunAsUpdater(Request request)
    {
        if (request == null) {
            throw new ArgumentNullException(nameof(request));
        }
        // The source is the running executable itself, which is the downloaded file started by
        // StartUpdater.
        var source = MelsaRa.Shared.Lib.Base.Config.Product.ExecutablePath;
        if (string.IsNullOrWhiteSpace(source) || !File.Exists(source)) {
            Internals.Log?.Error("SingleFileUpdate: the running executable could not be determined");
            return false;
        }
        // The target is usually locked while the caller runs, so the copy only starts after it has
        // exited or the wait has timed out.
        WaitForCaller(request.ProcessID);
        if (!Exchange(source, request.TargetPath)) {
            return false;
        }
        Internals.Log?.Info("SingleFileUpdate: {0} has been replaced", request.TargetPath);
        if (request.Restart) {
            // A restart only goes through the shell when the helper was elevated just for the
            // copy; if it was not elevated, Unelevate has no effect.
            Start(request.TargetPath, request.Unelevate && IsElevated);
        }
        return true;
    }

    /// <summary>
    /// <see langword="true"/> when the helper has been started.
    /// </summary>
    internal static bool StartUpdater(string downloadedExecutable, string targetExecutable, bool restartAfterwards)
    {
        if (string.IsNullOrWhiteSpace(downloadedExecutable) || !File.Exists(downloadedExecutable)) {
            Internals.Log?.Error("SingleFileUpdate: the downloaded file is missing");
            return false;
        }
        var target = string.IsNullOrWhiteSpace(targetExecutable) ? MelsaRa.Shared.Lib.Base.Config.Product.ExecutablePath : targetExecutable;
        if (string.IsNullOrWhiteSpace(target)) {
            Internals.Log?.Error("SingleFileUpdate: the executable to be replaced could not be determined");
            return false;
        }
        // Copying a file over itself would fail or destroy it, so identical paths are refused; the
        // comparison ignores case.
        if (string.Equals(Path.GetFullPath(downloadedExecutable), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) {
            Internals.Log?.Error("SingleFileUpdate: source and target are the same file");
            return false;
        }
        // The helper is what must actually replace the file: if this process cannot do it itself, ask for elevation straight away.
        var needsElevation = !CanReplace(target);
        // Arguments left null are dropped by the filter, so only the switches that apply are
        // passed.
        var arguments = string.Join(" ", new[] {
            Quote(ParameterApplyUpdate + target
                ),
            ParameterProcessID + Environment.ProcessId.ToString(CultureInfo.InvariantCulture), restartAfterwards ? ParameterRestart : null, needsElevation ? ParameterUnelevate : null,
        }.Where(argument => !string.IsNullOrEmpty(argument)));
        var startInfo = new ProcessStartInfo(downloadedExecutable, arguments) {
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(downloadedExecutable) ?? string.Empty,
        };
        if (needsElevation) {
            // The runas verb asks for elevation and needs UseShellExecute, which is set above; if
            // the prompt is declined, Start throws and false is returned.
            startInfo.Verb = "runas";
        }
        try {
            var started = System.Diagnostics.Process.Start(startInfo) != null;
            if (started) {
                Internals.Log?.Info("SingleFileUpdate: the update helper has been started (elevated: {0})", needsElevation);
            }
            return started;
        } catch (System.Exception ex) {
            // A declined elevation prompt also ends up here, which is why it is logged as Info and
            // not as Error.
            Internals.Log?.Info("SingleFileUpdate: the update helper could not be started: {0}", ex.Message);
            return false;
        }
    }

    /// <summary>
    /// The leftovers of an earlier exchange and the files in the staging directory.
    /// </summary>
    /// <remarks>
    /// Meant for a later start: by then the caller that made the exchange has exited, so nothing is open any more.
    /// Files that cannot be deleted are left where they are.
    /// </remarks>
    public static void CleanUpAfterUpdate(string targetExecutable = null, string stagingDirectory = null)
    {
        var target = string.IsNullOrWhiteSpace(targetExecutable) ? MelsaRa.Shared.Lib.Base.Config.Product.ExecutablePath : targetExecutable;
        try {
            var directory = Path.GetDirectoryName(target);
            var name = Path.GetFileName(target);
            if (!string.IsNullOrEmpty(directory) && !string.IsNullOrEmpty(name) && Directory.Exists(directory)) {
                // The wildcard also catches numbered leftovers such as the suffix followed by
                // ".3".
                foreach (var leftover in Directory.GetFiles(directory, name + PreviousVersionSuffix + "*")) {
                    TryDelete(leftover);
                }
            }
        } catch (System.Exception ex) {
            Internals.Log?.Debug(ex);
        }
        try {
            if (!string.IsNullOrWhiteSpace(stagingDirectory) && Directory.Exists(stagingDirectory)) {
                foreach (var staged in Directory.GetFiles(stagingDirectory)) {
                    TryDelete(staged);
                }
            }
        } catch (System.Exception ex) {
            Internals.Log?.Debug(ex);
        }
    }

    /// <summary>
    /// Whether a file can be created in the directory of <paramref name="executablePath"/>; when not,
    /// <see cref="StartUpdater"/> asks for elevation and passes <see cref="ParameterUnelevate"/>.
    /// </summary>
    public static bool CanReplace(string executablePath)
    {
        try {
            var directory = Path.GetDirectoryName(executablePath);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) {
                return false;
            }
            // A random file name with DeleteOnClose tests write access without leaving anything
            // behind; CreateNew never touches an existing file.
            using (new FileStream(Path.Combine(directory, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) {
            }
            return true;
        } catch (System.Exception) {
            return false;
        }
    }

    private static void WaitForCaller(int processID) {
        // Zero, the default when no id was passed, and negative ids mean there is nothing to wait
        // for.
        if (processID <= 0) {
            return;
        }
        try {
            // GetProcessById throws ArgumentException when no process has that id, which is caught
            // below.
            using var caller = Process.GetProcessById(processID);
            if (!caller.WaitForExit(WaitForCallerTimeoutMs)) {
                Internals.Log?.Warning("SingleFileUpdate: process {0} is still running after {1} ms; trying the exchange anyway", processID, WaitForCallerTimeoutMs);
            }
        } catch (ArgumentException) {
            // Already gone or never existed.
        } catch (System.Exception ex) {
            Internals.Log?.Debug(ex);
        }
    }

    /// <summary>
    /// Copies <paramref name="source"/> over <paramref name="target"/>, retrying; from the fourth attempt on the
    /// target is moved aside once, see <see cref="TryMoveAside"/>.
    /// </summary>
    private static bool Exchange(string source, string target)
    {
        System.Exception lastFailure = null;
        var shoved = false;
        for (var attempt = 1; attempt <= ExchangeAttempts; attempt++) {
            try {
                File.Copy(source, target, true);
                return true;
            } catch (System.Exception ex) {
                lastFailure = ex;
            }
            // Plain copies are tried first, because the lock may go away on its own. From the
            // fourth failed attempt a running executable, which can often be renamed but not
            // overwritten, is moved aside once. Later attempts copy to the freed name.
            if (!shoved && attempt >= 4) {
                shoved = TryMoveAside(target);
            }
            Thread.Sleep(ExchangeRetryDelayMs);
        }
        if (lastFailure != null) {
            Internals.Log?.Error(lastFailure, "SingleFileUpdate: {0} could not be replaced", target);
        } else {
            Internals.Log?.Error("SingleFileUpdate: {0} could not be replaced", target);
        }
        return false;
    }

    /// <summary>
    /// Renames the target to a free name with <see cref="PreviousVersionSuffix"/>, so its own name is free again.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when the target has been moved aside.
    /// </returns>
    private static bool TryMoveAside(string target) {
        try {
            // Up to ten names, the plain suffix and then .1 to .9. A name held by an undeletable
            // file is skipped. If all ten are taken, the target stays where it is.
            for (var number = 0; number < 10; number++) {
                var aside = number == 0 ? target + PreviousVersionSuffix : target + PreviousVersionSuffix + "." + number.ToString(CultureInfo.InvariantCulture);
                if (File.Exists(aside) && !TryDelete(aside)) {
                    continue;
                }
                File.Move(target, aside);
                return true;
            }
        } catch (System.Exception ex) {
            Internals.Log?.Debug(ex);
        }
        return false;
    }

    private static bool TryDelete(string path) {
        try {
            File.Delete(path);
            return true;
        } catch (System.Exception) {
            return false;
        }
    }

    /// <remarks>
    /// With <paramref name="viaShell"/> the program is started through <c>explorer.exe</c>, so it does not inherit
    /// an elevation that was only needed for the copy.
    /// </remarks>
    private static bool Start(string path, bool viaShell)
    {
        try {
            if (viaShell) {
                // Explorer starts the file in the user's unelevated session, not under the
                // elevated token of this process.
                System.Diagnostics.Process.Start(new ProcessStartInfo("explorer.exe", Quote(path)) { UseShellExecute = false });
            } else {
                System.Diagnostics.Process.Start(new ProcessStartInfo(path) {
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(path
                        ) ?? string.Empty,
                });
            }
            return true;
        } catch (System.Exception ex) {
            Internals.Log?.Error(ex, "SingleFileUpdate: {0} could not be started again", path);
            return false;
        }
    }

    private static bool IsElevated
    {
        get
        {
            try {
                using var identity = WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            } catch (System.Exception) {
                return false;
            }
        }
    }

    /// <summary>
    /// Only wraps the value in quotes; a quote inside the value is not escaped.
    /// </summary>
    private static string Quote(string value) => "\"" + value + "\"";

    public sealed class Request
    {
        public string TargetPath { get; set; } = string.Empty;
        public int ProcessID { get; set; }
        public bool Restart { get; set; }
        public bool Unelevate { get; set; }
    }
}
