namespace MelsaRa.Shared.Lib.Install;

/// <summary>
/// Progress reporting of a package download (see <see cref="ToolManifestClient.DownloadPackageAsync"/>).
/// </summary>
public static class Download
{
    /// <summary>State of the download a report is about.</summary>
    public enum ResultEnum
    {
        Running,
        Success,
        Cancelled,
        Error,
    }

    /// <summary>
    /// One report: the state, the total and the bytes done so far; -1 for both when no transfer is
    /// reported (e.g. the final Success, Cancelled or Error report).
    /// </summary>
    public sealed class Progress
    {
        public Progress(ResultEnum result, long total, long done)
        {
            Result = result;
            Total = total;
            Done = done;
        }

        public ResultEnum Result { get; }

        public long Total { get; }

        public long Done { get; }
    }
}
