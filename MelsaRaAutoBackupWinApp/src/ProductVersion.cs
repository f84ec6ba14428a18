using System;
using System.Reflection;
using MelsaRa.AutoBackup.WinApp.Properties;

namespace MelsaRa.AutoBackup.WinApp;

public static class ProductVersion
{
    /// <summary>
    /// Versionsstring, z. B. "2.4.10"
    /// </summary>
    public static string VersionString
    {
        get
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
        }
    }
    /// <summary>
    /// Builds a link from a numeric ID, with the current version string added as the query
    /// parameter v.
    /// </summary>
    private static string GetURI(int goID) => $"https://go.vendor.example/{goID}?v={VersionString}";

    public static string VersionStringComplete
        => string.Format(Resources.About_Version, VersionString); /// Version 2.4.10

    public static string Company
    {
        get
        {
            var attributes = Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            return attributes.Length > 0 ? ((AssemblyCompanyAttribute)attributes[0]).Company : "";
        }
    }

    private static string _ProductName;
    public static string ProductName
    {
        get
        {
            // After the first read the lookup is skipped, even when the attribute is missing,
            // because the fallback value is "" and not null.
            if (_ProductName == null)
            {
                var productAttributes = Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                _ProductName = productAttributes.Length > 0 ? ((AssemblyProductAttribute)productAttributes[0]).Product : "";
            }
            return _ProductName;
        }
    }

    private static string _Copyright;
    public static string Copyright
    {
        get
        {
            if (_Copyright == null)
            {
                var copyrightAttributes = Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
                _Copyright = copyrightAttributes.Length > 0 ? ((AssemblyCopyrightAttribute)copyrightAttributes[0]).Copyright : "";
                // The "(c)" in the attribute is changed to the © sign before the value is cached,
                // so the replacement runs only on the first read.
                _Copyright = _Copyright.Replace("(c)", "©");
            }
            return _Copyright;
        }
    }

    /// <summary>
    /// Produces the same major.minor.build string as VersionString.
    /// </summary>
    public static string GetVersionString()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
    }
}
