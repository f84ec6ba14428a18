/*
 * Holds the sync engine's helper types. PathZone answers whether a relative path is selected,
 * through exact file keys, folders that cover everything beneath them, a select-everything mode
 * and exact-key exclusions. FolderRecord keeps each side's recorded folders in a tab-separated
 * text file beside the pair's baseline database. Load gives null, never an exception, when the
 * file is missing, unreadable or written for other roots. Save replaces the file through a
 * temporary copy. The enums and ZoneSet are plain carriers with no behaviour here.
 */
#nullable enable
#pragma warning disable CA1416

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using MelsaRa.Shared.Lib.Base.Logging;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic;

public partial class SyncEngine : Engine
{
    private sealed partial class PathZone
    {
        public static readonly SyncEngine.PathZone Empty = new SyncEngine.PathZone(Array.Empty<string>(), Array.Empty<string>(), null);

        /// <summary>The zone with the given keys taken away.</summary>
        public PathZone Except(IReadOnlyCollection<string> keys)
        {
            if (IsEmpty || keys.Count == 0)
            {
                return this;
            }

            // The new exclusion set merges the given keys with any existing ones under ordinal
            // comparison, so keys must already be in NormKey form to match later.
            SyncEngine.PathZone result = new(Array.Empty<string>(), Array.Empty<string>(), new HashSet<string>(_except != null ? keys.Concat(_except) : keys, StringComparer.Ordinal));
            result._folders.UnionWith(_folders);
            result._files.UnionWith(_files);
            // A select-everything zone is rebuilt as a fresh everything zone carrying only the
            // merged exclusions, so the folder and file sets copied above are dropped in that
            // case.
            if (_everything)
            {
                return new SyncEngine.PathZone(new[] { "" }, Array.Empty<string>(), result._except);
            }

            return result;
        }

        /// <summary>True when nothing is selected.</summary>
        public bool IsEmpty
        {
            get
            {
                return !_everything && _folders.Count == 0 && _files.Count == 0;
            }
        }

        /// <summary>Whether the zone includes the given relative path.</summary>
        public bool Covers(string relativePath)
        {
            if (relativePath is null || IsEmpty)
            {
                return false;
            }

            // Exclusions are tested before the everything shortcut, so an excluded key is left out
            // even when everything is selected. They match only the exact key, so excluding a
            // folder does not by itself exclude the paths below it.
            string key = NormKey(relativePath);
            if (_except != null && _except.Contains(key))
            {
                return false;
            }

            if (_everything)
            {
                return true;
            }

            if (key.Length == 0)
            {
                return false;
            }

            if (_files.Contains(key))
            {
                return true;
            }

            if (_folders.Count == 0)
            {
                return false;
            }

            // An exact folder match is checked here because the loop below tests only proper
            // prefixes that end before a backslash.
            if (_folders.Contains(key))
            {
                return true;
            }

            // Walks each ancestor prefix. For example, "A\B\C" with folder "A\B" checks "A" first,
            // then "A\B", and returns true.
            int separator = key.IndexOf('\\');
            while (separator > 0)
            {
                if (_folders.Contains(key.Substring(0, separator)))
                {
                    return true;
                }

                separator = key.IndexOf('\\', separator + 1);
            }

            return false;
        }
    }

    private sealed class FolderRecord
    {
        public FolderRecord(string leftRoot, string rightRoot, HashSet<string> left, HashSet<string> right)
        {
            LeftRoot = leftRoot;
            RightRoot = rightRoot;
            Left = left;
            Right = right;
        }

        public string LeftRoot { get; }

        public string RightRoot { get; }

        /// <summary>The folders recorded on the left side.</summary>
        public HashSet<string> Left { get; }

        /// <summary>See <see cref="Left"/>.</summary>
        public HashSet<string> Right { get; }

        /// <summary>Where the folder record of a pair is kept, next to its baseline database.</summary>
        public static string PathFor(string baselineDbPath)
        {
            // An empty database path gives an empty record path, which Load and Save both treat as
            // having no record. For example, "pair.db" becomes "pair.folders.txt".
            return string.IsNullOrEmpty(baselineDbPath) ? "" : Path.ChangeExtension(baselineDbPath, ".folders.txt");
        }

        public static SyncEngine.FolderRecord? Load(string path, string leftRoot, string rightRoot)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                string[] lines = File.ReadAllLines(path, System.Text.Encoding.UTF8);
                // The first two lines must name the same left and right roots, compared without
                // case. A record written for other roots is ignored rather than reused.
                if (lines.Length < 2
                    || !string.Equals(lines[0], "L\t" + leftRoot, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(lines[1], "R\t" + rightRoot, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                HashSet<string> left = new(StringComparer.OrdinalIgnoreCase);
                HashSet<string> right = new(StringComparer.OrdinalIgnoreCase);
                for (int index = 2; index < lines.Length; index++)
                {
                    string line = lines[index];
                    // Lines shorter than three characters or without a tab as the second character
                    // are skipped. Among the rest, only the lowercase tags l and r are read, and
                    // any other tag is ignored.
                    if (line.Length < 3 || line[1] != '\t')
                    {
                        continue;
                    }

                    if (line[0] == 'l')
                    {
                        left.Add(line.Substring(2));
                    }
                    else if (line[0] == 'r')
                    {
                        right.Add(line.Substring(2));
                    }
                }

                return new SyncEngine.FolderRecord(leftRoot, rightRoot, left, right);
            }
            catch (Exception exception)
            {
                // A read failure is logged at debug level and treated like a missing record.
                Internals.Log?.Debug("The folder record '{0}' could not be read: {1}", new object[] { path, exception.Message });
                return null;
            }
        }

        public void Save(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            try
            {
                List<string> lines = new(Left.Count + Right.Count + 2) { "L\t" + LeftRoot, "R\t" + RightRoot };
                // Entries are sorted without case so the same sets always produce the same file.
                lines.AddRange(Left.OrderBy(r => r, StringComparer.OrdinalIgnoreCase).Select(r => "l\t" + r));
                lines.AddRange(Right.OrderBy(r => r, StringComparer.OrdinalIgnoreCase).Select(r => "r\t" + r));
                string? directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Writing to a temporary file and then moving it over the target with overwrite
                // means the old record is replaced as a whole, not rewritten in place.
                string temp = path + ".tmp";
                File.WriteAllLines(temp, lines, new System.Text.UTF8Encoding(false));
                File.Move(temp, path, true);
            }
            catch (Exception exception)
            {
                // A write failure is logged as a warning and not thrown, so the caller carries on
                // without an updated record.
                Internals.Log?.Warning("The folder record '{0}' could not be written: {1}", new object[] { path, exception.Message });
            }
        }
    }

    private enum FilterVerdict
    {
        Passes,
        Filtered,
        ExcludedByAttribute,
        ExcludedBySize
    }

    private enum SideState
    {
        Absent,
        Unchanged,
        Created,
        Modified,
        Deleted
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ZoneSet
    {
        public SyncEngine.PathZone[] zones;
    }
}

#pragma warning restore CA1416
