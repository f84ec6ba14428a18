using System.Collections.Generic;
using System.IO;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
   /// <summary>
   /// Recursive disk measurement of a folder (or single file) - count of files, total bytes, and the
   /// online-only (cloud-only) part, which is NOT freely readable without triggering a download.
   /// Used by the overview StatsScreen (N/A for Linux-path pairs) and the ExplorerControl quick-stats bar.
   /// Applies the T.download default exclusions (build/project dirs, file types) by default - the same
   /// ruleset the backup/restore engines use - so the counts match what a backup or a
   /// restore/recovery would actually see.
   /// </summary>
   public static class FolderMeasure
   {
      public struct Result
      {
         public long Count;             // total files (folders themselves are not counted)
         public long Bytes;             // total bytes of the counted files
         public long OnlineCount;       // files that are online-only (cloud-only), not downloaded
         /// <summary>
         /// Counted only in OnlineCount/OnlineBytes in addition to Count/Bytes, never instead of
         /// them.
         /// </summary>
         public long OnlineBytes;       // of those, the bytes in cloud (humans can read this as "in cloud")

         /// <summary>Merge another result into this one (e.g. across all sources of an overview group).</summary>
         public void Add(Result other)
         {
            // No overflow check; the sums wrap only past long.MaxValue.
            Count += other.Count;
            Bytes += other.Bytes;
            OnlineCount += other.OnlineCount;
            OnlineBytes += other.OnlineBytes;
         }
      }

      /// <summary>
      /// Measure several enabled sources and merge the results (per-source default-exclusion ruleset).
      /// Drives the overview StatsScreen group tables (Backup - sources); the folder + total
      /// HardDisk pie runs through the same merge (DesiredBackup-ready) via the shared slice helper.
      /// Used (<paramref name="applyDefaultExclusions"/> = <c>false</c>) for the Backup and the Source
      /// group - both are the unfiltered source sets, i.e. the same numbers as Restore/Retrieve; pass
      /// <c>true</c> (the default) for the Changes group, which counts the backup the way the backup
      /// engine sees it.
      /// </summary>
      public static Result Measure(IEnumerable<PairSource> sources, bool applyDefaultExclusions = true)
      {
         var total = new Result();
         if (sources == null)
         {
            return total;
         }

         foreach (PairSource src in sources)
         {
            // Blank or null sources are skipped instead of being measured as the current folder.
            if (src == null || string.IsNullOrWhiteSpace(src.Path))
            {
               continue;
            }

            // isFile is left false, so a file source is detected through File.Exists.
            total.Add(Measure(src.Path, src.IncludeSubfolders, applyDefaultExclusions: applyDefaultExclusions));
         }

         return total;
      }

      /// <summary>Measure a folder (or single file - <paramref name="isFile"/>) recursively.</summary>
      /// <param name="applyDefaultExclusions">True (default) = count only what the backup would see.</param>
      public static Result Measure(string path, bool includeSubfolders, bool isFile = false, bool applyDefaultExclusions = true)
      {
         long count = 0, bytes = 0, onlineCount = 0, onlineBytes = 0;
         try
         {
            // A single file is measured without the default exclusions and counts as 1 even if the
            // ruleset would match it.
            if (isFile || File.Exists(path))
            {
               // single file pair
               try
               {
                  var fi = new FileInfo(path);
                  bool online = CloudFiles.IsOnlineOnly(fi.Attributes);
                  // Reading Length comes from the file's metadata and does not trigger a download
                  // of an online-only file.
                  return new Result { Count = 1, Bytes = fi.Length, OnlineCount = online ? 1 : 0, OnlineBytes = online ? fi.Length : 0 };
               }
               catch
               {
                  return new Result();
               }
            }

            if (!Directory.Exists(path))
            {
               return new Result();
            }

            // Uses an explicit stack instead of recursion, so a deep tree cannot overflow the call
            // stack.
            var stack = new Stack<string>();
            stack.Push(path);
            while (stack.Count > 0)
            {
               string dir = stack.Pop();
               DirectoryInfo di;
               try
               {
                  di = new DirectoryInfo(dir);
               }
               catch
               {
                  // A directory that cannot be opened is skipped; the walk goes on with the rest.
                  continue;
               }

               try
               {
                  foreach (FileInfo fi in di.EnumerateFiles())
                  {
                     try
                     {
                        // T.download default exclusions: skip what the backup would never copy
                        // (build/project directories, typically with many files).
                        if (applyDefaultExclusions && DefaultExclusionRuleset.IsMatch(fi.FullName))
                        {
                           continue;
                        }

                        count++;
                        bytes += fi.Length;
                        if (CloudFiles.IsOnlineOnly(fi.Attributes))
                        {
                           onlineCount++;
                           onlineBytes += fi.Length;
                        }
                     }
                     catch
                     {
                        // ignore probing errors for single file
                     }
                  }
               }
               catch
               {
                  // ignore inaccessible dirs
               }

               // Without subfolders only the top folder's direct files are counted.
               if (includeSubfolders)
               {
                  try
                  {
                     foreach (DirectoryInfo sub in di.EnumerateDirectories())
                     {
                        // Deliberate scope asymmetry with the backup engine: only reparse points are
                        // skipped here (cycle/lock-out protection), NOT the backup engine's "any
                        // %APPDATA%\Microsoft\... folder" rule - measuring is read-only and the
                        // indicator should show the real amount of data.
                        if (ReparsePoints.ShouldSkipDir(sub))
                        {
                           continue;     // reparse point: junction/link/mount point (cycle/lock-out)
                        }

                        if (applyDefaultExclusions && DefaultExclusionRuleset.IsMatch(sub.FullName))
                        {
                           continue;     // T.download default exclusion: build/project directory
                        }

                        stack.Push(sub.FullName);
                     }
                  }
                  catch
                  {
                     // ignore inaccessible dirs
                  }
               }
            }
         }
         catch
         {
            // ignore
         }

         // Partial totals are returned after any failure, so an error undercounts rather than
         // throwing.
         return new Result { Count = count, Bytes = bytes, OnlineCount = onlineCount, OnlineBytes = onlineBytes };
      }
   }
}
