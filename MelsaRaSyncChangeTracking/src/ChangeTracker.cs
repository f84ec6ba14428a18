using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MelsaRa.Sync.ChangeTracking
{
    /// <summary>
    /// The baseline of one folder pair: the state of each replica ("left", "right") as committed
    /// after the last run, kept in one file. Compares a new snapshot with that state.
    /// </summary>
    public sealed class ChangeTracker : IDisposable
    {
        private readonly string _baselineDbPath;
        private readonly ChangeTrackerOptions _options;
        private readonly BaselineFile _baseline;

        public ChangeTracker(string baselineDbPath, ChangeTrackerOptions options)
        {
            _baselineDbPath = baselineDbPath ?? throw new ArgumentNullException(nameof(baselineDbPath));
            _options = options ?? new ChangeTrackerOptions();
            _baseline = Load(baselineDbPath);
        }

        /// <summary>
        /// Changes of <paramref name="current"/> against the committed state of the replica. Nothing
        /// is recorded; <see cref="CommitState"/> does that once the run is done.
        /// </summary>
        public ReplicaChanges DetectChanges(string replicaId, FolderSnapshot current)
        {
            var stored = new Dictionary<string, TrackedFile>(StringComparer.Ordinal);
            foreach (TrackedFile file in StoredFiles(replicaId))
                stored[FolderSnapshot.KeyOf(file.RelativePath)] = file;
            return new ReplicaChanges(stored.Count > 0, MoveMatcher.Classify(stored, current, _options));
        }

        /// <summary>Replaces the committed state of the replica with <paramref name="state"/>.</summary>
        public void CommitState(string replicaId, FolderSnapshot state)
        {
            _baseline.Replicas[replicaId] = state.Files.Select(StoredEntry.From).ToList();
            Save();
        }

        /// <summary>
        /// The committed state of the replica under <paramref name="root"/>; null when nothing is
        /// recorded for it (a first run, or after the state was committed empty).
        /// </summary>
        public FolderSnapshot TryGetCommittedState(string replicaId, string root)
        {
            List<TrackedFile> files = StoredFiles(replicaId).ToList();
            return files.Count == 0 ? null : new FolderSnapshot(root, files);
        }

        /// <summary>True when the replica has recorded entries.</summary>
        public bool HasHistory(string replicaId)
            => _baseline.Replicas.TryGetValue(replicaId, out var entries) && entries.Count > 0;

        /// <summary>Adds or replaces single entries of the committed state, leaving the others as they are.</summary>
        public void UpdateEntries(string replicaId, IEnumerable<TrackedFile> entries)
        {
            var byKey = new Dictionary<string, StoredEntry>(StringComparer.Ordinal);
            foreach (StoredEntry stored in _baseline.Replicas.TryGetValue(replicaId, out var list) ? list : new List<StoredEntry>())
                byKey[FolderSnapshot.KeyOf(stored.Path)] = stored;
            foreach (TrackedFile file in entries)
                byKey[FolderSnapshot.KeyOf(file.RelativePath)] = StoredEntry.From(file);
            _baseline.Replicas[replicaId] = byKey.Values.ToList();
            Save();
        }

        /// <summary>Every change is written when made, so there is nothing left to flush.</summary>
        public void Dispose()
        {
        }

        private IEnumerable<TrackedFile> StoredFiles(string replicaId)
            => _baseline.Replicas.TryGetValue(replicaId, out var entries) ? entries.Select(e => e.ToTrackedFile()) : Enumerable.Empty<TrackedFile>();

        private static BaselineFile Load(string path)
        {
            if (!File.Exists(path)) return new BaselineFile();
            try
            {
                using FileStream stream = File.OpenRead(path);
                return JsonSerializer.Deserialize<BaselineFile>(stream) ?? new BaselineFile();
            }
            catch (JsonException)
            {
                // An unreadable baseline counts as none: the next run is then a first run, which
                // only adds files and deletes nothing.
                return new BaselineFile();
            }
        }

        private void Save()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_baselineDbPath));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            // Written beside it first, so a crash never leaves a half-written baseline.
            string temp = _baselineDbPath + ".tmp";
            using (FileStream stream = File.Create(temp))
                JsonSerializer.Serialize(stream, _baseline);
            File.Move(temp, _baselineDbPath, true);
        }

        private sealed class BaselineFile
        {
            public Dictionary<string, List<StoredEntry>> Replicas { get; set; } = new(StringComparer.Ordinal);
        }

        private sealed class StoredEntry
        {
            public string Path { get; set; }
            public bool IsFolder { get; set; }
            public long Length { get; set; }
            public DateTime LastWriteTimeUtc { get; set; }
            public string ContentHash { get; set; }
            public ulong? VolumeSerial { get; set; }
            public ulong? FileIndex { get; set; }

            public static StoredEntry From(TrackedFile file) => new()
            {
                Path = file.RelativePath,
                IsFolder = file.IsFolder,
                Length = file.Length,
                LastWriteTimeUtc = file.LastWriteTimeUtc,
                ContentHash = file.ContentHash,
                VolumeSerial = file.Identity?.VolumeSerial,
                FileIndex = file.Identity?.FileIndex,
            };

            public TrackedFile ToTrackedFile() => new(Path, IsFolder, Length, LastWriteTimeUtc)
            {
                ContentHash = ContentHash,
                Identity = FileIndex is ulong index ? new FileIdentity(VolumeSerial ?? 0, index) : null,
            };
        }
    }
}
