using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.WinApp.Logic;

/// <summary>
/// Starts other processes, optionally elevated.
/// </summary>
public static class ProcessManager
{
    public sealed class Parameters
    {
        /// <summary>Start the process elevated (UAC prompt).</summary>
        public bool RunAsAdmin { get; set; }

        /// <summary>The command line arguments, each quoted as needed.</summary>
        public string[] Args { get; set; } = Array.Empty<string>();
    }

    /// <summary>
    /// Starts <paramref name="path"/>. Returns the process, or null when it could not be started
    /// (including a declined elevation prompt).
    /// </summary>
    public static Process? StartProcess(string path, Parameters? parameters = null)
    {
        parameters ??= new Parameters();
        var info = new ProcessStartInfo(path)
        {
            UseShellExecute = true,
            Arguments = string.Join(" ", (parameters.Args ?? Array.Empty<string>())
                .Where(a => !string.IsNullOrEmpty(a))
                .Select(a => a.Contains(' ') && !a.StartsWith('"') ? "\"" + a + "\"" : a)),
        };
        if (parameters.RunAsAdmin)
            info.Verb = "runas";

        try
        {
            return Process.Start(info);
        }
        catch (Win32Exception ex)
        {
            // ERROR_CANCELLED (1223): the elevation prompt was declined.
            Internals.Log?.Info("Starting '{0}' failed: {1}", path, ex.Message);
            return null;
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Starting '" + path + "' failed", ex);
            return null;
        }
    }
}
