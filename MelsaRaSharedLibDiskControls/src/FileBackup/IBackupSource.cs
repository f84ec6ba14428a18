using System.Windows.Media;

namespace MelsaRa.Shared.Lib.DiskControls.FileBackup
{
    /// <summary>One row of the <see cref="BackupSourcePicker"/>: a folder, file or group of folders to back up.</summary>
    public interface IBackupSource
    {
        string DisplayPath { get; }
        string SourcePath { get; }
        ImageSource Icon { get; }

        /// <summary>Tri-state: null when only part of a group is selected.</summary>
        bool? Selected { get; set; }

        long? FilesCount { get; }
        long? FilesLength { get; }
        bool IsScanRunning { get; }
        bool IsCommon { get; }
        bool IsOneDrive { get; }
        bool CanRemove { get; }
        bool IsExclusiveChoice { get; }
        string SortKey { get; }
    }

    public enum BackupSourceViewMode
    {
        List,
        Grouped,
    }

    public class BackupSourceEventArgs : System.EventArgs
    {
        public BackupSourceEventArgs(IBackupSource source)
        {
            Source = source;
        }

        public IBackupSource Source { get; }
    }
}
