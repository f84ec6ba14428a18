using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Logging = MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// Rebuilds the index of an obfuscated backup from the stored files themselves: every blob
    /// carries its logical path in its encrypted metadata block, and its size, time and content MAC in
    /// its header.
    /// </summary>
    public static class ArchiveIndexRebuilder
    {
        public sealed class RebuildResult
        {
            public ArchiveIndex Index { get; init; } = new();

            /// <summary>Stored files taken back into the index.</summary>
            public int Recovered { get; init; }

            /// <summary>Stored files that did not open with the vault or name no path.</summary>
            public int Unreadable { get; init; }

            /// <summary>The rebuild was stopped before every stored file was read.</summary>
            public bool Cancelled { get; init; }
        }

        /// <summary>True when the data folder of the backup holds at least one stored file.</summary>
        public static bool HasStoredFiles(string root)
        {
            try
            {
                string data = ObfuscatedArchive.DataRootIn(root);
                return Directory.Exists(data)
                    && Directory.EnumerateFiles(data, "*" + VaultFormat.FileSuffix, SearchOption.AllDirectories).Any();
            }
            catch (Exception ex)
            {
                Logging.Internals.Log?.Debug("Looking for stored files in '{0}' failed: {1}", root, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads every stored file. Of several files for one path, the newest source time is the current
        /// state; each older one is stamped with the source time of the version that followed it.
        /// </summary>
        public static RebuildResult Rebuild(string root, Vault vault, string? pairId = null, IProgress<int>? progress = null, Func<bool>? cancel = null)
        {
            var index = new ArchiveIndex { PairId = pairId ?? vault?.PairId ?? string.Empty };
            string data = ObfuscatedArchive.DataRootIn(root);
            int recovered = 0, unreadable = 0, seen = 0;
            bool cancelled = false;
            var found = new List<ArchiveIndexEntry>();

            IEnumerable<string> blobs = Directory.Exists(data)
                ? Directory.EnumerateFiles(data, "*" + VaultFormat.FileSuffix, SearchOption.AllDirectories)
                : Array.Empty<string>();
            foreach (string blob in blobs)
            {
                if (cancel?.Invoke() == true)
                {
                    cancelled = true;
                    break;
                }

                try
                {
                    using var stream = new FileStream(blob, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var reader = new DecryptingStream(stream, vault!, leaveOpen: true);
                    if (reader.Metadata == null || string.IsNullOrEmpty(reader.Metadata.RelativePath))
                    {
                        unreadable++;
                    }
                    else
                    {
                        byte[] mac = reader.Header.ContentMac;
                        found.Add(new ArchiveIndexEntry
                        {
                            Path = reader.Metadata.RelativePath,
                            Blob = Path.GetRelativePath(data, blob),
                            Size = reader.Header.PlainLength,
                            SourceLastWriteUtc = reader.Header.SourceLastWriteUtc,
                            ContentMac = mac.Length == 0 ? string.Empty : Convert.ToBase64String(mac),
                        });
                        recovered++;
                    }
                }
                catch (Exception ex)
                {
                    unreadable++;
                    Logging.Internals.Log?.Debug("The stored file '{0}' could not be read: {1}", blob, ex.Message);
                }

                progress?.Report(++seen);
            }

            foreach (var group in found.GroupBy(e => ArchiveIndex.Normalise(e.Path)))
            {
                ArchiveIndexEntry? newer = null;
                foreach (ArchiveIndexEntry entry in group.OrderByDescending(e => e.SourceLastWriteUtc))
                {
                    if (newer != null)
                        entry.Stamp = newer.SourceLastWriteUtc.ToLocalTime();
                    index.Add(entry);
                    newer = entry;
                }
            }

            Logging.Internals.Log?.Info("Rebuilt the index of '{0}': {1} stored file(s) recovered, {2} unreadable{3}", root, recovered, unreadable, cancelled ? ", cancelled" : "");
            return new RebuildResult { Index = index, Recovered = recovered, Unreadable = unreadable, Cancelled = cancelled };
        }
    }
}
