using System.Diagnostics;

namespace MelsaRa.Shared.Lib.Base.Online
{
    public static class Browser
    {
        /// <summary>Opens the address in the user's default browser; failures are ignored.</summary>
        public static void OpenURI(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                return;
            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception ex)
            {
                Logging.Internals.Log?.Error("Could not open the address " + uri, ex);
            }
        }
    }
}
