using System.Collections.Generic;

namespace MelsaRa.Shared.Lib.DiskControls.BackupDestination
{
    /// <summary>Storage of the configured destinations; the list order is the priority order.</summary>
    public interface IBackupDestinationService
    {
        List<BackupDestination> GetAll();
        void Add(BackupDestination destination);
        void Update(BackupDestination destination);
        void Remove(string id);
        void SetPrimary(string id);
        void MovePriority(string id, int direction);
        void SaveChanges();
    }

    /// <summary>What the destination dialogs need from the application: pickers, drives, credentials, shares.</summary>
    public interface IBackupDestinationEnvironment
    {
        string BrowseForFolder(string initialPath);
        IReadOnlyList<DestinationDriveCandidate> GetDriveCandidates();
        IReadOnlyList<RemovableDrive> GetRemovableDrives();
        bool TryGetCredential(string credentialKey, out string username, out string password);
        void SaveCredential(string credentialKey, string username, string password);
        bool ConnectNetworkShare(string uncShareRoot, string username, string password);
        bool IsNetworkShareAccessible(string uncShareRoot);
    }

    public enum DestinationDriveKind
    {
        Local,
        Removable,
        Network,
    }

    public class DestinationDriveCandidate
    {
        public DestinationDriveCandidate(string label, string root, DestinationDriveKind kind, long freeBytes, long totalBytes, bool isSourceDrive)
        {
            Label = label;
            Root = root;
            Kind = kind;
            FreeBytes = freeBytes;
            TotalBytes = totalBytes;
            IsSourceDrive = isSourceDrive;
        }

        public string Label { get; }
        public string Root { get; }
        public DestinationDriveKind Kind { get; }
        public long FreeBytes { get; }
        public long TotalBytes { get; }
        public bool IsSourceDrive { get; }
    }

    public class RemovableDrive
    {
        public RemovableDrive(string label, string root)
        {
            Label = label;
            Root = root;
        }

        public string Label { get; }
        public string Root { get; }
    }
}
