using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.LibEngine.Sync
{
    /// <summary>
    /// The run reports kept on disk in the configured folder, so that what the summary said about
    /// skipped files can still be looked at after it has scrolled out of the log.
    /// </summary>
    public static class RunReportStore
    {
        /// <summary>
        /// How many reports are kept per job; the oldest go first.
        /// </summary>
        public const int KeepPerRun = 30;

        /// <summary>
        /// The configured folder, from <c>AppConfig.RunReportFolder</c>.
        /// </summary>
        public static string Folder => AppConfig.RunReportFolder;

        /// <summary>
        /// Writes the report and keeps only the newest <see cref="KeepPerRun"/> of that job's; null
        /// when there is no report, or the folder cannot be written to.
        /// </summary>
        public static string Save(RunReport report)
        {
            // Any failure below, from creating the folder to pruning, returns null instead of
            // throwing, so saving a report can never end a run.
            if (report == null)
                return null;
            try
            {
                Directory.CreateDirectory(Folder);

                string path = Path.Combine(Folder, FileNameFor(report));
                XmlSerializer serializer = new XmlSerializer(typeof(RunReport));
                using (FileStream stream = File.Create(path))
                    serializer.Serialize(stream, report);

                // Pruning runs only after the new file is written, so the report just saved is
                // always among those counted and, being newest, is never the one removed.
                Prune(report.PairId);
                return path;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the report with <paramref name="path"/> back, applies <paramref name="change"/> and
        /// writes it in place, so a run that is still going can say what other jobs have learned in
        /// the meantime (the usual one is which applications hold the files it could not change),
        /// without waiting for its own report to be written when it ends.
        /// </summary>
        public static bool Update(string path, Action<RunReport> change)
        {
            if (string.IsNullOrEmpty(path) || change == null)
                return false;
            try
            {
                // Load already returns null for a missing or unreadable file, so a bad path ends
                // here with false and nothing gets written.
                RunReport report = Load(path);
                if (report == null)
                    return false;

                change(report);

                XmlSerializer serializer = new XmlSerializer(typeof(RunReport));
                // File.Create truncates the existing file, so if serializing fails partway the
                // report on disk is left cut short.
                using (FileStream stream = File.Create(path))
                    serializer.Serialize(stream, report);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static RunReport Load(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return null;

                XmlSerializer serializer = new XmlSerializer(typeof(RunReport));
                using (FileStream stream = File.OpenRead(path))
                    return serializer.Deserialize(stream) as RunReport;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The path of a job's report: the named one when that file exists in the folder, otherwise
        /// the job's newest one.
        /// </summary>
        public static string Resolve(Guid pairId, string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // fileName is joined to the folder as given, so a plain file name is expected
                    // here, not a path.
                    string named = Path.Combine(Folder, fileName);
                    if (File.Exists(named))
                        return named;
                }
                // Falls back to the job's newest report, or null when the job has none.
                return FilesFor(pairId).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        private static string FileNameFor(RunReport report)
        {
            // The GUID in "N" form plus a timestamp that sorts as text, e.g. "…_20240105-143000";
            // this is the prefix FilesFor matches and the order it sorts by.
            string stamp = string.Format(CultureInfo.InvariantCulture, "{0:N}_{1:yyyyMMdd-HHmmss}", report.PairId, report.Finished);
            string name = stamp + ".xml";
            // Two jobs can finish (or one job be started twice) in the same second.
            for (int i = 2; File.Exists(Path.Combine(Folder, name)); i++)
                name = stamp + "_" + i.ToString(CultureInfo.InvariantCulture) + ".xml";
            return name;
        }

        private static IEnumerable<string> FilesFor(Guid pairId)
        {
            if (!Directory.Exists(Folder))
                return Enumerable.Empty<string>();
            // Names are ordered descending as text, so newest first because of the timestamp
            // layout; a "_2" suffix sorts ahead of the bare name from the same second.
            return Directory.EnumerateFiles(Folder, pairId.ToString("N") + "_*.xml")
                .OrderByDescending(f => f, StringComparer.OrdinalIgnoreCase);
        }

        private static void Prune(Guid pairId)
        {
            // Everything after the first KeepPerRun (30) names, in newest-first order, is deleted;
            // a file that cannot be removed is left and tried again on the next save.
            foreach (string file in FilesFor(pairId).Skip(KeepPerRun))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // Nothing more a caller can do about a file that could not be removed.
                }
            }
        }
    }
}
