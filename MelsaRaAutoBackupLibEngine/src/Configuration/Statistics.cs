/*
 * Keeps one scan result per backup job or sync pair, keyed by ID, in a list that XML serialization
 * writes out. It derives totals from that list through properties excluded from serialization.
 * Each add or clear method finds the record with the given ID or appends a new one, overwrites its
 * fields, then calls AppConfig.Save(true) at once. The static backup figures ignore this list and
 * read the backup sets of the jobs in AppConfig.Settings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;

namespace MelsaRa.AutoBackup.LibEngine.Configuration
{
	public class Statistics
	{
		[XmlArray]
		public List<ScanResult> ScanResults { get; set; } = new List<ScanResult>();

		[XmlIgnore]
		public DateTime? LastScanDate
		{
			get
            {
				// Latest Date across all records; null when the list is empty.
				DateTime? result = null;

				foreach (var res in ScanResults)
				{
					if (result == null)
					{
						result = res.Date;
					}
					else
                    {
						if (result < res.Date)
						{
							result = res.Date;
						}
                    }
                }

				return (result);
			}
		}

		[XmlIgnore]
		public long LastScanCount
        {
			get
            {
				// Sums Count over every record, not only the newest one.
				long result = 0;

				foreach (var res in ScanResults)
				{
					result += res.Count;
				}

				return (result);
			}
        }

		[XmlIgnore]
		public long LastScanSize
		{
			get
			{
				long result = 0;

				foreach (var res in ScanResults)
				{
					result += res.Size;
				}

				return (result);
			}
		}

		// The last backup metrics are read from the configured backup jobs.

		[XmlIgnore]
		public static DateTime? LastBackupTime
		{
			get
			{
				// Latest CreationTime across all sets of all configured jobs; null when no job has
				// a set.
				DateTime? result = null;

				foreach (BackupJob job in AppConfig.Settings.BackupJobs)
				{
					foreach (BackupSet set in job.BackupSetList)
					{
						if (result == null)
						{
							result = set.CreationTime;
						}
						else if (result < set.CreationTime)
						{
							result = set.CreationTime;
						}
					}
				}

				return (result);
			}
		}

		[XmlIgnore]
		public static long LastBackupItemCount
		{
			get
			{
				// De-duplicate creation times to count backup runs rather than sets.
				List<DateTime> runTimes = new List<DateTime>();

				foreach (BackupJob job in AppConfig.Settings.BackupJobs)
				{
					foreach (BackupSet set in job.BackupSetList)
					{
						// Example: sets created at 10:00 and 11:00 in one job and at 10:00 in
						// another give a count of 2.
						if (!runTimes.Contains(set.CreationTime))
						{
							runTimes.Add(set.CreationTime);
						}
					}
				}

				return (runTimes.Count);
			}
		}

		public void AddScanResult(BackupJob backupJob, DateTime timeStamp)
		{
			if (backupJob == null)
			{
				throw new ArgumentNullException("backupJob");
			}

			// Sync pair IDs are stored in the same BackupJobID field, so records of jobs and pairs
			// share one list and one lookup.
			ScanResult newRes = ScanResults.Find(p => p.BackupJobID == backupJob.ID);

			if (newRes == null)
			{
				newRes = new ScanResult { BackupJobID = backupJob.ID };
				ScanResults.Add(newRes);
			}

			newRes.Date = timeStamp;
			// Count and Size come from the job's ChangedItems; New, Changed and Removed keep
			// whatever they held before.
			newRes.Count = backupJob.ChangedItems.FileCount;
			newRes.Size = backupJob.ChangedItems.FileLength;

			AppConfig.Save(true);
		}

		public void AddScanResult(SyncPair pair, long count, long size, DateTime timeStamp)
		{
			if (pair == null)
			{
				throw new ArgumentNullException("pair");
			}

            ScanResult newRes = ScanResults.Find(p => p.BackupJobID == pair.ID);

            if (newRes == null)
            {
                newRes = new ScanResult { BackupJobID = pair.ID };
                ScanResults.Add(newRes);
            }

            // Only Date, Count and Size are written here; New, Changed and Removed keep their
            // previous values.
            newRes.Date = timeStamp;
			newRes.Count = count;
			newRes.Size = size;

            AppConfig.Save(true);
        }

		public void AddScanResult(SyncPair pair, long newCount, long changedCount, long removedCount, long size, DateTime timeStamp)
		{
			if (pair == null)
			{
				throw new ArgumentNullException("pair");
			}

			ScanResult newRes = ScanResults.Find(p => p.BackupJobID == pair.ID);

			if (newRes == null)
			{
				newRes = new ScanResult { BackupJobID = pair.ID };
				ScanResults.Add(newRes);
			}

			newRes.Date = timeStamp;
			newRes.New = newCount;
			newRes.Changed = changedCount;
			newRes.Removed = removedCount;
			// Removed files are not counted: 3 new, 2 changed and 5 removed give a Count of 5.
			newRes.Count = newCount + changedCount;
			newRes.Size = size;

			AppConfig.Save(true);
		}

		// Keeps the record and its scan time, but resets the count and size fields.
		public void ClearScanResult(Guid pairId, DateTime timeStamp)
		{
			ScanResult newRes = ScanResults.Find(p => p.BackupJobID == pairId);

			if (newRes == null)
			{
				newRes = new ScanResult { BackupJobID = pairId };
				ScanResults.Add(newRes);
			}

			newRes.Date = timeStamp;
			newRes.New = newRes.Changed = newRes.Removed = 0;
			newRes.Count = 0;
			newRes.Size = 0;

			AppConfig.Save(true);
		}

		public class ScanResult
		{
            /// <summary>
            /// Holds either a backup job ID or a sync pair ID.
            /// </summary>
            public Guid BackupJobID { get; set; }

            public DateTime Date { get; set; }

            public long Count { get; set; }

            public long Size { get; set; }

            public long New { get; set; }

            public long Changed { get; set; }

			public long Removed { get; set; }
        }
	}
}
