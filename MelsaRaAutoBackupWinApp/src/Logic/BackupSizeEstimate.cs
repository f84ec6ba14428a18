using System;
using System.Collections.Generic;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
    /// <summary>
    /// "Files and data to back up", summed from the cached PER-FOLDER measurements
    /// (<see cref="FolderMeasureCache"/>, keyed per folder) of the enabled jobs'
    /// source folders — NOT rescanned, and folders that are not cached yet are
    /// not measured here.
    ///
    /// If a source isn't cached yet, the value is partial (<see cref="Result.IsComplete"/>)
    /// and the caller shows the measurement state rather than a guessed size.
    /// </summary>
    public static class BackupSizeEstimate
    {
        public readonly struct Result
        {
            /// <summary>
            /// Count holds locally present files, in the same way Bytes does.
            /// </summary>
            public long Count { get; init; }
            /// <summary>Bytes of files that are locally present.</summary>
            public long Bytes { get; init; }
            /// <summary>Files that are online-only / not downloaded (cloud placeholders).</summary>
            public long OnlineCount { get; init; }
            public long OnlineBytes { get; init; }
            public int Sources { get; init; }
            public int Measured { get; init; }
            /// <summary>
            /// With no sources the result is never complete, so an empty job list does not read as
            /// fully measured.
            /// </summary>
            public bool IsComplete { get { return Sources > 0 && Measured >= Sources; } }
            /// <summary>True when at least one source has a cached/ measured figure.</summary>
            public bool HasAny { get { return Measured > 0; } }
        }

        public static Result ForSelectedSources()
        {
            //Read from the cached per-folder measurements of the enabled jobs'
            //source folders; uncached folders only count as sources.
            long count = 0, bytes = 0, onlineCount = 0, onlineBytes = 0;
            int sources = 0, measured = 0;

            // The cast requires BackupJobs to be a List at runtime; any other collection type
            // would throw here.
            List<MelsaRa.AutoBackup.LibEngine.BusinessLogic.BackupJob> jobs = ((System.Collections.Generic.List<MelsaRa.AutoBackup.LibEngine.BusinessLogic.BackupJob>)MelsaRa.AutoBackup.LibEngine.Configuration.AppConfig.Settings.BackupJobs).FindAll(p => p.Enabled);
            foreach (MelsaRa.AutoBackup.LibEngine.BusinessLogic.BackupJob job in jobs)
            {
                // Disabled jobs are already filtered out; jobs with no source path are not counted
                // as sources either.
                if (job == null || string.IsNullOrWhiteSpace(job.SourcePath)) continue;
                sources++;

                FolderMeasure.Result mr;
                DateTime computedAtUtc;
                // The cache key covers both the path and the subfolder flag, so turning subfolders
                // on needs a new measurement.
                if (FolderMeasureCache.TryGet(job.SourcePath, job.IncludeSubfolders, out mr, out computedAtUtc))
                {
                    // An uncached source adds nothing to the totals; for example 3 sources with 2
                    // cached give Measured 2 and IsComplete false.
                    measured++;
                    count += mr.Count;
                    // Two jobs on the same folder are each added in full, so overlapping sources
                    // are counted twice.
                    bytes += mr.Bytes;
                    onlineCount += mr.OnlineCount;
                    onlineBytes += mr.OnlineBytes;
                }
            }

            return new Result
            {
                Count = count,
                Bytes = bytes,
                OnlineCount = onlineCount,
                OnlineBytes = onlineBytes,
                Sources = sources,
                Measured = measured
            };
        }
    }
}
