/*
 * Lets the user pick and check the folder a backup is written to, or a restore is read from or
 * written to, depending on Mode. On load it fills the path box from AppConfig for the current mode
 * and wires the drive list callbacks. In Backup-To mode only, it also creates a list of managed
 * destinations whose select, change and clear events lead to SetTargetDrive,
 * ReapplySelectedDestination and ClearTargetSelection. Nearly every path change ends in
 * UpdateStatsAndButtons, which shows the mode's info text, the free-space verdict, the sub-path
 * line and the OK button state. Two flags hold shared state: one records whether the path box had
 * keyboard focus at the last change, and the other stops the sub-path box and the path box from
 * echoing each other's edits. The owner reads the result through GetTargetPath and
 * CallAfterFinishedFunction.
 */
using Microsoft.Win32;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibUI.UIElements;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.DiskControls.BackupDestination;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelsaRa.AutoBackup.WinApp.UI.MainControls
{


    /// <summary>
    /// Interaction logic for TargetPathControl.xaml
    /// </summary>
    public partial class TargetPathControl : System.Windows.Controls.UserControl
    {
        /// <summary>Minimum free space needed on the target (set per page via <see cref="MinimumSpaceRequired"/>).</summary>
        private long _MinimumSpaceRequired = 0;

        /// <summary>Source-drive callback passed to the destinations control.</summary>
        private System.Func<System.Collections.Generic.List<string>> _sourceDrivesCallback;

        /// <summary>The list of managed destinations (Backup-To mode only).</summary>
        private BackupDestinationsControl _destinationsControl;

        /// <summary>Access to the managed destinations.</summary>
        private MelsaRa.AutoBackup.WinApp.Logic.BackupDestinationService _destinationService;

        /// <summary>Environment handed to the destinations control.</summary>
        private BackupDestinationEnvironment _destinationEnvironment;

        /// <summary>True while the target path was last changed by the user typing in it.</summary>
        private bool _pathTypedByUser;

        /// <summary>True while the sub-path box is updated from code.</summary>
        private bool _syncingDestinationPathEdit;

        /// <summary>Where do we copy what?</summary>
        public enum ModeType
        {
            /// <summary>
            /// None picks no folder template in TemplateForMode and an empty path on load. In
            /// UpdateStatsAndButtons it shows no info text and falls through to the exists-based
            /// invalid check.
            /// </summary>
            None = 0,
            BackupTo,
            RestoreFrom,
            RestoreTo,
        }

        /// <summary>The estimated size the current page needs on the target (byte). Pass 0 to clear.</summary>
        public long MinimumSpaceRequired
        {
            get => _MinimumSpaceRequired;
            set
            {
                // Only a real change reaches the destinations list and triggers a full refresh, so
                // setting the same size again does nothing.
                if (value != _MinimumSpaceRequired)
                {
                    _MinimumSpaceRequired = value;
                    // The destinations list exists only after InitBackupDestinations has run in
                    // Backup-To mode. It gets the stored value when it is created.
                    if (_destinationsControl != null)
                    {
                        _destinationsControl.EstimatedBackupSize = value;
                    }
                    UpdateStatsAndButtons();
                }
            }
        }

        /// <summary>Source volumes the target must not conflict with.</summary>
        public System.Func<System.Collections.Generic.List<string>> GetSourceDrivesCallback
        {
            // The getter reads from the destination environment, so it returns null until
            // InitBackupDestinations has created it, even after a value was set.
            get => _destinationEnvironment?.GetSourceDriveRootsCallback;
            set
            {
                // The value is kept in a field so InitBackupDestinations can hand it to an
                // environment created later.
                _sourceDrivesCallback = value;
                if (_destinationEnvironment != null)
                {
                    _destinationEnvironment.GetSourceDriveRootsCallback = value;
                }
            }
        }

        /// <summary>The requester that decides in which way we will copy.</summary>
        public static readonly DependencyProperty ModeProperty =
          DependencyProperty.Register("Mode", typeof(ModeType), typeof(TargetPathControl));

        /// <summary>The requester that decides in which way we will copy.</summary>
        public ModeType Mode
        {
            get => (ModeType)GetValue(ModeProperty);
            set
            {
                // WPF bindings and XAML attribute values call SetValue directly and skip this CLR
                // setter, so UpdateButtons runs here only when Mode is assigned from code.
                SetValue(ModeProperty, value);
                UpdateButtons();
            }
        }

        /// <summary>Asks owner (dialog) to close after click on Cancel and OK.</summary>
        public System.Action<bool> CallAfterFinishedFunction { get; set; }

        /// <summary>Sets the formatted intro text shown in Backup-To mode.</summary>
        public void SetBackupToIntro(string formattedText)
        {
            TextBlockHelper.SetFormattedText(TargetPathControl_BackupToInfo, formattedText);
        }

        /// <summary>True if this target path will be used in a synchronization, false for a normal backup.</summary>
        public bool IsSyncTarget { get; set; }

        /// <summary>Asks whether the chosen path is used verbatim - when true, an exact root path is reported as a warning.</summary>
        public System.Func<bool> UsesChosenPathVerbatimCallback { get; set; }

        /// <summary>The managed destination the user picked from the list.</summary>
        private string _destinationRoot = string.Empty;

        public TargetPathControl()
        {
            // Ist wegen DataContext wichtig (binden an sich selbst)
            DataContext = this;

            // DataContext is assigned before InitializeComponent builds the XAML tree, so the
            // bindings created there resolve against this control.
            Init();
        }

        private void Init()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the raw box text. That can be a local path, a remote address or an empty string,
        /// and it is not checked again here.
        /// </summary>
        public string GetTargetPath()
        {
            return TargetPath.Text;
        }

        public void SetTargetPathExternal(string path)
        {
            // Passing false for focus keeps the keyboard where it is when the owner injects a
            // path.
            SetTargetPath(path, false);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In Backup-To mode a configured target path replaces any injected path. An injected
            // path survives only when the configured one is empty. If both are empty, the box is
            // set to empty.
            if (Mode == ModeType.BackupTo)
            {
                if (IsTargetPathEmpty ||
                   !string.IsNullOrEmpty(AppConfig.Settings.Target.Path))
                {
                    SetTargetPath(AppConfig.Settings.Target.Path);
                }
            }
            else if (Mode == ModeType.RestoreFrom)
            {
                // The null-conditional access passes null when no restore source is configured,
                // and SetTargetPath turns that into an empty box.
                SetTargetPath(AppConfig.RestoreFrom?.Path);
            }
            else if (Mode == ModeType.RestoreTo)
            {
                SetTargetPath(AppConfig.RestoreTo?.Path);
            }
            else
            {
                SetTargetPath(string.Empty);
            }

            // Callbacks are wired on every Loaded event. Assigning them again replaces the earlier
            // values, so repeated loads do not stack handlers.
            SelectDriveDeviceControl.DriveSelectedCallback = SetTargetDrive;
            SelectDriveDeviceControl.DrivesUpdatedCallback = DrivesUpdated;

            if (Mode == ModeType.BackupTo)
            {
                // Loaded can fire more than once in WPF, so InitBackupDestinations guards itself
                // against building a second list.
                InitBackupDestinations();
            }

            UpdateStatsAndButtons();
        }

        /// <summary>
        /// Creates the list of managed destinations in DestinationsHost (Backup-To mode), once.
        /// </summary>
        private void InitBackupDestinations()
        {
            // The null check makes this run once per control instance, however often Loaded fires.
            if (_destinationsControl != null)
            {
                return;
            }

            _destinationService = new MelsaRa.AutoBackup.WinApp.Logic.BackupDestinationService();
            // The callback stored in _sourceDrivesCallback is handed over here, so a callback set
            // before loading still reaches the list.
            _destinationEnvironment = new BackupDestinationEnvironment { GetSourceDriveRootsCallback = _sourceDrivesCallback };
            _destinationsControl = new BackupDestinationsControl(_destinationService, _destinationEnvironment)
            {
                EstimatedBackupSize = _MinimumSpaceRequired
            };
            _destinationsControl.DestinationSelected += DestinationsControl_DestinationSelected;
            _destinationsControl.DestinationsChanged += DestinationsControl_DestinationsChanged;
            _destinationsControl.SelectionCleared += DestinationsControl_SelectionCleared;
            DestinationsHost.Content = _destinationsControl;
            // Runs after the handlers are attached and the list is hosted, so a path injected
            // before loading selects its matching destination box.
            PreselectFromTargetPath();
        }

        /// <summary>
        /// Preselects the default destination when the target is still empty.
        /// </summary>
        public void AutoSelectDestinationIfEmpty()
        {
            // An existing path is left alone, so this never overwrites a choice the user or owner
            // already made.
            if (!IsTargetPathEmpty)
            {
                return;
            }

            BackupDestinationEntry fallback = MelsaRa.AutoBackup.WinApp.Logic.BackupDestinationService.GetDefaultDestination();
            if (fallback == null)
            {
                return;
            }

            if (_destinationsControl != null)
            {
                // The list highlight is set only when the list exists. The target path is built
                // from the fallback either way.
                _destinationsControl.SelectedDestinationId = fallback.Id;
            }
            SetTargetDrive(fallback.Path);
        }

        /// <summary>Highlights the destination box the injected TargetPath lies under, without moving the Target.</summary>
        private void PreselectFromTargetPath()
        {
            // Needs the list, the service and a non-empty path. Without any of them there is
            // nothing to match, and nothing is selected.
            if (_destinationsControl == null || _destinationService == null || IsTargetPathEmpty)
            {
                return;
            }

            string path = TargetPath.Text;
            BackupDestination best = null;
            foreach (BackupDestination d in _destinationService.GetAll())
            {
                // The longest matching destination wins. For example, with destinations D:\ and
                // D:\Backups and the path D:\Backups\Job, both match and D:\Backups is chosen.
                // Unlike SetTargetDrive, the path text is never changed here.
                if (IsPathUnderDestination(path, d.PathOrUri) && (best == null || d.PathOrUri.Length > best.PathOrUri.Length))
                {
                    best = d;
                }
            }

            if (best != null)
            {
                _destinationsControl.SelectedDestinationId = best.Id;
                _destinationRoot = best.PathOrUri;
            }
        }

        /// <summary>Clears the remembered destination selection (destinations choice) and the target path.</summary>
        private void ClearTargetSelection()
        {
            // The root is cleared before the path, so the sub-path line refreshed by the text
            // change shows no root.
            _destinationRoot = string.Empty;
            SetTargetPath(string.Empty, false);
            UpdateStatsAndButtons();
        }

        /// <summary>Re-applies the selected destination after the destination list changed.</summary>
        private void ReapplySelectedDestination()
        {
            string id = _destinationsControl?.SelectedDestinationId;
            // No selection, or no service outside Backup-To mode, means there is nothing to
            // re-apply.
            if (string.IsNullOrEmpty(id) || _destinationService == null)
            {
                return;
            }

            BackupDestination d = _destinationService.GetAll().Find(x => x.Id == id);
            // A selected id that is no longer in the list, such as a removed destination, leaves
            // the path and root as they are.
            if (d == null)
            {
                return;
            }

            // If the destination's path was changed so the current target no longer lies under it,
            // a fresh target with a new dated subfolder is built from the new path.
            if (!IsPathUnderDestination(TargetPath.Text, d.PathOrUri))
            {
                SetTargetDrive(d.PathOrUri);
                return;
            }

            _destinationRoot = d.PathOrUri;

            // The target path stays the same - refresh the path line for the destination.
            if (Mode == ModeType.BackupTo)
            {
                UpdateDestinationPathLine();
            }
        }

        /// <summary>True if <paramref name="path"/> is <paramref name="destinationPath"/> or a folder below it.</summary>
        private static bool IsPathUnderDestination(string path, string destinationPath)
        {
            // An empty path or destination never matches, so an empty target is never "under" any
            // destination.
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(destinationPath))
            {
                return false;
            }

            // Trailing separators are trimmed so that D:\Backups\ and D:\Backups match alike, and
            // the boundary check below can look at the next character.
            string trimmedRoot = destinationPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!path.StartsWith(trimmedRoot, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // This boundary check stops D:\BackupsOld from counting as under D:\Backups. The
            // character after the prefix must be a separator, or the path must end there. Matching
            // ignores case.
            return path.Length == trimmedRoot.Length
                || path[trimmedRoot.Length] == Path.DirectorySeparatorChar
                || path[trimmedRoot.Length] == Path.AltDirectorySeparatorChar;
        }

        /// <summary>Refreshes the destination list or the drives list.</summary>
        public void RefreshDestinationViews()
        {
            // Backup-To mode shows the managed destinations list instead of the drive list. The
            // null-conditional skips the refresh when the list has not been created yet.
            if (Mode == ModeType.BackupTo)
            {
                _destinationsControl?.Refresh();
                return;
            }

            SelectDriveDeviceControl.Update();
        }

        private void SetTargetPath(string path, bool setFocus = true)
        {
            // An empty or null path clears the box. Otherwise the caret is put at the end so the
            // deepest folder stays in view.
            if (!string.IsNullOrEmpty(path))
            {
                TargetPath.Text = path;
                TargetPath.CaretIndex = path.Length;
            }
            else
            {
                TargetPath.Text = "";
                TargetPath.CaretIndex = 0;
            }

            if (setFocus)
            {
                // Both calls are used: FocusManager sets the logical focus within this control's
                // focus scope, and Keyboard.Focus moves the real keyboard focus.
                FocusManager.SetFocusedElement(this, TargetPath);
                Keyboard.Focus(TargetPath);
            }
        }

        private void DrivesUpdated()
        {
            // A changed drive list can change the free space or whether the target's drive exists,
            // so the whole status is re-evaluated.
            UpdateStatsAndButtons();
        }

        /// <summary>Remote destinations are written verbatim, no "FenviLio-..." folder is added below them.</summary>
        private static bool IsRemoteDestinationUri(string path) => BackupDestinationUri.IsRemoteUri(path);

        /// <summary>
        /// Sets the target path from a destination (file browser, drives list, managed destination...).
        /// </summary>
        private void SetTargetDrive(string path)
        {
            // The chosen root is remembered before any subfolder is added, so the sub-path line
            // can show everything below it as editable.
            string root = path ?? string.Empty;
            _destinationRoot = root;

            if (IsRemoteDestinationUri(root))
            {
                // Remote destinations are written verbatim - no "FenviLio-..." folder below them.
                SetTargetPath(root, false);
                return;
            }

            string newPath = root;
            // With the setting off, or with an empty expanded template, the target is the chosen
            // root itself.
            if (AppConfig.Settings.AddPathToTargetDevice)
            {
                string template = TemplateForMode();
                string subPath = TargetFolderTemplate.Expand(template, DateTime.Now);
                if (subPath.Length > 0)
                {
                    newPath = Path.Combine(root, subPath);
                    // If the dated folder exists, suffixes _1, _2 and so on are tried. After the
                    // name with _999 has been produced, count reaches 1000 and the loop stops.
                    int count = 1;
                    while (FileOps.DirectoryExists(newPath) && count < 1000)
                    {
                        newPath = Path.Combine(root, string.Format("{0}_{1}", subPath, count));
                        count++;
                    }

                    // In that case the target falls back to the bare root instead of a suffixed
                    // subfolder.
                    if (count == 1000)
                    {
                        newPath = root;
                    }
                }
            }

            SetTargetPath(newPath, false);
        }

        /// <summary>
        /// Backup-To mode picks the sync or the backup template based on IsSyncTarget, and
        /// Restore-To mode picks the restore template. RestoreFrom and None get an empty template,
        /// so SetTargetDrive adds no subfolder for them.
        /// </summary>
        private string TemplateForMode()
        {
            if (Mode == ModeType.BackupTo)
            {
                return IsSyncTarget ? TargetFolderTemplates.Sync : TargetFolderTemplates.Backup;
            }

            if (Mode == ModeType.RestoreTo)
            {
                return TargetFolderTemplates.Restore;
            }

            return string.Empty;
        }

        /// <summary>
        /// A cancelled dialog returns an empty result. The box keeps its text, but the status is
        /// refreshed anyway.
        /// </summary>
        private void Target_BrowseForFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string path = Browse(TargetPath.Text);
            if (!string.IsNullOrEmpty(path))
            {
                SetTargetPath(path);
            }
            UpdateStatsAndButtons();
        }

        /// <summary>
        /// Changes made while another element has keyboard focus count as not typed. That includes
        /// edits that come through the sub-path box. Only typed paths show the plain "invalid"
        /// label.
        /// </summary>
        private void TargetPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            _pathTypedByUser = TargetPath.IsKeyboardFocusWithin;
            UpdateStatsAndButtons();
        }

        /// <summary>
        /// Thin wrapper around the shared folder dialog, which starts at the current box text.
        /// </summary>
        private static string Browse(string initialPath)
        {
            return FileDialogs.BrowseForFolder(initialPath);
        }

        /// <summary>
        /// Checks the box text as it is, so a remote address or an invalid path is treated as a
        /// missing folder.
        /// </summary>
        private bool DoesTargetPathExist => FileOps.DirectoryExists(TargetPath.Text);

        /// <summary>
        /// Backup-To mode checks the sub-path for ".." first. After that, remote addresses and
        /// local paths are judged by separate rules.
        /// </summary>
        private bool IsTargetPathValid
        {
            get
            {
                // The sub-path box must not climb out of the destination folder.
                if (Mode == ModeType.BackupTo && LeavesDestination(DestinationPathEdit?.Text))
                {
                    return false;
                }

                if (IsRemoteDestinationUri(TargetPath.Text))
                {
                    return BackupDestinationUri.IsWellFormedRemoteUri(TargetPath.Text);
                }

                return IsValidLocalTargetPath(TargetPath.Text);
            }
        }

        /// <summary>Characters not allowed in a local target path below its root.</summary>
        private static readonly char[] InvalidTargetPathChars = {'<', '>', '"', '|', '?', '*', ':'};

        /// <summary>
        /// Rejects empty and blank input and embedded null characters first. A path that makes
        /// GetPathRoot throw is also rejected.
        /// </summary>
        private static bool IsValidLocalTargetPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (path.IndexOf('\0') >= 0)
            {
                return false;
            }

            string root;
            try
            {
                root = Path.GetPathRoot(path) ?? string.Empty;
            }
            catch
            {
                return false;
            }

            // A path with no root, such as a relative folder name, cannot be a target.
            if (root.Length == 0)
            {
                return false;
            }

            // The root is skipped here, so the colon in D:\ is allowed. D:\a:b fails because a
            // colon follows the root. The last check is left to FileOps.IsPathValid.
            if (path.Substring(root.Length).IndexOfAny(InvalidTargetPathChars) >= 0)
            {
                return false;
            }

            return FileOps.IsPathValid(path);
        }

        /// <summary>True for a well-formed local path whose volume is currently absent (a removable drive not connected).</summary>
        private static bool IsDriveCurrentlyAbsent(string path)
        {
            // Blank paths and remote addresses never count as a missing drive.
            if (string.IsNullOrWhiteSpace(path) || IsRemoteDestinationUri(path))
            {
                return false;
            }

            string root;
            try
            {
                root = Path.GetPathRoot(path) ?? string.Empty;
            }
            catch
            {
                return false;
            }

            if (root.Length == 0)
            {
                return false;
            }

            // Only the character check (as in IsValidLocalTargetPath), not FileOps.IsPathValid.
            if (path.Substring(root.Length).IndexOfAny(InvalidTargetPathChars) >= 0)
            {
                return false;
            }

            // For example, E:\Backups gives true when no E:\ root exists.
            // UpdateDestinationPathStatus uses this to show a neutral "not connected" note instead
            // of an error.
            return !FileOps.DirectoryExists(root);
        }

        /// <summary>
        /// Whitespace counts as not empty here, so a blank path is non-empty but invalid.
        /// </summary>
        private bool IsTargetPathEmpty => string.IsNullOrEmpty(TargetPath.Text);

        /// <summary>
        /// Prefers the root reported by the drive info. If that gives nothing, it falls back to
        /// GetPathRoot, and a path that makes GetPathRoot throw yields null. The result is passed
        /// through FileOps.RemoveLastDirectorySeparator for display.
        /// </summary>
        private string TargetRootDisplay()
        {
            string root = FileOps.GetDriveInfo(TargetPath.Text)?.RootDirectory.ToString();
            if (string.IsNullOrEmpty(root))
            {
                try
                {
                    root = Path.GetPathRoot(TargetPath.Text);
                }
                catch
                {
                    root = null;
                }
            }

            return FileOps.RemoveLastDirectorySeparator(root);
        }

        /// <summary>Free space on the target volume in bytes.</summary>
        public long AvailableFreeSpaceOnTarget
        {
            get
            {
                // Returns 0 for an invalid path, for a remote address and when the free-space
                // lookup fails. The second result of TryGet is discarded.
                return IsTargetPathValid && !IsRemoteDestinationUri(TargetPath.Text) && DestinationFreeSpace.TryGet(TargetPath.Text, out long available, out _)
                    ? available
                    : 0;
            }
        }

        /// <summary>Whether the "back up anyway" override checkbox is on (only ever visible/checked for a BackupTo target).</summary>
        public bool IgnoreFreeSpace => Backup_Target_IgnoreFreeSpace.IsChecked ?? false;

        /// <summary>
        /// True if the target is remote or has enough free space for <see cref="MinimumSpaceRequired"/>.
        /// This can also be overridden via <see cref="IgnoreFreeSpace"/>.
        /// </summary>
        public bool IsEnoughFreeSpaceAvailable => IsRemoteDestinationUri(TargetPath.Text)
            ? true
            : IgnoreFreeSpace || AvailableFreeSpaceOnTarget > MinimumSpaceRequired;

        /// <summary>Updates drive details on free space and activates the Ok button.</summary>
        private void UpdateStatsAndButtons()
        {
            if (Mode == ModeType.BackupTo)
            {
                TargetPathControl_BackupToInfo.Visibility = Visibility.Visible;
                TargetPathControl_RestoreFromInfo.Visibility = Visibility.Collapsed;
                TargetPathControl_RestoreToInfo.Visibility = Visibility.Collapsed;
                StatusMessagesPanel.Visibility = Visibility.Collapsed;

                UpdateDestinationPathLine();
                UpdateIgnoreFreeSpaceOption();
                UpdateButtons();
                return;
            }
            else if (Mode == ModeType.RestoreFrom)
            {
                TargetPathControl_BackupToInfo.Visibility = Visibility.Collapsed;
                TargetPathControl_RestoreFromInfo.Visibility = Visibility.Visible;
                TargetPathControl_RestoreToInfo.Visibility = Visibility.Collapsed;
                StatusMessagesPanel.Visibility = Visibility.Visible;
                // The restore source needs no free space, so the drive info and "will be created"
                // labels stay off.
                Backup_Target_DriveInfo.Visibility = Visibility.Collapsed;
                Backup_Target_FolderWillBeCreated.Visibility = Visibility.Collapsed;

            }
            else if (Mode == ModeType.RestoreTo)
            {
                TargetPathControl_BackupToInfo.Visibility = Visibility.Collapsed;
                TargetPathControl_RestoreFromInfo.Visibility = Visibility.Collapsed;
                TargetPathControl_RestoreToInfo.Visibility = Visibility.Visible;
                StatusMessagesPanel.Visibility = Visibility.Visible;
                // The "folder will be created" note needs a path that passes validation but has no
                // existing folder yet.
                Backup_Target_FolderWillBeCreated.Visibility = (IsTargetPathValid && !DoesTargetPathExist) ? Visibility.Visible : Visibility.Collapsed;
            }

            // This free-space section is reached only by Restore-To, because Backup-To returned
            // above. The comparison is strict: when the lookup fails, the available space is 0, so
            // even a requirement of 0 shows "not enough". The override checkbox is shown only in
            // Backup-To mode.
            if (Mode == ModeType.BackupTo || Mode == ModeType.RestoreTo)
            {
                if (IsTargetPathValid && IsEnoughFreeSpaceAvailable)
                {
                    string targetRootDevice = TargetRootDisplay();
                    Backup_Target_DriveInfo.Visibility = Visibility.Visible;
                    Backup_Target_NotEnoughDiskSpace.Visibility = Visibility.Collapsed;
                    Backup_Target_Invalid.Visibility = Visibility.Collapsed;
                    Backup_Target_DriveInfo.Content = string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Backup_Target_DriveInfo_Template,
                        targetRootDevice,
                        Converter.ConvertBytes((ulong)AvailableFreeSpaceOnTarget, 2, true),
                        Converter.ConvertBytes((ulong)MinimumSpaceRequired, 2, true));
                }
                else if (IsTargetPathValid && !IsEnoughFreeSpaceAvailable)
                {
                    string targetRootDevice = TargetRootDisplay();
                    Backup_Target_DriveInfo.Visibility = Visibility.Collapsed;
                    Backup_Target_NotEnoughDiskSpace.Visibility = Visibility.Visible;
                    Backup_Target_Invalid.Visibility = Visibility.Collapsed;
                    Backup_Target_NotEnoughDiskSpace.Content = string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.Backup_Target_NotEnoughDiskSpace_Template,
                        targetRootDevice,
                        Converter.ConvertBytes((ulong)MinimumSpaceRequired, 2, true),
                        Converter.ConvertBytes((ulong)AvailableFreeSpaceOnTarget, 2, true));
                }
                else
                {
                    Backup_Target_DriveInfo.Visibility = Visibility.Collapsed;
                    Backup_Target_NotEnoughDiskSpace.Visibility = Visibility.Collapsed;
                    // The invalid label needs a non-empty, invalid path that the user typed, so
                    // paths set from code do not show it.
                    Backup_Target_Invalid.Visibility = (!IsTargetPathValid && !IsTargetPathEmpty && _pathTypedByUser) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else
            {
                Backup_Target_DriveInfo.Visibility = Visibility.Collapsed;
                Backup_Target_NotEnoughDiskSpace.Visibility = Visibility.Collapsed;
                // In RestoreFrom and None modes, a folder that does not exist counts as invalid,
                // but only if it was typed.
                Backup_Target_Invalid.Visibility = (DoesTargetPathExist || IsTargetPathEmpty || !_pathTypedByUser) ? Visibility.Collapsed : Visibility.Visible;
            }

            // Outside Backup-To mode this hides the override checkbox and unchecks it, so an
            // override set in another mode cannot carry over.
            UpdateIgnoreFreeSpaceOption();

            // Stable-height panel: hide the collapsed labels instead of collapsing them,
            // so the controls below don't jump.
            HideInsteadOfCollapse(Backup_Target_Invalid);
            // Only labels that are collapsed become hidden. Visible labels are not changed.
            HideInsteadOfCollapse(Backup_Target_NotEnoughDiskSpace);
            HideInsteadOfCollapse(Backup_Target_DriveInfo);
            HideInsteadOfCollapse(Backup_Target_FolderWillBeCreated);

            // The buttons are updated last, after the checkbox may have been unchecked, so the OK
            // state reflects the current override.
            UpdateButtons();
        }

        /// <summary>
        /// The "back up anyway" opt-in checkbox - only on a BackupTo target whose path is a *local* folder
        /// that doesn't have enough free space, and unchecked the moment it no longer applies, so a stale
        /// override can't silently stick around.
        /// </summary>
        private void UpdateIgnoreFreeSpaceOption()
        {
            // This uses the raw space comparison, not IsEnoughFreeSpaceAvailable. Checking the box
            // must not make it count as no longer needed and uncheck itself.
            bool applies = Mode == ModeType.BackupTo &&
                IsTargetPathValid &&
                !IsRemoteDestinationUri(TargetPath.Text) &&
                !(AvailableFreeSpaceOnTarget > MinimumSpaceRequired);

            Backup_Target_IgnoreFreeSpace.Visibility = applies ? Visibility.Visible : Visibility.Collapsed;
            if (!applies && (Backup_Target_IgnoreFreeSpace.IsChecked ?? false))
            {
                Backup_Target_IgnoreFreeSpace.IsChecked = false;
            }
        }

        private void Backup_Target_IgnoreFreeSpace_Changed(object sender, RoutedEventArgs e)
        {
            // Checking or unchecking the override changes IsEnoughFreeSpaceAvailable, so the
            // labels and the OK button are re-evaluated.
            UpdateStatsAndButtons();
        }

        /// <summary>Shows the selected destination and the editable sub-path (with a validity verdict) under the target box.</summary>
        private void UpdateDestinationPathLine()
        {
            // Without a chosen root, the root text is blank and the sub-path box is disabled. The
            // box then shows the whole target path, because SubPathOf returns the full path for an
            // empty root.
            DestinationPathPanel.Visibility = Visibility.Visible;

            bool hasRoot = !string.IsNullOrEmpty(_destinationRoot);
            DestinationPathRoot.Text = hasRoot ? WithTrailingSeparator(_destinationRoot) : string.Empty;
            DestinationPathRoot.ToolTip = hasRoot ? _destinationRoot : null;
            DestinationPathEdit.IsEnabled = hasRoot;

            string subPath = SubPathOf(_destinationRoot, TargetPath.Text);
            if (DestinationPathEdit.Text != subPath)
            {
                // The caret is moved to the end only if it was already at the end, so a caret in
                // the middle of the text does not jump on a refresh.
                bool atEnd = DestinationPathEdit.CaretIndex >= DestinationPathEdit.Text.Length;
                // The flag is set because DestinationPathEdit_TextChanged fires during this
                // assignment. Without it, that handler would rebuild TargetPath from the text
                // being synced in.
                _syncingDestinationPathEdit = true;
                DestinationPathEdit.Text = subPath;
                if (atEnd)
                {
                    DestinationPathEdit.CaretIndex = DestinationPathEdit.Text.Length;
                }
                _syncingDestinationPathEdit = false;
            }

            UpdateDestinationPathStatus();
        }

        /// <summary>
        /// For a local root, D:\Backups becomes D:\Backups\, and a root that already ends in a
        /// backslash is kept. A remote root has all trailing slashes trimmed and exactly one added.
        /// </summary>
        private static string WithTrailingSeparator(string root) =>
            IsRemoteDestinationUri(root)
                ? root.TrimEnd('/') + "/"
                : (!root.EndsWith("\\", StringComparison.Ordinal) ? root + "\\" : root);

        /// <summary>The user edited the sub-path - recombines the full target path.</summary>
        private void DestinationPathEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores changes made by code, for example by UpdateDestinationPathLine, so only user
            // edits are combined back into TargetPath.
            if (_syncingDestinationPathEdit)
            {
                return;
            }

            string typed = DestinationPathEdit.Text;
            string normalized = NormalizeSubPath(typed);
            if (normalized != typed)
            {
                _syncingDestinationPathEdit = true;
                // Writing back the repaired text would fire this handler again, so the flag is set
                // during the write, and the caret is moved to the end.
                DestinationPathEdit.Text = normalized;
                DestinationPathEdit.CaretIndex = normalized.Length;
                _syncingDestinationPathEdit = false;
            }

            string combined = CombineWithRoot(_destinationRoot, normalized);
            if (TargetPath.Text != combined)
            {
                // Setting TargetPath fires its TextChanged handler. That refreshes the whole
                // status, which syncs this box again under the guard flag.
                TargetPath.Text = combined;
            }

            UpdateDestinationPathStatus();
        }

        /// <summary>Editing repairs instead of nagging: separators are turned to the destination's kind, leading separators and doubles are dropped.</summary>
        private string NormalizeSubPath(string value)
        {
            // Only leading whitespace is trimmed. Trailing spaces are kept as typed.
            string trimmedStart = (value ?? string.Empty).TrimStart();
            if (trimmedStart.Length == 0)
            {
                return string.Empty;
            }

            bool remote = IsRemoteDestinationUri(_destinationRoot);
            char separator = remote ? '/' : '\\';
            // For example, a local root and the input " /a//b" give "/a//b" after the trim, then
            // "\a\\b" after the replace. The loop below drops the leading and doubled separators,
            // giving "a\b".
            string normalized = trimmedStart.Replace(remote ? '\\' : '/', separator);

            var result = new System.Text.StringBuilder(normalized.Length);
            foreach (char c in normalized)
            {
                // A separator at the start is skipped, which also keeps the index below in range
                // when the builder is empty.
                if (c == separator && result.Length == 0)
                {
                    continue;
                }

                if (c == separator && result[result.Length - 1] == separator)
                {
                    continue;
                }

                result.Append(c);
            }

            return result.ToString();
        }

        private static string CombineWithRoot(string root, string subPath)
        {
            // With no root, the sub-path is taken as the whole target path, and null gives an
            // empty string.
            if (string.IsNullOrEmpty(root))
            {
                return subPath ?? string.Empty;
            }

            if (string.IsNullOrEmpty(subPath))
            {
                return root;
            }

            if (IsRemoteDestinationUri(root))
            {
                // A remote root ends in exactly one slash. The sub-path's backslashes are turned
                // into slashes and its outer slashes trimmed, so root/ plus \x\y\ gives root/x/y.
                return root.TrimEnd('/') + "/" + subPath.Replace('\\', '/').Trim('/');
            }

            // Backslashes at both ends are trimmed, because Path.Combine would return a sub-path
            // that starts with a backslash and drop the root.
            return Path.Combine(root, subPath.Trim('\\'));
        }

        /// <summary>Everything below the destination root.</summary>
        private static string SubPathOf(string root, string fullPath)
        {
            string path = fullPath ?? string.Empty;
            if (string.IsNullOrEmpty(root))
            {
                return path;
            }

            // The case-insensitive prefix match strips the root, for example D:\Backups and
            // D:\Backups\Job give Job. A path not under the root is returned whole. A path equal
            // to the root gives an empty string.
            if (path.Length > root.Length && path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return path.Substring(root.Length).Trim('\\', '/');
            }

            return string.Equals(path, root, StringComparison.OrdinalIgnoreCase) ? string.Empty : path;
        }

        /// <summary>
        /// The checks run in order, and the first one that matches sets the text: empty path, ".."
        /// in the sub-path, remote address, invalid or absent local path, volume root, then
        /// existing or to-be-created folder.
        /// </summary>
        private void UpdateDestinationPathStatus()
        {
            string target = TargetPath.Text;
            if (string.IsNullOrEmpty(target))
            {
                SetDestinationPathStatus(Properties.Resources.TargetPathControl_DestinationPath_None, DestinationPathSeverity.Neutral);
                return;
            }

            if (LeavesDestination(DestinationPathEdit.Text))
            {
                SetDestinationPathStatus(Properties.Resources.TargetPathControl_DestinationPath_LeavesDestination, DestinationPathSeverity.Error);
                return;
            }

            if (IsRemoteDestinationUri(target))
            {
                bool wellFormed = BackupDestinationUri.IsWellFormedRemoteUri(target);
                SetDestinationPathStatus(
                    wellFormed ? Properties.Resources.TargetPathControl_DestinationPath_RemoteWillBeCreated : Properties.Resources.TargetPathControl_DestinationPath_InvalidAddress,
                    wellFormed ? DestinationPathSeverity.Neutral : DestinationPathSeverity.Error);
                return;
            }

            if (!IsTargetPathValid)
            {
                // A removable drive that is simply not connected is not reported as an error.
                // Every other unusable target is a plain "invalid".
                if (IsDriveCurrentlyAbsent(target))
                {
                    SetDestinationPathStatus(Properties.Resources.TargetPathControl_DestinationPath_DriveNotConnected, DestinationPathSeverity.Neutral);
                    return;
                }

                SetDestinationPathStatus(Properties.Resources.Backup_Target_Invalid, DestinationPathSeverity.Error);
            }
            else if (IsVolumeRoot(target) && (UsesChosenPathVerbatimCallback?.Invoke() ?? true))
            {
                SetDestinationPathStatus(IsSyncTarget ? Properties.Resources.TargetPathControl_DestinationPath_VolumeRoot_Sync : Properties.Resources.TargetPathControl_DestinationPath_VolumeRoot, DestinationPathSeverity.Warning);
            }
            else
            {
                // An existing folder gets an empty, neutral status, which SetDestinationPathStatus
                // turns into no tooltip and no icon.
                SetDestinationPathStatus(DoesTargetPathExist ? string.Empty : Properties.Resources.BackupJob_Target_FolderWillBeCreated, DestinationPathSeverity.Neutral);
            }
        }

        /// <summary>
        /// Remote addresses are never volume roots. Trailing separators are ignored on both sides,
        /// so D: and D:\ both match the root D:\.
        /// </summary>
        private static bool IsVolumeRoot(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || IsRemoteDestinationUri(path))
            {
                return false;
            }

            string root;
            try
            {
                root = Path.GetPathRoot(path) ?? string.Empty;
            }
            catch
            {
                return false;
            }

            return root.Length > 0 && string.Equals(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only a segment that is exactly ".." counts. For example, a\..\b is rejected, while ...
        /// or a..b are allowed. Both separator kinds split segments.
        /// </summary>
        private static bool LeavesDestination(string subPath)
        {
            if (string.IsNullOrEmpty(subPath))
            {
                return false;
            }

            foreach (string segment in subPath.Split('\\', '/'))
            {
                if (segment == "..")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resource references are used so the brush and the icon template are looked up again if
        /// the resources change. Neutral uses the secondary text brush and never shows an icon.
        /// </summary>
        private void SetDestinationPathStatus(string text, DestinationPathSeverity severity)
        {
            DestinationPathStatus.Text = text;
            DestinationPathStatus.ToolTip = string.IsNullOrEmpty(text) ? null : text;
            string brushKey = severity == DestinationPathSeverity.Warning ? "StatusWarningStrongBrush" : (severity == DestinationPathSeverity.Error ? "StatusErrorBrush" : "TextSecondaryBrush");
            DestinationPathStatus.SetResourceReference(TextBlock.ForegroundProperty, brushKey);

            string templateKey = severity == DestinationPathSeverity.Warning ? "Status.Warning" : (severity == DestinationPathSeverity.Error ? "Status.Error" : null);
            // The icon shows only for a warning or an error that has text. In every other case its
            // template is removed and it collapses.
            if (templateKey == null || string.IsNullOrEmpty(text))
            {
                DestinationPathStatusIcon.Visibility = Visibility.Collapsed;
                DestinationPathStatusIcon.ContentTemplate = null;
            }
            else
            {
                DestinationPathStatusIcon.Content = string.Empty;
                DestinationPathStatusIcon.SetResourceReference(ContentControl.ContentTemplateProperty, templateKey);
                DestinationPathStatusIcon.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Severity picks the text brush and whether an icon is shown in SetDestinationPathStatus.
        /// </summary>
        private enum DestinationPathSeverity
        {
            Neutral,
            Warning,
            Error,
        }

        /// <summary>
        /// Hidden keeps the label's layout space while Collapsed gives it up. The null check allows
        /// for labels that are missing.
        /// </summary>
        private static void HideInsteadOfCollapse(UIElement element)
        {
            if (element != null && element.Visibility == Visibility.Collapsed)
            {
                element.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Picking a destination builds a fresh target below it, which may include a new dated
        /// subfolder. This differs from PreselectFromTargetPath, which leaves the path as it is.
        /// </summary>
        private void DestinationsControl_DestinationSelected(object sender, BackupDestination dest)
        {
            SetTargetDrive(dest.PathOrUri);
        }

        /// <summary>
        /// The list may have been edited or reloaded, so the current selection is checked again
        /// against its possibly changed path.
        /// </summary>
        private void DestinationsControl_DestinationsChanged(object sender, EventArgs e)
        {
            ReapplySelectedDestination();
        }

        private void DestinationsControl_SelectionCleared(object sender, EventArgs e)
        {
            ClearTargetSelection();
        }

        /// <summary>
        /// true tells the owner the path was accepted. Without a callback, the click does nothing.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CallAfterFinishedFunction?.Invoke(true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CallAfterFinishedFunction?.Invoke(false);
        }

        /// <summary>
        /// RestoreFrom needs an existing folder to read from. The other modes need a valid path
        /// with enough space, or the override. Any exception while evaluating is swallowed, so the
        /// button states keep whatever they were before.
        /// </summary>
        private void UpdateButtons()
        {
            try
            {
                if (Mode == ModeType.RestoreFrom)
                {
                    OK.IsEnabled = DoesTargetPathExist && !IsTargetPathEmpty;
                }
                else
                {
                    OK.IsEnabled = IsTargetPathValid && IsEnoughFreeSpaceAvailable && !IsTargetPathEmpty;
                }
                Cancel.IsEnabled = true;
            }
            catch
            {
            }
        }
    }
}
