namespace MelsaRa.Shared.Lib.Base
{
    /// <summary>
    /// Managed mirror of the Win32 CopyFileEx progress routine: FileOps.Copy calls the callback
    /// after each chunk and acts on the returned action.
    /// </summary>
    public static class NativeMethodsPublic
    {
        /// <summary>Same values as PROGRESS_CONTINUE, PROGRESS_CANCEL, PROGRESS_STOP, PROGRESS_QUIET.</summary>
        public enum CopyFileCallbackAction
        {
            Continue = 0,
            Cancel = 1,
            Stop = 2,
            Quiet = 3
        }

        /// <summary>Progress of one file copy; source, destination and state may be null.</summary>
        public delegate CopyFileCallbackAction CopyFileCallback(FileInfo? source, FileInfo? destination, object? state, long totalFileSize, long totalBytesTransferred);
    }
}
