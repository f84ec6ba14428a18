using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.Shared.Lib.UI.Dialogs;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls
{
	/// <summary>
	/// File search over all configured destinations of all SyncPairs.
	/// Iterates all configured SyncPair.Right roots recursively (does not rely on an
	/// existing source tree), reports results progressively and supports cancellation.
	/// Encrypted / obfuscated and local / remote destinations are searched via
	/// the respective ArchiveSource; file names are matched on visible (decrypted) names.
	/// </summary>
	public partial class SearchResultsControl : UserControl
	{
		private const int MaxResults = 500;
		private const int UIBatchSize = 50;

		/// <summary>
		/// Reason why a configured destination could not be searched.
		/// </summary>
		private enum SkipReason
		{
			Locked,
			Offline,
			Unreachable
		}

		/// <summary>
		/// Destination root that could not be searched, for the notice box.
		/// </summary>
		private sealed record SkippedRoot(string Root, string PairName, SkipReason Reason);

		/// <summary>
		/// A single file found in a destination.
		/// </summary>
		public sealed class SearchHit
		{
			public long SizeBytes { get; init; }
			public DateTime Modified { get; init; }
			public bool IsEncrypted { get; init; }
			public bool IsObfuscated { get; init; }
			public string FileName { get; init; } = "";
			public string FileNameHighlighted { get; init; } = "";
			public string DirectoryPath { get; init; } = "";
			public string FullPath { get; init; } = "";
			public string PairName { get; init; } = "";
			public string Root { get; init; } = "";
		}

		public ObservableCollection<SearchHit> Hits { get; } = new();
		private CancellationTokenSource _cts;
		private string _lastSearchText = "";
		private readonly Dictionary<string, Vault> _sessionVaults = new(StringComparer.OrdinalIgnoreCase);
		private readonly object _vaultLock = new();
		private List<SkippedRoot> _skipped = new();

		public SearchResultsControl()
		{
			InitializeComponent();
			ResultsDataGrid.ItemsSource = Hits;
		}

		/// <summary>
		/// Starts a new search on all destinations. The previous search is cancelled immediately.
		/// </summary>
		public async void RunSearch(string searchText)
		{
			// Cancel before clearing so the previous search stops adding hits at its next token
			// check. Every exit path of the old search tests its own token or compares _cts, so it
			// no longer touches the summary.
			_cts?.Cancel();
			Hits.Clear();
			LimitText.Visibility = Visibility.Collapsed;
			SkippedPanel.Visibility = Visibility.Collapsed;

			searchText = searchText?.Trim() ?? "";
			_lastSearchText = searchText;
			if (searchText.Length == 0)
			{
				SummaryText.Text = "";
				SearchProgress.Visibility = Visibility.Collapsed;
				return;
			}

			// The source is held in a local because _cts may be replaced by a newer search while
			// this one awaits. The finally block compares against it so a stale search never hides
			// the newer search's progress or clears its _cts.
			CancellationTokenSource cts = new();
			_cts = cts;
			SearchProgress.Visibility = Visibility.Visible;
			SummaryText.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_Searching, searchText);

			bool limitReached = false;
			int totalHits = 0;
			int searchedRoots = 0;
			List<SkippedRoot> skipped = new();

			try
			{
				// Without a wildcard, the text is wrapped to act as a substring match: "report"
				// becomes "*report*". Text that already contains * or ? is used exactly as typed.
				string pattern = searchText.IndexOfAny(new[] { '*', '?' }) >= 0 ? searchText : $"*{searchText}*";

				List<(string Root, string PairName)> roots = GetDestinationRoots();

				await Task.Run(() =>
				{
					List<SearchHit> batch = new(UIBatchSize);

					void FlushBatch()
					{
						if (batch.Count == 0)
						{
							return;
						}
						// Swap in a fresh list before dispatching, so the UI thread enumerates a
						// list the worker no longer appends to.
						List<SearchHit> toAdd = batch;
						batch = new List<SearchHit>(UIBatchSize);
						// Invoke is synchronous, so the worker waits until the batch is in Hits.
						// This keeps at most one batch in flight.
						Dispatcher.Invoke(() =>
						{
							foreach (SearchHit hit in toAdd)
							{
								Hits.Add(hit);
							}
						});
					}

					foreach ((string root, string pairName) in roots)
					{
						// Checked per destination so cancellation does not wait for the next hit.
						cts.Token.ThrowIfCancellationRequested();

						ArchiveSource archive = OpenRootForSearch(root, pairName, skipped);
						if (archive == null)
						{
							continue;
						}
						searchedRoots++;

						using (archive)
						{
							try
							{
								foreach (SearchHit hit in EnumerateArchive(archive, root, pairName, pattern, searchText, cts.Token))
								{
									cts.Token.ThrowIfCancellationRequested();
									batch.Add(hit);
									totalHits++;
									if (batch.Count >= UIBatchSize)
									{
										FlushBatch();
									}
									// Counted after the hit is queued, so exactly MaxResults hits are
									// shown. The break leaves this destination and the flag then
									// leaves the destination loop.
									if (totalHits >= MaxResults)
									{
										limitReached = true;
										break;
									}
								}
							}
							catch (Exception ex) when (ex is not OperationCanceledException)
							{
								// A destination that fails while being read is reported as unreachable.
								searchedRoots--;
								skipped.Add(new SkippedRoot(root, pairName, SkipReason.Unreachable));
							}
						}

						if (limitReached)
						{
							break;
						}
					}

					// Adds the remainder smaller than a batch. With 120 hits, this is two flushes
					// of 50 and then this one of 20.
					FlushBatch();
				}, cts.Token);
			}
			catch (OperationCanceledException)
			{
				// A cancelled search leaves the summary, limit and skipped notice alone, because a
				// newer search (or none) now owns them.
				return;
			}
			finally
			{
				if (_cts == cts)
				{
					SearchProgress.Visibility = Visibility.Collapsed;
				}
				cts.Dispose();
				if (_cts == cts)
				{
					_cts = null;
				}
			}

			// A search that reached no destination was not performed, so it must not claim "no results".
			SummaryText.Text = totalHits switch
			{
				0 when searchedRoots == 0 && skipped.Count > 0 => string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_Summary_NoneSearched, searchText),
				0 => string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_Summary_None, searchText),
				1 => string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_Summary_One, searchText),
				_ => string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_Summary_Many, searchText, totalHits),
			};

			if (limitReached)
			{
				LimitText.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_LimitReached, MaxResults);
				LimitText.Visibility = Visibility.Visible;
			}

			// Replaced only when a search completes, so Unlock works on the destinations skipped
			// by the last finished search.
			_skipped = skipped;
			UpdateSkippedNotice();
		}

		/// <summary>
		/// Cancels a running search.
		/// </summary>
		public void CancelSearch()
		{
			_cts?.Cancel();
		}

		/// <summary>
		/// Resolves a destination root to a file archive, unlocking encrypted destinations with the
		/// key cached by a previous backup run. Returns null when the destination cannot be searched;
		/// the reason is recorded in <paramref name="skipped"/>.
		/// </summary>
		private ArchiveSource OpenRootForSearch(string root, string pairName, List<SkippedRoot> skipped)
		{
			// A local root that does not exist right now (drive not connected) is missing, not
			// unreachable, so do not construct a local archive against it.
			if (!DestinationStorage.IsRemote(root) && !Directory.Exists(root))
			{
				// Checked before ArchiveSource.For, so a disconnected local drive is reported as
				// offline instead of unreachable.
				skipped.Add(new SkippedRoot(root, pairName, SkipReason.Offline));
				return null;
			}

			ArchiveSource archive = ArchiveSource.For(root);

			// A configured remote destination that could not be opened as remote is unreachable.
			// A failure to read the vault descriptor means the destination is locked, not unreachable.
			if (DestinationStorage.IsRemote(root) && !archive.IsRemote)
			{
				archive.Dispose();
				skipped.Add(new SkippedRoot(root, pairName, SkipReason.Unreachable));
				return null;
			}

			VaultDescriptor descriptor;
			try
			{
				descriptor = archive.TryLoadVaultDescriptor();
			}
			catch (Exception)
			{
				archive.Dispose();
				skipped.Add(new SkippedRoot(root, pairName, SkipReason.Locked));
				return null;
			}

			// No descriptor means the destination is not encrypted and can be read as is.
			if (descriptor == null)
			{
				return archive;
			}

			Vault vault = TryGetKnownVault(root, descriptor);
			if (vault == null)
			{
				archive.Dispose();
				skipped.Add(new SkippedRoot(root, pairName, SkipReason.Locked));
				return null;
			}

			return archive.WithVault(vault);
		}

		/// <summary>
		/// Key of an encrypted destination, unlocked either earlier in this search session (typed) or
		/// silently from the key cache of a previous backup run on this machine.
		/// </summary>
		private Vault TryGetKnownVault(string root, VaultDescriptor descriptor)
		{
			// Called from the search worker thread and from the UI thread, so the dictionary is
			// only touched under the lock.
			lock (_vaultLock)
			{
				if (_sessionVaults.TryGetValue(root, out Vault known))
				{
					return known;
				}
			}

			// A key cached by a regular backup run is reused silently. Without a cached key the
			// destination stays locked until the user unlocks it with the "Unlock" button.
			Vault vault = new VaultKeyCache(AppConfig.VaultKeyCacheDirectory).TryUnlock(descriptor.PairId, descriptor);
			if (vault != null)
			{
				lock (_vaultLock)
				{
					_sessionVaults[root] = vault;
				}
			}
			return vault;
		}

		/// <summary>
		/// Remembers a key unlocked during this search session, so the user is not asked again
		/// for the next search on the same window.
		/// </summary>
		private void RememberSessionVault(string root, Vault vault)
		{
			lock (_vaultLock)
			{
				// The replaced key is disposed, unless it is the same instance, since nothing else
				// keeps a reference to it in this control.
				if (_sessionVaults.TryGetValue(root, out Vault previous) && !ReferenceEquals(previous, vault))
				{
					previous.Dispose();
				}
				_sessionVaults[root] = vault;
			}
		}

		/// <summary>
		/// Builds the display name with the search text highlighted (case-insensitive, matches the
		/// search semantics). Wildcard searches (* or ?) are returned without highlighting.
		/// </summary>
		private static string BuildHighlightedName(string fileName, string searchText)
		{
			// An empty search text must return here. IndexOf with an empty string matches at pos,
			// so the loop would never advance.
			if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(searchText) || searchText.IndexOfAny(new[] { '*', '?' }) >= 0)
			{
				return fileName;
			}

			// 9 is the length of "<hl></hl>", enough for one match without regrowing.
			StringBuilder sb = new(fileName.Length + 9);
			int pos = 0;
			while (pos < fileName.Length)
			{
				// For "Report2024" and "port", this yields "Re<hl>port</hl>2024". Every
				// non-overlapping occurrence is marked, keeping the file name's own casing.
				int idx = fileName.IndexOf(searchText, pos, StringComparison.CurrentCultureIgnoreCase);
				if (idx < 0)
				{
					sb.Append(fileName, pos, fileName.Length - pos);
					break;
				}
				sb.Append(fileName, pos, idx - pos);
				sb.Append("<hl>").Append(fileName, idx, searchText.Length).Append("</hl>");
				pos = idx + searchText.Length;
			}
			return sb.ToString();
		}

		private static IEnumerable<SearchHit> EnumerateArchive(ArchiveSource archive, string root, string pairName, string pattern, string searchText, CancellationToken cancellationToken)
		{
			// Depth-first walk with an explicit stack, which avoids recursion on deep trees. The
			// method is an iterator, so the caller stopping at MaxResults stops the directory
			// reads too.
			Stack<string> pending = new();
			pending.Push(root);

			while (pending.Count > 0)
			{
				cancellationToken.ThrowIfCancellationRequested();
				string directory = pending.Pop();

				ArchiveDirectoryContent content = archive.ReadDirectory(directory);

				foreach (ArchiveFileEntry file in content.Files)
				{
					string fileName = Path.GetFileName(file.FullPath);
					// Matching is on the visible file name only, not the folder, and ignores case
					// like the highlighting.
					if (!System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(pattern.AsSpan(), fileName.AsSpan(), ignoreCase: true))
					{
						continue;
					}

					yield return new SearchHit
					{
						FileName = fileName,
						FileNameHighlighted = BuildHighlightedName(fileName, searchText),
						DirectoryPath = directory,
						FullPath = file.FullPath,
						SizeBytes = file.Length,
						Modified = file.LastWriteTime,
						PairName = pairName,
						Root = root,
						IsEncrypted = archive.IsEncrypted,
						IsObfuscated = archive.IsObfuscated
					};
				}

				foreach (string subDirectory in content.Directories)
				{
					pending.Push(subDirectory);
				}
			}
		}

		/// <summary>
		/// Distinct destination roots of all configured SyncPairs with the pair names using them.
		/// The search works on destination, not source, so it does not depend on the source folder,
		/// which may not even exist on this device.
		/// </summary>
		private static List<(string Root, string PairName)> GetDestinationRoots()
		{
			Dictionary<string, List<string>> map = new(StringComparer.OrdinalIgnoreCase);

			foreach (SyncPair pair in AppConfig.Settings.Pairs)
			{
				string root = pair.Right;
				if (string.IsNullOrWhiteSpace(root))
				{
					continue;
				}
				// Trailing separators are removed so "D:\Backup\" and "D:\Backup" are one root.
				// Case is also ignored by the map's comparer.
				root = root.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if (root.Length == 0)
				{
					continue;
				}

				if (!map.TryGetValue(root, out List<string> names))
				{
					names = new List<string>();
					map.Add(root, names);
				}
				// A root shared by several pairs is searched once. Each pair name is listed once,
				// e.g. "Photos, Videos".
				if (!string.IsNullOrEmpty(pair.Name) && !names.Contains(pair.Name))
				{
					names.Add(pair.Name);
				}
			}

			return map.Select(kvp => (kvp.Key, string.Join(", ", kvp.Value))).ToList();
		}

		/// <summary>
		/// Builds the notice box content for skipped destinations grouped by reason.
		/// Nothing is logged on the device side; the notice is shown to the user only.
		/// </summary>
		private void UpdateSkippedNotice()
		{
			if (_skipped.Count == 0)
			{
				SkippedPanel.Visibility = Visibility.Collapsed;
				return;
			}

			StringBuilder text = new();

			void AddGroup(SkipReason reason, string format)
			{
				// A pair without a name is shown by its root path.
				List<string> names = _skipped.Where(s => s.Reason == reason).Select(s => string.IsNullOrEmpty(s.PairName) ? s.Root : s.PairName).ToList();
				if (names.Count == 0)
				{
					return;
				}
				if (text.Length > 0)
				{
					text.AppendLine();
				}
				text.AppendFormat(CultureInfo.CurrentCulture, format, string.Join(", ", names));
			}

			AddGroup(SkipReason.Locked, Properties.Resources.SearchResults_Skipped_Locked);
			AddGroup(SkipReason.Offline, Properties.Resources.SearchResults_Skipped_Offline);
			AddGroup(SkipReason.Unreachable, Properties.Resources.SearchResults_Skipped_Unreachable);

			SkippedText.Text = text.ToString();
			// Unlock only makes sense for locked destinations. Offline and unreachable ones need
			// the user to reconnect.
			UnlockButton.Visibility = _skipped.Any(s => s.Reason == SkipReason.Locked) ? Visibility.Visible : Visibility.Collapsed;
			SkippedPanel.Visibility = Visibility.Visible;
		}

		private void Unlock_Click(object sender, RoutedEventArgs e)
		{
			// Only locked destinations are retried; a successful unlock re-runs the last search.
			Window owner = Window.GetWindow(this);
			bool unlocked = false;

			// Snapshot, because RunSearch below replaces _skipped.
			foreach (SkippedRoot skipped in _skipped.Where(s => s.Reason == SkipReason.Locked).ToList())
			{
				Vault vault = ArchiveUnlock.TryUnlock(skipped.Root, owner, out _);
				if (vault != null)
				{
					RememberSessionVault(skipped.Root, vault);
					unlocked = true;
				}
			}

			// Re-running the search is what picks up the now-remembered keys. If nothing was
			// unlocked, the results stay as they are.
			if (unlocked && _lastSearchText.Length > 0)
			{
				RunSearch(_lastSearchText);
			}
		}

		private void ResultsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (ResultsDataGrid.SelectedItem is SearchHit hit)
			{
				OpenFile(hit);
			}
		}

		private void ResultsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool hasSelection = ResultsDataGrid.SelectedItem is SearchHit;
			OpenFileButton.IsEnabled = hasSelection;
			SaveCopyButton.IsEnabled = hasSelection;
			OpenFolderButton.IsEnabled = hasSelection && ResultsDataGrid.SelectedItem is SearchHit h && !h.IsObfuscated;
		}

		private void OpenFile_Click(object sender, RoutedEventArgs e)
		{
			if (ResultsDataGrid.SelectedItem is SearchHit hit)
			{
				OpenFile(hit);
			}
		}

		private void OpenFolder_Click(object sender, RoutedEventArgs e)
		{
			if (ResultsDataGrid.SelectedItem is SearchHit hit)
			{
				OpenContainingFolder(hit);
			}
		}

		/// <summary>
		/// Raised when the user wants to return to the sync pair list.
		/// </summary>
		public event Action CloseRequested;

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			CloseRequested?.Invoke();
		}

		private async void OpenFile(SearchHit hit)
		{
			try
			{
				string openPath = hit.FullPath;
				if (hit.IsEncrypted)
				{
					// The hit is inside an archived container, app association cannot reach it directly.
					// Extract it decrypted into a temp folder and open that copy.
					Mouse.OverrideCursor = Cursors.Wait;
					try
					{
						// Decryption and copying can take long for large files, so they run off
						// the UI thread. The wait cursor is always reset in the finally block.
						openPath = await Task.Run(() => ExtractToTemp(hit));
					}
					finally
					{
						Mouse.OverrideCursor = null;
					}
				}

				Process.Start(new ProcessStartInfo(openPath) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(
						string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_OpenFile_Error, ex.Message),
						Properties.Resources.ApplicationName,
						MessageBoxButton.OK,
						MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Extracts a found file into a fresh temp folder, keeping its original name.
		/// The temp folder is left behind after the app closes; the copies are disposable.
		/// </summary>
		private string ExtractToTemp(SearchHit hit)
		{
			// A new GUID folder per extraction lets the copy keep its original name without
			// colliding with earlier copies of the same file.
			string tempDir = Path.Combine(Path.GetTempPath(), "OO AutoBackup", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(tempDir);

			string destinationPath = Path.Combine(tempDir, hit.FileName);
			CopyHitTo(hit, destinationPath);
			return destinationPath;
		}

		/// <summary>
		/// Streams a hit's content (decrypted when the container is encrypted) to a local
		/// destination path, without holding the whole file in memory - video files can be large.
		/// </summary>
		private void CopyHitTo(SearchHit hit, string destinationPath)
		{
			using ArchiveSource archive = ArchiveSource.For(hit.Root);
			VaultDescriptor descriptor = archive.TryLoadVaultDescriptor();
			if (descriptor != null)
			{
				// The key may have been dropped since the search ran. Failing here shows the error
				// box instead of writing unreadable data.
				Vault vault = TryGetKnownVault(hit.Root, descriptor) ?? throw new IOException(Properties.Resources.SearchResults_VaultNoLongerOpen);
				archive.WithVault(vault);
			}
			using Stream source = archive.OpenRead(hit.FullPath);
			using FileStream target = File.Create(destinationPath);
			source.CopyTo(target);
		}

		private async void SaveCopy_Click(object sender, RoutedEventArgs e)
		{
			if (ResultsDataGrid.SelectedItem is not SearchHit hit)
			{
				return;
			}

			SaveFileDialog dialog = new()
			{
				FileName = hit.FileName,
				OverwritePrompt = true
			};
			if (dialog.ShowDialog(Window.GetWindow(this)) != true)
			{
				return;
			}

			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				try
				{
					await Task.Run(() => CopyHitTo(hit, dialog.FileName));
				}
				finally
				{
					Mouse.OverrideCursor = null;
				}
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(
						string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_SaveCopy_Error, ex.Message),
						Properties.Resources.ApplicationName,
						MessageBoxButton.OK,
						MessageBoxImage.Error);
			}
		}

		private static void OpenContainingFolder(SearchHit hit)
		{
			try
			{
				// For a visible container the real file on disk carries the vault suffix.
				string path = hit.IsEncrypted && !hit.IsObfuscated
						? VaultFormat.AddSuffix(hit.FullPath)
						: hit.FullPath;
				// The quotes keep paths with spaces as one argument to the /select switch.
				Process.Start("explorer.exe", "/select,\"" + path + "\"");
			}
			catch (Exception ex)
			{
				MessageBoxEx.Show(
						string.Format(CultureInfo.CurrentCulture, Properties.Resources.SearchResults_OpenFile_Error, ex.Message),
						Properties.Resources.ApplicationName,
						MessageBoxButton.OK,
						MessageBoxImage.Error);
			}
		}
	}
}
