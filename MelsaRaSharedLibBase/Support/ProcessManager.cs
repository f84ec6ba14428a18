using System.ComponentModel;
using System.Diagnostics;

namespace MelsaRa.Shared.Lib.Base.Support
{
    public static class ProcessManager
    {
        public class Parameters
        {
            /// <summary>Start elevated (Windows UAC prompt).</summary>
            public bool RunAsAdmin { get; set; }
            public string[] Args { get; set; } = Array.Empty<string>();
        }

        /// <summary>Starts the program; null when the elevation prompt was declined.</summary>
        public static Process? StartProcess(string exe, Parameters parameters)
        {
            var startInfo = new ProcessStartInfo(exe) { UseShellExecute = true };
            foreach (var arg in parameters?.Args ?? Array.Empty<string>())
                startInfo.ArgumentList.Add(arg);
            if (parameters?.RunAsAdmin == true && OperatingSystem.IsWindows())
                startInfo.Verb = "runas";
            try
            {
                return Process.Start(startInfo);
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
            {
                // ERROR_CANCELLED: the user declined the UAC prompt.
                return null;
            }
        }
    }
}
