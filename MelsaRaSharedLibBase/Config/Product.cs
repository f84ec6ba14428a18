using System.Reflection;

namespace MelsaRa.Shared.Lib.Base.Config
{
    /// <summary>Facts about the running product: where its executable is and its version.</summary>
    public static class Product
    {
        /// <summary>
        /// Path of the running executable; for a single-file bundle this is the bundle itself.
        /// </summary>
        public static string? ExecutablePath => Environment.ProcessPath;

        private static Version Version =>
            (Assembly.GetEntryAssembly() ?? typeof(Product).Assembly).GetName().Version ?? new Version(0, 0, 0, 0);

        /// <summary>Full version, e.g. "3.1.4.2".</summary>
        public static string VersionString => Version.ToString();

        /// <summary>Version without the revision part, e.g. "3.1.4".</summary>
        public static string VersionWithoutRevision => Version.ToString(3);
    }
}
