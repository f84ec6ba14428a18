// Stand-in for the live update settings (MelsaRa.License.LiveUpdateLib.Logic.LiveUpdateInfo), which can't be had.
// ProductImage is typed object so this library stays usable from the net10.0 engine without WPF.
using MelsaRa.License.SharedLib.Data;

namespace MelsaRa.License.LiveUpdateLib.Logic;

public class LiveUpdateInfo
{
    public enum DownloadRequestEnum
    {
        BeginOfDownload,
        EndOfDownload,
        RequestExitApplication,
    }

    public enum InstallModeEnum
    {
        CommandLine,
    }

    public Action<DownloadRequestEnum>? DownloadRequestCallback { get; set; }

    public Action? SaveSettingsCallback { get; set; }

    public Func<OOUpdateInformationV2?>? GetUpdateInformationV2Callback { get; set; }

    public Action<string>? MoreInfoURICallback { get; set; }

    public UpdateCheck UpdateCheck { get; set; } = new();

    public object? ProductImage { get; set; }

    public string ProductName { get; set; } = "";

    public string ProductVersion { get; set; } = "";

    public string DownloadPath { get; set; } = "";

    public InstallModeEnum InstallMode { get; set; }

    public string TargetExecutablePath { get; set; } = "";

    public bool AllowInstallAfterExit { get; set; }
}
