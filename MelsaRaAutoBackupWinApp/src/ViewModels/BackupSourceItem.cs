/*
 * Represents one selectable row of backup sources in one of three shapes: a plain folder path, an
 * additional backup job, or a group row covering several paths. Selected reads and writes backup
 * membership through the static BackupJobCollection and AppConfig, so toggling a row changes the
 * configuration itself rather than any local flag. A scan fills the file count and length
 * properties. Local figures are derived from them by subtracting the online-only totals, and each
 * setter raises change notices for every derived property that depends on it. SortKey puts the
 * category number in front of a name, so rows sort by category first and then alphabetically.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.Shared.Lib.UI.Support.Icons;
using Resources = MelsaRa.AutoBackup.WinApp.Properties.Resources;

namespace MelsaRa.AutoBackup.WinApp.ViewModels
{
    /// <summary>
    /// Row model for the standard-folders panel.
    /// </summary>
    public sealed class BackupSourceItem : ObservableObject, MelsaRa.Shared.Lib.DiskControls.FileBackup.IBackupSource
    {
        /// <summary>
        /// Picks the defaults for Category, Icon and CanRemove, and chooses how a non-group row
        /// toggles: Additional rows flip a job's Enabled flag, while the other groups add or remove
        /// folders.
        /// </summary>
        public enum SourceGroup { Common, OneDrive, Additional }

        /// <summary>
        /// Group-header sort categories, in display order.
        /// </summary>
        public enum SortCategory
        {
            /// <summary>
            /// The numeric value becomes the leading part of SortKey, so renumbering these members
            /// changes the order of the group headers.
            /// </summary>
            Library = 0,        // user Windows folders (Documents, Pictures, …)
            UserProfile = 1,    // profile-root personal files & folders
            ProfileFiles = 2,   // well-known profile file/folders
            AppData = 3,        // AppData data roots
            Cloud = 4,          // online OneDrive folders
            Custom = 5          // user-added custom folders
        }

        // Loaded once as a BitmapImage and frozen so it can be shared.
        private static readonly ImageSource CloudIcon = LoadCloudIcon();

        private static ImageSource LoadCloudIcon()
        {
            var image = new System.Windows.Media.Imaging.BitmapImage(
                new System.Uri("pack://application:,,,/MelsaRa.Shared.Lib.Images;component/Resources/backup/onedrive-account-18.png"));
            image.Freeze();
            return image;
        }

        private readonly SourceGroup _group;
        private readonly bool _includeSubfolders;
        private readonly BackupJob _job;
        private readonly IReadOnlyList<PairSource> _groupPaths;
        private readonly ImageSource _iconOverride;
        /// <summary>
        /// Null means Category falls back to the default derived from _group; assigning Category
        /// pins the bucket.
        /// </summary>
        private SortCategory? _category;
        /// <summary>
        /// Null means SortName uses the last segment of DisplayPath.
        /// </summary>
        private string _sortKeyOverride;
        private long _onlineOnlyCount;
        private long _onlineOnlyLength;
        private bool _isScanRunning;
        /// <summary>
        /// Both stay null until a scan sets them, which also keeps LocalFilesCount and
        /// LocalFilesLength null.
        /// </summary>
        private long? _filesCount;
        private long? _filesLength;

        /// <summary>
        /// Used for common and OneDrive folders, whose selection goes through BackupJobCollection
        /// by SourcePath. Passing SourceGroup.Additional here leaves no job, so Selected reads
        /// false and setting it changes nothing.
        /// </summary>
        public BackupSourceItem(string displayName, string path, SourceGroup group, bool includeSubfolders = true)
        {
            DisplayPath = displayName;
            SourcePath = path;
            _group = group;
            _includeSubfolders = includeSubfolders;
        }

        /// <summary>
        /// A null job gives an empty SourcePath, no subfolders, and a row that always reads
        /// unselected and ignores selection writes.
        /// </summary>
        public BackupSourceItem(string displayName, BackupJob job)
        {
            DisplayPath = displayName;
            SourcePath = job?.Source ?? string.Empty;
            _group = SourceGroup.Additional;
            _job = job;
            _includeSubfolders = job != null && job.IncludeSubfolders;
        }

        /// <summary>
        /// Collective group row: selecting it selects every path it represents,
        /// and it keeps its own icon and subtitle.
        /// </summary>
        public BackupSourceItem(string displayName, IReadOnlyList<PairSource> groupPaths,
            SourceGroup group, ImageSource icon, string subtitle = null)
        {
            DisplayPath = displayName;
            // For group rows SourcePath holds the subtitle text, not a folder. Icon therefore
            // depends on the icon passed in, because a null icon makes Icon look up the subtitle
            // as a folder.
            SourcePath = subtitle ?? string.Empty;
            _group = group;
            // Any non-null list makes IsGroup true, even an empty one, and such a row reads false
            // in Selected.
            _groupPaths = groupPaths;
            _iconOverride = icon;
            _includeSubfolders = true;
        }

        public bool IsExclusiveChoice { get; set; }
        public bool IsGroup => _groupPaths != null;
        /// <summary>
        /// Non-group rows return an empty array, so callers can enumerate without a null check.
        /// </summary>
        public IReadOnlyList<PairSource> GroupPaths => _groupPaths ?? System.Array.Empty<PairSource>();

        public BackupJob Job => _job;
        public bool IncludeSubfolders => _includeSubfolders;

        // Single file entries
        public bool IsFile => _job != null && _job.IsFile;

        public string DisplayPath { get; }
        public string SourcePath { get; }

        /// <summary>
        /// Example: a row with no category set and DisplayPath "C:\Data\Documents" gives "0
        /// Documents", and an Additional row named "Photos" gives "5 Photos". All categories are
        /// single digits, so plain string comparison keeps the numeric order.
        /// </summary>
        public string SortKey =>
            string.Format(CultureInfo.InvariantCulture, "{0} {1}", (int)Category, SortName);

        private string SortName
        {
            get
            {
                if (_sortKeyOverride != null)
                    return _sortKeyOverride;

                var name = DisplayPath ?? string.Empty;
                // Keeps the text after the last backslash or slash. With no separator, or with a
                // trailing one, the whole name is kept: "D:\Work\Reports" gives "Reports", but
                // "D:\Work\" stays as it is.
                int cut = name.LastIndexOfAny(new[] { '\\', '/' });
                return cut >= 0 && cut < name.Length - 1 ? name.Substring(cut + 1) : name;
            }
        }

        /// <summary>Group-header sort bucket; defaults from the source group (OneDrive → Cloud, Additional → Custom, else Library).</summary>
        public SortCategory Category
        {
            get => _category ?? (_group == SourceGroup.OneDrive ? SortCategory.Cloud
                 : _group == SourceGroup.Additional ? SortCategory.Custom : SortCategory.Library);
            set => _category = value;
        }

        /// <summary>Optional alphabetical sort override (defaults to the last part of the display name).</summary>
        public string SortKeyOverride { get => _sortKeyOverride; set => _sortKeyOverride = value; }

        /// <summary>
        /// Precedence: an explicit icon first, then the shared cloud bitmap for OneDrive rows, else
        /// a shell folder lookup on SourcePath. That lookup runs again on every read.
        /// </summary>
        public ImageSource Icon => _iconOverride ?? (IsOneDrive
            ? CloudIcon
            : IconHelper.FindIconForFolder(SourcePath, IconReader.IconSize.Large));

        public bool IsCommon => _group == SourceGroup.Common;
        public bool IsOneDrive => _group == SourceGroup.OneDrive;
        public bool CanRemove => _group == SourceGroup.Additional;

        /// <summary>True for OneDrive rows and for jobs whose source is a cloud location.</summary>
        public bool IsCloud => IsOneDrive || (_job != null && _job.IsCloudLocation);

        // Online-only (cloud storage-provider) content found by the scan.
        public long OnlineOnlyCount
        {
            get => _onlineOnlyCount;
            set
            {
                // Equal values raise nothing. A change also notifies the count-derived cloud,
                // local and location properties, because each of them reads _onlineOnlyCount.
                if (_onlineOnlyCount != value)
                {
                    _onlineOnlyCount = value;
                    RaisePropertyChanged(nameof(OnlineOnlyCount));
                    RaisePropertyChanged(nameof(CloudFilesCount));
                    RaisePropertyChanged(nameof(LocalFilesCount));
                    RaisePropertyChanged(nameof(LocationText));
                }
            }
        }

        public long OnlineOnlyLength
        {
            get => _onlineOnlyLength;
            set
            {
                if (_onlineOnlyLength != value)
                {
                    _onlineOnlyLength = value;
                    RaisePropertyChanged(nameof(OnlineOnlyLength));
                    RaisePropertyChanged(nameof(CloudFilesLength));
                    RaisePropertyChanged(nameof(LocalFilesLength));
                    RaisePropertyChanged(nameof(LocationText));
                }
            }
        }

        // Null when the folder holds no cloud files, so the row stays hidden.
        public long? CloudFilesCount => _onlineOnlyCount > 0 ? _onlineOnlyCount : (long?)null;
        /// <summary>
        /// Gated on the count, not the length, so a length reported without any counted files still
        /// yields null.
        /// </summary>
        public long? CloudFilesLength => _onlineOnlyCount > 0 ? _onlineOnlyLength : (long?)null;

        // Location line: the online-only suffix with its size when cloud files
        // were found, else "Local".
        public string LocationText
        {
            get
            {
                if (_onlineOnlyCount > 0)
                {
                    // The count is formatted with group separators in the current culture, e.g.
                    // 1234 becomes "1,234" in an English culture. A negative length is clamped to
                    // zero before byte conversion, and an empty size text leaves the suffix
                    // without brackets.
                    string cloudSuffix = string.Format(CultureInfo.CurrentCulture, Resources.BackupJobItems_OnlineOnly_Suffix, _onlineOnlyCount.ToString("N0", CultureInfo.CurrentCulture));
                    string lengthText = Converter.ConvertBytes(System.Math.Max(0L, _onlineOnlyLength), 2, false);
                    return string.IsNullOrEmpty(lengthText)
                        ? cloudSuffix
                        : string.Format(CultureInfo.CurrentCulture, "{0} ({1})", cloudSuffix, lengthText);
                }

                return Resources.Backup_Location_Local;
            }
        }

        // Count-in-progress indicator.
        public bool IsScanRunning
        {
            get => _isScanRunning;
            set
            {
                if (_isScanRunning != value)
                {
                    _isScanRunning = value;
                    RaisePropertyChanged(nameof(IsScanRunning));
                }
            }
        }

        public bool? Selected
        {
            // Tri-state: null (indeterminate) when only some of the group's paths are in backup.
            get
            {
                // Blank member paths are skipped and not counted. Example: three usable paths with
                // two in backup reads null; all three reads true; none, or no usable paths, reads
                // false.
                if (IsGroup)
                {
                    int selectedCount = 0, total = 0;
                    foreach (var member in _groupPaths)
                    {
                        if (string.IsNullOrWhiteSpace(member.Path))
                            continue;

                        total++;
                        if (BackupJobCollection.ContainsVisibleFolderInBackup(member.Path))
                            selectedCount++;
                    }

                    if (total == 0 || selectedCount == 0)
                        return false;
                    return selectedCount == total ? (bool?)true : null;
                }

                // Additional rows mirror their job's Enabled flag. Other rows ask whether
                // SourcePath is a visible folder in the backup.
                return _group == SourceGroup.Additional
                    ? _job != null && _job.Enabled
                    : BackupJobCollection.ContainsVisibleFolderInBackup(SourcePath);
            }
            set
            {
                // Any value other than true, including null, is treated as deselect.
                bool isSelected = value == true;
                bool? current = Selected;
                // Returns early when the state already matches. A partial group (null) continues
                // for either value, so true completes the group and false clears it.
                if (isSelected ? current == true : current == false)
                    return;

                if (IsGroup)
                {
                    foreach (var member in _groupPaths)
                    {
                        if (string.IsNullOrWhiteSpace(member.Path))
                            continue;

                        // Each member is added with its own subfolder flag, and configuration is
                        // saved once after the whole loop rather than per path.
                        if (isSelected)
                            BackupJobCollection.AddFolderToBackup(member.Path, System.DateTime.Now, null, member.IncludeSubfolders, false, false);
                        else
                            BackupJobCollection.RemoveFolderFromBackup(member.Path);
                    }
                    AppConfig.Save(true);
                    RaisePropertyChanged(nameof(Selected));
                    return;
                }

                if (_group == SourceGroup.Additional)
                {
                    if (_job != null)
                    {
                        // Additional rows never add or remove folders; they only flip the job's
                        // flag. A null job leaves nothing to change, but the notice below is still
                        // raised.
                        _job.Enabled = isSelected;
                        AppConfig.Save(true);
                    }
                }
                else if (isSelected)
                {
                    BackupJobCollection.AddFolderToBackup(SourcePath, System.DateTime.Now, null, _includeSubfolders, false, true);
                }
                else
                {
                    BackupJobCollection.RemoveFolderFromBackup(SourcePath);
                }

                // Bindings re-read Selected, which recomputes it from BackupJobCollection or the
                // job.
                RaisePropertyChanged(nameof(Selected));
            }
        }

        public long? FilesCount
        {
            get => _filesCount;
            set
            {
                // LocalFilesCount is derived from this value, so it is notified too.
                if (_filesCount != value)
                {
                    _filesCount = value;
                    RaisePropertyChanged(nameof(FilesCount));
                    RaisePropertyChanged(nameof(LocalFilesCount));
                }
            }
        }

        public long? FilesLength
        {
            get => _filesLength;
            set
            {
                if (_filesLength != value)
                {
                    _filesLength = value;
                    RaisePropertyChanged(nameof(FilesLength));
                    RaisePropertyChanged(nameof(LocalFilesLength));
                }
            }
        }

        /// <summary>
        /// Example: FilesCount 100 with 30 online-only gives 70. If online-only exceeds the scanned
        /// total, the result clamps to 0 instead of going negative.
        /// </summary>
        public long? LocalFilesCount => _filesCount.HasValue
            ? System.Math.Max(0L, _filesCount.Value - _onlineOnlyCount) : (long?)null;
        public long? LocalFilesLength => _filesLength.HasValue
            ? System.Math.Max(0L, _filesLength.Value - _onlineOnlyLength) : (long?)null;
    }
}
