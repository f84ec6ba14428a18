using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using MelsaRa.AutoBackup.LibEngine.Configuration;

namespace MelsaRa.AutoBackup.WinApp.Logic
{
	/// <summary>
	/// App-wide, concurrent cache of the disk-walk <see cref="FolderMeasure"/> results for the outer
	/// (slow) measurements that the Home/Backup drive indicator is built from - the
	/// reserved total (every enabled, non-self-excluding pair) and the changed-pending amount (the pairs
	/// with pending changes, restricted to the opened backup drive). They are the SAME sets the
	/// Overview's Backup/Source/Changes group tables use (<see cref="StatsScreen"/>), so a disk walk the
	/// overview (or the Explorer quick-stats) already did satisfies the indicator for a FRESH entry
	/// - no duplicate walk. Survives screen switches and is persisted as JSON next
	/// to the log file. Entry:
	/// <c>Count</c> (files), <c>Bytes</c>, <c>OnlineCount</c>, <c>OnlineBytes</c>.
	/// </summary>
	public static class FolderMeasureCache
	{
		/// <summary>How fresh a cached entry must be for the indicator to reuse it.</summary>
		public static readonly TimeSpan FreshWindow = TimeSpan.FromMinutes(10);

		/// <summary>
		/// Serialized as is to JSON, so renaming a property makes old cache files load as zeros.
		/// </summary>
		private sealed class Entry
		{
			public long Count { get; set; }
			public long Bytes { get; set; }
			public long OnlineCount { get; set; }
			public long OnlineBytes { get; set; }
			public DateTime MeasuredUtc { get; set; }
		}

		/// <summary>
		/// Keys ignore case to match Windows paths; the same comparer is used when saving.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Entry> _map =
			new ConcurrentDictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

		private static volatile bool _loaded;
		private static readonly object _ioLock = new object();
		private static int _flushScheduled;

		/// <summary>
		/// Example: ("C:\Data\", true) gives "C:\Data|1"; trailing slashes are trimmed, so both
		/// spellings share one entry.
		/// </summary>
		private static string Key(string path, bool includeSubfolders) =>
			(path ?? string.Empty).TrimEnd('\\', '/') + "|" + (includeSubfolders ? "1" : "0");

		private static string CacheFilePath
		{
			get
			{
				// Any failure resolving the log path turns off persistence (null) instead of
				// throwing into callers.
				try
				{
					string dir = Path.GetDirectoryName(AppConfig.LoggingFilenamePath);
					return string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "measure-cache.json");
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>Cached value for (<paramref name="path"/>, <paramref name="includeSubfolders"/>), if any.</summary>
		public static bool TryGet(string path, bool includeSubfolders, out FolderMeasure.Result result, out DateTime measuredUtc)
		{
			EnsureLoaded();
			// The stored time is returned without an age check; callers compare it with
			// FreshWindow.
			if (!string.IsNullOrEmpty(path) && _map.TryGetValue(Key(path, includeSubfolders), out Entry e) && e != null)
			{
				result = new FolderMeasure.Result { Count = e.Count, Bytes = e.Bytes, OnlineCount = e.OnlineCount, OnlineBytes = e.OnlineBytes };
				measuredUtc = e.MeasuredUtc;
				return true;
			}

			result = default;
			measuredUtc = default;
			return false;
		}

		/// <summary>Store a measurement for (<paramref name="path"/>, <paramref name="includeSubfolders"/>); flushes only when the value actually changed.</summary>
		public static void Set(string path, bool includeSubfolders, FolderMeasure.Result result)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			EnsureLoaded();
			string key = Key(path, includeSubfolders);
			var entry = new Entry { Count = result.Count, Bytes = result.Bytes, OnlineCount = result.OnlineCount, OnlineBytes = result.OnlineBytes, MeasuredUtc = DateTime.UtcNow };
			// Only the measured values are compared; a new timestamp alone does not count as a
			// change.
			bool changed = !_map.TryGetValue(key, out Entry prev) || prev is null ||
			              prev.Count != entry.Count || prev.Bytes != entry.Bytes ||
			              prev.OnlineCount != entry.OnlineCount || prev.OnlineBytes != entry.OnlineBytes;
			// Stored even when unchanged, so MeasuredUtc is refreshed in memory while the file
			// keeps the older time.
			_map[key] = entry;
			if (changed)
			{
				ScheduleFlush();
			}
		}

		private static void EnsureLoaded()
		{
			if (_loaded)
			{
				return;
			}

			lock (_ioLock)
			{
				if (_loaded)
				{
					return;
				}

				// Marked as loaded before reading, so a corrupt or unreadable file is tried once
				// per process, not on every call.
				_loaded = true;
				try
				{
					string path = CacheFilePath;
					if (string.IsNullOrEmpty(path) || !File.Exists(path))
					{
						return;
					}

					var data = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, Entry>>(File.ReadAllText(path));
					if (data is not null)
					{
						foreach (var kv in data)
						{
							if (!string.IsNullOrEmpty(kv.Key) && kv.Value != null)
							{
								// Only adds entries; entries already set in memory for the same
								// key are overwritten by the file contents.
								_map[kv.Key] = kv.Value;
							}
						}
					}
				}
				catch (Exception ex)
				{
					MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Debug("FolderMeasureCache: load failed: " + ex.Message);
				}
			}
		}

		private static void ScheduleFlush()
		{
			// At most one flush is pending; calls within the one-second window merge into it.
			if (System.Threading.Interlocked.CompareExchange(ref _flushScheduled, 1, 0) != 0)
			{
				return;
			}

			_ = Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ =>
			{
				// The flag is cleared before writing, so a Set that lands during Flush schedules
				// another pass and is not lost.
				System.Threading.Interlocked.Exchange(ref _flushScheduled, 0);
				Flush();
			});
		}

		private static void Flush()
		{
			lock (_ioLock)
			{
				try
				{
					string path = CacheFilePath;
					if (string.IsNullOrEmpty(path))
					{
						return;
					}

					// Snapshot of the concurrent map, taken under the lock so two flushes cannot
					// interleave their files.
					var data = new System.Collections.Generic.Dictionary<string, Entry>(_map, StringComparer.OrdinalIgnoreCase);
					string json = JsonSerializer.Serialize(data);
					string tmp = path + ".tmp";
					// Writes to a temp file and then swaps it in, so a crash mid-write leaves the
					// old cache whole.
					File.WriteAllText(tmp, json);
					if (File.Exists(path))
					{
						// File.Replace needs an existing target, so the first save uses Move
						// instead.
						File.Replace(tmp, path, null);
					}
					else
					{
						File.Move(tmp, path);
					}
				}
				catch (Exception ex)
				{
					MelsaRa.Shared.Lib.Base.Logging.Internals.Log?.Debug("FolderMeasureCache: flush failed: " + ex.Message);
				}
			}
		}
	}
}
