/*
 * Turns a stored map of tracked files and a fresh folder snapshot into a list of change entries.
 * Classify pairs paths by exact ordinal key: a path on both sides becomes Modified when
 * SameContent fails, and a path on only one side is collected as a deleted or created candidate.
 * When move detection is enabled and the stored map is not empty, DetectMoves pairs candidates
 * first by file identity and then by length plus content hash. It emits Moved entries for those
 * pairs and removes them from both candidate lists. Whatever remains is emitted as Deleted, then
 * Created, after any Modified and Moved entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MelsaRa.Sync.ChangeTracking
{
    internal static class MoveMatcher
    {
        /// <summary>
        /// Allowed timestamp gap when no hashes are available; for example 12:00:00 and 12:00:01.5
        /// differ by 1.5 seconds and count as the same content.
        /// </summary>
        private const double MtimeToleranceSeconds = 2;

        public static List<ChangeEntry> Classify(Dictionary<string, TrackedFile> stored, FolderSnapshot current, ChangeTrackerOptions options)
        {
            var entries = new List<ChangeEntry>();
            var deleted = new List<(string Key, TrackedFile File)>();
            var created = new List<(string Key, TrackedFile File)>();

            // Ordinal union, so paths differing only in letter case are distinct keys, and each
            // key is visited once.
            var allKeys = new HashSet<string>(stored.Keys, StringComparer.Ordinal);
            allKeys.UnionWith(current.ByKey.Keys);

            foreach (var key in allKeys)
            {
                stored.TryGetValue(key, out var oldFile);
                current.ByKey.TryGetValue(key, out var newFile);

                // Present on both sides: matching content adds no entry at all, so Unchanged is
                // never emitted here.
                if (oldFile != null && newFile != null)
                {
                    if (!SameContent(oldFile, newFile))
                        entries.Add(new ChangeEntry { Kind = ChangeKind.Modified, RelativePath = newFile.RelativePath, IsFolder = newFile.IsFolder, Length = newFile.Length });
                    continue;
                }
                if (newFile != null) { created.Add((key, newFile)); continue; }
                if (oldFile != null) { deleted.Add((key, oldFile)); continue; }
            }

            // An empty stored map means a first scan, where every file is new and nothing can have
            // moved.
            var isIncremental = stored.Count > 0;
            if (options.DetectMoves && isIncremental && deleted.Count > 0 && created.Count > 0)
                DetectMoves(deleted, created, current, options, entries);

            // Runs after DetectMoves has removed the paired items, so a moved file is not also
            // reported as deleted or created.
            foreach (var d in deleted)
                if (d.File != null) entries.Add(new ChangeEntry { Kind = ChangeKind.Deleted, RelativePath = d.File.RelativePath, IsFolder = d.File.IsFolder, Length = d.File.Length });
            foreach (var c in created)
                if (c.File != null) entries.Add(new ChangeEntry { Kind = ChangeKind.Created, RelativePath = c.File.RelativePath, IsFolder = c.File.IsFolder, Length = c.File.Length });

            return entries;
        }

        private static void DetectMoves(List<(string Key, TrackedFile File)> deleted, List<(string Key, TrackedFile File)> created, FolderSnapshot current, ChangeTrackerOptions options, List<ChangeEntry> entries)
        {
            // Copies to arrays so matches can be flagged by index in the parallel used arrays; the
            // input lists are rebuilt from these at the end.
            var deletedArr = deleted.ToArray();
            var createdArr = created.ToArray();

            var deletedUsed = new bool[deletedArr.Length];
            var createdUsed = new bool[createdArr.Length];

            // Several created files may share one identity, so each valid identity maps to a list
            // of indexes; invalid identities are left out.
            var createdById = new Dictionary<FileIdentity, List<int>>();
            for (int i = 0; i < createdArr.Length; i++)
            {
                var identity = createdArr[i].File.Identity;
                if (identity is { IsValid: true } id)
                {
                    if (!createdById.TryGetValue(id, out var idx)) { idx = new List<int>(); createdById[id] = idx; }
                    idx.Add(i);
                }
            }
            var deletedById = new Dictionary<FileIdentity, List<int>>();
            for (int i = 0; i < deletedArr.Length; i++)
            {
                var identity = deletedArr[i].File.Identity;
                if (identity is { IsValid: true } id)
                {
                    if (!deletedById.TryGetValue(id, out var idx)) { idx = new List<int>(); deletedById[id] = idx; }
                    idx.Add(i);
                }
            }
            foreach (var idEntry in deletedById)
            {
                // Pairs only when the identity occurs exactly once on each side, so one deleted
                // and two created files with the same identity stay unpaired. SameContent must
                // also agree, so a reused identity with different content is not taken as a move.
                if (idEntry.Value.Count == 1 && createdById.TryGetValue(idEntry.Key, out var cands) && cands.Count == 1)
                {
                    int d = idEntry.Value[0];
                    int c = cands[0];
                    if (SameContent(deletedArr[d].File, createdArr[c].File))
                    {
                        PromoteMove(deletedArr[d].File, createdArr[c].File, entries);
                        deletedUsed[d] = true;
                        createdUsed[c] = true;
                    }
                }
            }

            // Step 2: content-hash fallback
            if (options.UseContentHashFallback)
            {
                var deletedByHash = new Dictionary<string, List<int>>(StringComparer.Ordinal);
                for (int i = 0; i < deletedArr.Length; i++)
                {
                    if (deletedUsed[i]) continue;
                    var f = deletedArr[i].File;
                    var hash = f.ContentHash;
                    if (string.IsNullOrEmpty(hash)) continue;
                    // Key is the length, a colon and the hash; only deleted files already holding
                    // a hash take part, since none is computed for them.
                    var key = f.Length.ToString() + ":" + hash;
                    if (!deletedByHash.TryGetValue(key, out var idx)) { idx = new List<int>(); deletedByHash[key] = idx; }
                    idx.Add(i);
                }

                if (deletedByHash.Count > 0)
                {
                    // Lengths of the hashed deleted files, parsed back from the key prefix, let
                    // created files of any other length skip hashing.
                    var sizeSet = new HashSet<long>(deletedByHash.Keys.Select(k => long.Parse(k[..k.IndexOf(':')], CultureInfo.InvariantCulture)));
                    var createdByHash = new Dictionary<string, List<int>>(StringComparer.Ordinal);
                    for (int i = 0; i < createdArr.Length; i++)
                    {
                        if (createdUsed[i]) continue;
                        var f = createdArr[i].File;
                        long size = f.Length;
                        if (!sizeSet.Contains(size)) continue;
                        // A hash is read from disk only when missing and the length could match,
                        // then written back onto the created TrackedFile.
                        string hash = f.ContentHash ?? TryComputeHash(current.Root, f.RelativePath);
                        if (string.IsNullOrEmpty(hash)) continue;
                        f.ContentHash = hash;
                        var key = size.ToString() + ":" + hash;
                        if (!createdByHash.TryGetValue(key, out var idx)) { idx = new List<int>(); createdByHash[key] = idx; }
                        idx.Add(i);
                    }

                    foreach (var entry in deletedByHash)
                    {
                        // As with identities, a key must occur exactly once on each side; several
                        // copies of the same content stay plain deletes and creates.
                        if (entry.Value.Count == 1 && createdByHash.TryGetValue(entry.Key, out var cands) && cands.Count == 1)
                        {
                            int d = entry.Value[0];
                            int c = cands[0];
                            // Guards that neither index is already paired before marking both.
                            if (!deletedUsed[d] && !createdUsed[c])
                            {
                                PromoteMove(deletedArr[d].File, createdArr[c].File, entries);
                                deletedUsed[d] = true;
                                createdUsed[c] = true;
                            }
                        }
                    }
                }
            }

            // Filter out matched entries in place
            deleted.Clear();
            // Rewrites the caller's lists with unpaired items only, in their original order.
            for (int i = 0; i < deletedArr.Length; i++)
                if (!deletedUsed[i])
                    deleted.Add(deletedArr[i]);
            created.Clear();
            for (int i = 0; i < createdArr.Length; i++)
                if (!createdUsed[i])
                    created.Add(createdArr[i]);
        }

        /// <summary>
        /// A move is reported at its new path, with the old path in MoveFromRelativePath and the
        /// length and folder flag taken from the new file.
        /// </summary>
        private static void PromoteMove(TrackedFile from, TrackedFile to, List<ChangeEntry> entries)
        {
            entries.Add(new ChangeEntry
            {
                Kind = ChangeKind.Moved,
                RelativePath = to.RelativePath,
                MoveFromRelativePath = from.RelativePath,
                IsFolder = to.IsFolder,
                Length = to.Length
            });
        }

        /// <summary>
        /// Equality test shared by same-path checks and both move-matching steps.
        /// </summary>
        private static bool SameContent(TrackedFile a, TrackedFile b)
        {
            if (a.IsFolder != b.IsFolder) return false;
            if (a.IsFolder) return true;               // folders: name only is enough
            if (a.Length != b.Length) return false;
            // Hashes decide only when both are present, compared ignoring case.
            if (!string.IsNullOrEmpty(a.ContentHash) && !string.IsNullOrEmpty(b.ContentHash))
                return string.Equals(a.ContentHash, b.ContentHash, StringComparison.OrdinalIgnoreCase);
            // Otherwise equal lengths plus timestamps no more than MtimeToleranceSeconds apart
            // count as the same content.
            return Math.Abs((a.LastWriteTimeUtc - b.LastWriteTimeUtc).TotalSeconds) <= MtimeToleranceSeconds;
        }

        private static string TryComputeHash(string root, string relativePath)
        {
            try
            {
                // A null root or path becomes an empty string before combining.
                var path = Path.Combine(root ?? "", relativePath ?? "");
                using var fs = File.OpenRead(path);
                using var sha = SHA256.Create();
                // Uppercase hex SHA-256 of the whole file; any failure to open or read returns
                // null, and the caller then skips that file.
                return Convert.ToHexString(sha.ComputeHash(fs));
            }
            catch
            {
                return null;
            }
        }
    }
}
