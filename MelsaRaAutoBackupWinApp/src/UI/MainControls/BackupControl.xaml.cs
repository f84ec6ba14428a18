using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Engines;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.LibUI.UI.Controls;
using MelsaRa.AutoBackup.LibUI.UIElements;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.AutoBackup.WinApp.UI.Controls;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Support;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.Support;
using FileOps = MelsaRa.Shared.Lib.Base.FileEx.FileOps;

namespace MelsaRa.AutoBackup.WinApp.UI.MainControls;

/// <summary>
/// Interaction logic for BackupControl.xaml
/// </summary>
public partial class BackupControl : UserControl
{
    #region Properties

    private BackgroundWorker BackupWorker;
    private ProgressStatus previousProgressStatus;
    private IDisposable _pairLocks;
    private ProgressControl Backup_ProgressControl;

    // Backup workflow produces a backup set; the synchronization workflow produces a
    // sync pair (folder list, open-ended destination, synchronization modes, an explicit
    // Synchronize button). Payload, scanning and scheduling are shared between them.
    private SyncPair _editingPair; // non-null while refining an existing pair
    private CreationWorkflow _workflow;
    private StreamlinedKind _streamlinedKind;

    // Protection options (Backup workflow, encrypted destinations only). The toggle arms a pending
    // vault + recovery app; both are persisted when the pair is saved.
    private bool _encryptDestination;
    private bool _copyRecoveryApp;
    private bool _copyRecoveryAppChosenByUser;
    private bool _obfuscateNames;
    private bool _suppressEncryptToggle;
    private Vault _pendingVault;
    private VaultDescriptor _pendingVaultDescriptor;
    private string _pendingVaultFolderName;
    private Guid _pendingPairId = Guid.Empty;

    /// <summary>
    /// The engine currently running in this window, registered with the run
    /// interruption watch while the run lasts.
    /// </summary>
    private SyncEngine _watchedEngine;
    private bool _updatingOnlineCard; // suppresses the card's own events while refilling it
    private BackupSizeEstimate.Result _onlineEstimate; // totals behind the card's description
    private bool _advSkipHidden, _advSkipSystem, _advSkipReadOnly, _advUseHash, _advDetectRenames;
    /// <summary>
    /// Whether the pair keeps its managed version history. On for new pairs; an edited
    /// pair keeps its own setting.
    /// </summary>
    private bool _advManagedRetention = true;
    private int _advMaxVersionAgeDays;
    private int _advMaxVersionsPerFile;
    private SyncPair.OnlineFileHandlingEnum _advOnlineHandling;
    private SyncPair.ConflictPolicyEnum _advConflict;
    private long _advMinFileSize, _advMaxFileSize;
    private bool _advUseRecordedState = true;
    private bool _advConfirmDeletions = true;
    private SyncPair.DeletionDisposalEnum _advDisposal;
    private bool _advIncludeCloudFolders;
    private bool _updatingCloudOption;
    private string _resolvedPairDestination; // where a run (or the saved pair) will read and write

    private bool CurrentSchedulingEnabled;
    private Scheduling CurrentScheduling;

    /// <summary>
    /// The new pair's own schedule during the backup workflow, defaulting to a steady
    /// hourly cycle.
    /// </summary>
    private Scheduling _backupWorkflowSchedule;

    private readonly BackupJobViewModelCollection BackupJobListVM = new BackupJobViewModelCollection();

    private string backupSetSourcePath = string.Empty;
    public string GetBackupSetSourcePath() { return backupSetSourcePath; }
    public void SetBackupSetSourcePath(string value) { backupSetSourcePath = value; }

    public Action<bool, bool, bool> CallAfterFinishedFunction { get; set; }
    public Action BackToChooserAction { get; set; }
    public Action<string, bool> SetTitleFunction { get; set; }
    public Action<bool> UpdateMainToolbarCallback { get; set; }

    private bool IsEditMode => _editingPair != null;

    private bool IsBackupWorkflow => _workflow == CreationWorkflow.Backup && !IsEditMode;

    private bool UsesSyncWording
    {
        get
        {
            if (!IsEditMode)
                return _workflow == CreationWorkflow.Synchronization;

            return _editingPair.SyncMode != SyncPair.SyncModeEnum.Backup;
        }
    }

    private string FinishLabel => UsesSyncWording ? Properties.Resources.Wizard_Sync : Properties.Resources.Wizard_Backup;

    #endregion Properties

    #region Init

    public BackupControl()
    {
        Init();
    }

    private void Init()
    {
        InitializeComponent();

        ControlBase.HideTabControlHeader(Wizard);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ControlBase.HideTabControlHeader(Wizard);

        ResetButtonsAndNotifications();

        UpdateStatsAndWizard();

        BackupJobItem_AddFolderControl.AddLibraryFoldersCallback = AddLibraryFolders;
        BackupJobItem_AddFolderControl.AddMediaFoldersCallback = AddMediaFolders;
        BackupJobItem_AddFolderControl.AddAllFilesCallback = AddAllFiles;
        BackupJobItem_AddFolderControl.AddOneDriveFolderCallback = AddOneDriveFolder;

        BackupTo_TargetPathControl.CallAfterFinishedFunction = UpdateAfterSelectTargetPath;
        BackupTo_TargetPathControl.SelectDriveDeviceControl.GetListOfBackupDrivesCallback = GetListOfBackupDrives;
        BackupTo_TargetPathControl.SelectDriveDeviceControl.GetRequiredFreeDiskSpaceCallback = GetRequiredDiskSpace;
    }

    // The Backup workflow: choose sources and folders, then a destination.
    public void InitWizard(bool backupAgain)
    {
        InitWizardCore(CreationWorkflow.Backup);
    }

    // The Synchronization workflow: a folder list of sources, one open-ended
    // destination, synchronization modes, and an explicit Synchronize button.
    // Produces a sync pair, not a backup set.
    public void InitWizardForSync()
    {
        InitWizardCore(CreationWorkflow.Synchronization);
    }

    // The My Files entry: the per-user user-files set, filled from the user-files sources
    // and shown on the sources page, where the user can change it before moving on.
    public void InitForMyFiles()
    {
        _workflow = CreationWorkflow.Backup;
        _streamlinedKind = StreamlinedKind.MyFiles;
        _editingPair = null;

        // The My Files set is rebuilt from the user-files sources every time and saved before the
        // page is shown.
        AppConfig.Settings.BackupJobs.Clear();
        DateTime now = DateTime.Now;
        var desired = UserFilesSourceBuilder.Build(false, null);
        foreach (var s in desired)
        {
            BackupJobCollection.AddFolderToBackup(s.Path, now, null, s.IncludeSubfolders, false, false);
        }
        AppConfig.Save();

        SetupModeRadios();
        InitAdvancedControlsForAdd();
        SetModeRadio(SyncPair.SyncModeEnum.Backup);
        ConfigureSourcePage(false, false);
        BackupTypeSelected = BackupType.Custom;
        _copyRecoveryApp = false;
        _copyRecoveryAppChosenByUser = false;
        SelectStep(TabItem_FoldersOverview);
        PrepareBackup();
    }

    private void InitWizardCore(CreationWorkflow workflow)
    {
        _workflow = workflow;
        _streamlinedKind = StreamlinedKind.None;
        _editingPair = null;

        // Every init path clears the shared job list, so sources from an earlier session never
        // leak into a new pair.
        AppConfig.Settings.BackupJobs.Clear(); // Start the backup set fresh
        BackupTypeSelected = BackupType.None;
        _copyRecoveryApp = false;
        _copyRecoveryAppChosenByUser = false;

        SetupModeRadios();
        InitAdvancedControlsForAdd();
        if (workflow == CreationWorkflow.Backup)
            SetModeRadio(SyncPair.SyncModeEnum.Backup);

        if (workflow == CreationWorkflow.Synchronization)
        {
            HideBackupModeForSyncWorkflow();
            ConfigureSourcePage(plainFolderList: true, showSourceIntro: true);
            BackupTypeSelected = BackupType.Custom;
        }
        else
        {
            ConfigureSourcePage(plainFolderList: false, showSourceIntro: false);
            BackupTypeSelected = BackupType.Custom;
        }
        SelectStep(TabItem_FoldersOverview);
        PrepareBackup();
    }

    private void ConfigureSourcePage(bool plainFolderList, bool showSourceIntro)
    {
        if (plainFolderList)
            BackupSourcesControl.ConfigureAsPlainFolderList(Properties.Resources.Sync_Source_Empty_Title, Properties.Resources.Sync_Source_Empty_Text);
        else
            // Backup sets get the sources catalog above the job grid.
            BackupSourcesControl.ConfigureAsSuggestionCatalog();

        SyncSource_Intro.Visibility = showSourceIntro ? Visibility.Visible : Visibility.Collapsed;

        BackupTo_TargetPathControl.SetBackupToIntro(plainFolderList
            ? Properties.Resources.TargetPathControl_SyncToInfo_SelectFolder
            : Properties.Resources.TargetPathControl_BackupToInfo_SelectFolder);
        BackupTo_TargetPathControl.IsSyncTarget = UsesSyncWording;
        // Evaluated lazily, so it reflects the mode selected when the target control asks, not the
        // mode at configuration time.
        BackupTo_TargetPathControl.UsesChosenPathVerbatimCallback = () => IsEditMode
            || (!IsBackupWorkflow && SelectedMode != SyncPair.SyncModeEnum.Backup);

        UpdateSourcePageNotificationWording();
    }

    /// <summary>
    /// Overrides the empty-selection messages with the synchronization wording; otherwise
    /// the shared XAML keeps the backup text, which fits a backup set.
    /// </summary>
    private void UpdateSourcePageNotificationWording()
    {
        bool sync = UsesSyncWording;
        BackupJobs_NoFilesToBackup.Notification = sync ? Properties.Resources.Sync_Jobs_NoFilesToSync : Properties.Resources.BackupJobs_NoFilesToBackup;
        BackupJobs_RefreshScan.Notification = sync ? Properties.Resources.Sync_Jobs_RefreshScan : Properties.Resources.BackupJobs_RefreshScan;
        BackupJobs_SelectAtLeastOneJob.Notification = sync ? Properties.Resources.Sync_Jobs_SelectAtLeastOne : Properties.Resources.BackupJobs_SelectAtLeastOneJob;
    }

    /// <summary>
    /// Edit a Backup or Synchronization pair. The wizard shows its sources page, which
    /// edits that pair rather than continuing into scheduling or running. A sync
    /// pair reads with sync wording and presentation; its mode follows the pair.
    /// </summary>
    public void InitForEditPair(SyncPair pair)
    {
        if (pair == null)
        {
            // A null pair falls back to a new backup set.
            InitWizard(false);
            return;
        }

        _editingPair = pair;
        _streamlinedKind = StreamlinedKind.None;
        // Edit mode always uses the sync workflow; the edited pair's own mode decides the wording
        // through UsesSyncWording.
        _workflow = CreationWorkflow.Synchronization;
        BackupTypeSelected = BackupType.Custom;

        AppConfig.Settings.BackupJobs.Clear();

        if (pair.SourceFolders != null)
        {
            foreach (PairSource src in pair.SourceFolders)
            {
                // Empty or whitespace source paths are skipped, and a pair without sources opens
                // with an empty list.
                if (src == null || string.IsNullOrWhiteSpace(src.Path))
                    continue;

                // A pair has one file group for all of its sources - every one of
                // them gets it.
                var job = new BackupJob { Source = src.Path, IncludeSubfolders = src.IncludeSubfolders, Enabled = true, FileGroupIDs = pair.FileGroupIDs != null ? new List<Guid>(pair.FileGroupIDs) : new List<Guid>() };
                if (src.IsFile)
                    job.SourceType = BackupJob.Type.File;
                AppConfig.Settings.BackupJobs.Add(job);
            }
        }

        string targetPath = pair.Destination?.Path ?? "";
        AppConfig.SetTargetPathTemporarily(targetPath);
        BackupTo_TargetPathControl.SetTargetPathExternal(targetPath);

        SetupModeRadios();
        SetModeRadio(pair.SyncMode);
        LoadAdvancedControlsFromPair(pair);
        ConfigureSourcePage(plainFolderList: pair.SyncMode != SyncPair.SyncModeEnum.Backup, showSourceIntro: false);

        RefreshFolders();
        SelectStep(TabItem_FoldersOverview);
    }

    private long GetRequiredDiskSpace()
    {
        return EstimatedBackupBytes;
    }

    private List<string> GetListOfBackupDrives()
    {
        return BackupJobsEnabledDrives;
    }
    #endregion  Init

    #region UpdateStats

    private bool IsTargetPathValid
    {
        get
        {
            return DestinationStorage.IsRemote(BackupToTargetPath) || FileOps.IsPathValid(BackupToTargetPath);
        }
    }

    public long AvailableFreeSpaceOnTarget
    {
        get
        {
            // Remote destinations and unreadable drives report zero free space.
            if (IsTargetPathValid && !DestinationStorage.IsRemote(BackupToTargetPath)
                && DestinationFreeSpace.TryGet(BackupToTargetPath, out long free, out _))
            {
                return free;
            }

            return 0;
        }
    }

    public bool IsEnoughFreeSpaceAvailable
    {
        get
        {
            // A remote destination has no local free-space reading to check.
            return DestinationStorage.IsRemote(BackupToTargetPath) || BackupTo_TargetPathControl.IgnoreFreeSpace || EstimatedBackupBytes <= AvailableFreeSpaceOnTarget;
        }
    }

    private void UpdateStatsAndWizard()
    {
        // The navigation bar is hidden on the progress and destination pages, because the target
        // control has its own Next and Back. The sources page shows it only when folder
        // manipulation is allowed.
        WizardNavigation.Visibility = (!TabItem_BackupProgress.IsSelected && !TabItem_BackupTo.IsSelected) || (TabItem_FoldersOverview.IsSelected && AllowFolderManipulation)
            ? Visibility.Visible
            : Visibility.Collapsed;

        UpdateBackupTypeSelected();

        UpdateWizardButtons();

        UpdateMainToolbarCallback?.Invoke(TabItem_BackupProgress.IsSelected);
        BackupJobItem_AddFolderControl.Update();
    }

    /// <summary>
    /// The Protection section: the pending destination vault and its portable recovery device,
    /// offered for backups that are being created, not edited.
    /// </summary>
    private void UpdateEncryptionCard()
    {
        // Shown for new pairs that write a Backup, whether from the backup workflow or from the
        // Backup mode of the sync workflow. It is never shown while editing.
        bool visible = (IsBackupWorkflow || SelectedMode == SyncPair.SyncModeEnum.Backup) && !IsEditMode;
        Summary_EncryptionPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible)
            return;

        UpdateDestinationEncryptionHint();
        // The toggles are written under suppression so that their Checked and Unchecked handlers
        // do not treat the refresh as a user choice. The finally block re-enables them even if a
        // setter throws.
        _suppressEncryptToggle = true;
        try
        {
            Summary_Encrypt_Toggle.IsChecked = _encryptDestination;
            Summary_CopyApp_Toggle.IsChecked = _copyRecoveryApp;
            Summary_Obfuscate_Toggle.IsChecked = _obfuscateNames;
        }
        finally
        {
            _suppressEncryptToggle = false;
        }
        Summary_PortableHeading.Visibility = _encryptDestination ? Visibility.Visible : Visibility.Collapsed;
        Summary_PortableCard.Visibility = _encryptDestination ? Visibility.Visible : Visibility.Collapsed;
        Summary_CopyApp_EncryptedHint.Visibility = _encryptDestination ? Visibility.Visible : Visibility.Collapsed;
        Summary_ObfuscateRow.Visibility = _encryptDestination ? Visibility.Visible : Visibility.Collapsed;
        // While names are protected, the recovery-copy toggle is locked: the pair always carries
        // the recovery copy then.
        Summary_CopyApp_Toggle.IsEnabled = !_obfuscateNames; // obfuscation requires the recovery copy
    }

    /// <summary>
    /// Sets the inline hint under the Encrypt toggle - calm info when the destination's
    /// volume is already encrypted, a gentle suggestion when an unprotected portable
    /// device is chosen.
    /// </summary>
    private void UpdateDestinationEncryptionHint()
    {
        string target = BackupToTargetPath;
        VolumeEncryptionStatus status = MelsaRa.Shared.Lib.Support.VolumeSecurity.GetEncryptionStatus(target);
        bool protected_ = MelsaRa.Shared.Lib.Support.VolumeSecurity.MeansProtected(status);
        bool portable = MelsaRa.Shared.Lib.Support.VolumeSecurity.IsPortableDevice(target);

        if (protected_)
        {
            Summary_Encrypt_DestinationHint.Status = MelsaRa.Shared.Lib.UI.Controls.InfoPanelStatus.Ok;
            Summary_Encrypt_DestinationHint.Text = Properties.Resources.Backup_Summary_Encrypt_Hint_AlreadyEncrypted;
            Summary_Encrypt_DestinationHint.Visibility = Visibility.Visible;
        }
        else if (portable && status != default(VolumeEncryptionStatus))
        {
            Summary_Encrypt_DestinationHint.Status = MelsaRa.Shared.Lib.UI.Controls.InfoPanelStatus.Info;
            Summary_Encrypt_DestinationHint.Text = Properties.Resources.Backup_Summary_Encrypt_Hint_PortableUnencrypted;
            Summary_Encrypt_DestinationHint.Visibility = Visibility.Visible;
        }
        else
        {
            Summary_Encrypt_DestinationHint.Visibility = Visibility.Collapsed;
        }
    }

    private void Summary_Encrypt_Toggle_Changed(object sender, RoutedEventArgs e)
    {
        if (_suppressEncryptToggle)
            return;

        if (Summary_Encrypt_Toggle.IsChecked != true)
        {
            DiscardPendingVault();
            _encryptDestination = false;
            _obfuscateNames = false;
            // Disarming restores the local-versus-remote default for the recovery copy and forgets
            // the user's earlier answer.
            _copyRecoveryApp = IsBackupWorkflow && !DestinationStorage.IsRemote(BackupToTargetPath);
            _copyRecoveryAppChosenByUser = false;
            UpdateEncryptionCard();
            return;
        }

        // Arming happens once here: a fresh id is drawn; nothing is written until Save
        // persists the vault under that id.
        _pendingPairId = Guid.NewGuid();
        // The summary's resolved destination is preferred. Otherwise it is computed now from the
        // current target and the previewed name, so the vault is bound to the folder the pair will
        // write to.
        string destination = _resolvedPairDestination ?? ResolvePairDestination(BackupToTargetPath, PreviewPairName());
        VaultSetupDialog dialog = new VaultSetupDialog(_pendingPairId.ToString(), destination)
        {
            Owner = Window.GetWindow(this)
        };
        // Cancelling, or returning without a vault or descriptor, disarms everything. The toggle
        // is unchecked while suppressed so that this handler does not re-enter.
        if (dialog.ShowDialog() != true || dialog.CreatedVault == null || dialog.Descriptor == null)
        {
            DiscardPendingVault();
            _encryptDestination = false;
            _obfuscateNames = false;
            _suppressEncryptToggle = true;
            try { Summary_Encrypt_Toggle.IsChecked = false; }
            finally { _suppressEncryptToggle = false; }
            UpdateEncryptionCard();
            return;
        }

        _pendingVault = dialog.CreatedVault;
        _pendingVaultDescriptor = dialog.Descriptor;
        _encryptDestination = true;
        // Arming turns the recovery copy on only if the user has not answered that toggle
        // themselves.
        if (!_copyRecoveryAppChosenByUser)
            _copyRecoveryApp = true; // protecting defaults to portable recovery
        // Only the leaf of the vault's folder is kept. UpdateSummary then pins the destination to
        // that same leaf under the chosen root, instead of resolving a possibly different
        // collision-suffixed folder.
        _pendingVaultFolderName = Path.GetFileName((destination ?? string.Empty).TrimEnd('\\', '/'));
        UpdateEncryptionCard();
    }

    private void Summary_CopyApp_Toggle_Changed(object sender, RoutedEventArgs e)
    {
        if (_suppressEncryptToggle)
            return;

        _copyRecoveryApp = Summary_CopyApp_Toggle.IsChecked == true;
        _copyRecoveryAppChosenByUser = true; // respected if the destination is armed later
    }

    private void Summary_Obfuscate_Toggle_Changed(object sender, RoutedEventArgs e)
    {
        if (_suppressEncryptToggle)
            return;

        // Name protection can only be on while the destination is encrypted. A check without
        // encryption is stored as false.
        _obfuscateNames = Summary_Obfuscate_Toggle.IsChecked == true && _encryptDestination;
        if (_obfuscateNames)
            _copyRecoveryApp = true; // a protected destination ships recovery by definition

        UpdateEncryptionCard();
    }

    /// <summary>
    /// Persists the armed destination vault under the new pair's id. A no-op when nothing
    /// is armed.
    /// </summary>
    private void PersistPendingVault(SyncPair pair)
    {
        if (_pendingVault == null || _pendingVaultDescriptor == null)
            return;

        // The pair takes the armed id before anything is stored, so the key cache entries and the
        // pair agree.
        pair.ID = _pendingPairId;
        VaultKeyCache cache = new VaultKeyCache(AppConfig.VaultKeyCacheDirectory);
        // The descriptor is stored first and then the vault. The in-memory vault is disposed as
        // soon as the cache holds it.
        cache.StoreDescriptor(_pendingPairId.ToString(), _pendingVaultDescriptor);
        cache.Store(_pendingPairId.ToString(), _pendingVault);
        _pendingVault.Dispose();
        _pendingVault = null;
        _pendingVaultDescriptor = null;
        _pendingVaultFolderName = null;
    }

    private void DiscardPendingVault()
    {
        _pendingVault?.Dispose();
        _pendingVault = null;
        _pendingVaultDescriptor = null;
        _pendingPairId = Guid.Empty;
        _pendingVaultFolderName = null;
    }

    private void UpdateSummary()
    {
        // The working schedule is cloned from the settings on first use; edits stay in the clone
        // until ApplyReviewScheduling writes them back.
        if (CurrentScheduling == null)
        {
            CurrentScheduling = AppConfig.Settings.Scheduling.Clone() as Scheduling;
            CurrentSchedulingEnabled = CurrentScheduling.Enabled;
        }

        BackupSizeEstimate.Result est = SelectionEstimate;
        long count = est.Count;
        long bytes = est.Bytes;
        Backup_Summary_SelectedFiles.Text = string.Format(
            CultureInfo.CurrentCulture,
            Properties.Resources.BackupDialog_Summary_SelectedFiles_Template,
            Converter.PrettyNumberConverter(count),
            Converter.ConvertBytes((ulong)bytes));

        if (IsEditMode)
        {
            // When editing, the pair keeps its stored destination; no resolution and no per-pair
            // folder is used.
            _resolvedPairDestination = null;
            Backup_Summary_Target.Text = BackupToTargetPath;
        }
        else
        {
            // A backup writes into its own subfolder of the chosen location; a
            // synchronization writes into the chosen location itself.
            _resolvedPairDestination = _pendingVaultFolderName != null
                ? Path.Combine(BackupToTargetPath ?? string.Empty, _pendingVaultFolderName)
                : ResolvePairDestination(BackupToTargetPath, PreviewPairName());
            Backup_Summary_Target.Text = _resolvedPairDestination;
        }

        bool backupWorkflow = IsBackupWorkflow;
        Summary_BehaviorPanel.Visibility = backupWorkflow ? Visibility.Visible : Visibility.Collapsed;
        Summary_SchedulingPanel.Visibility = IsEditMode || backupWorkflow ? Visibility.Collapsed : Visibility.Visible;
        UpdateEncryptionCard();
        UpdateOnlineFilesCard(est);

        Finish.Content = FinishLabel;

        BackupDialog_Summary_Explanation2.Visibility = IsEditMode || backupWorkflow ? Visibility.Collapsed : Visibility.Visible;

        bool sync = UsesSyncWording;
        BackupDialog_Summary_Scheduling.Text = sync ? Properties.Resources.Sync_Summary_Scheduling : Properties.Resources.BackupDialog_Summary_Scheduling;
        Summary_ScheduleEnableLabel.Text = sync ? Properties.Resources.Sync_Summary_Scheduling_CheckBox : Properties.Resources.BackupDialog_Summary_Scheduling_CheckBox;
        BackupDialog_Summary_Explanation2.Text = string.Format(CultureInfo.CurrentCulture,
            sync ? Properties.Resources.Sync_Summary_Explanation2 : Properties.Resources.BackupDialog_Summary_Explanation2,
            FinishLabel);

        if (backupWorkflow)
        {
            // The default hourly schedule is kept once it is created, so the user's later changes
            // survive a return to this page.
            if (_backupWorkflowSchedule == null)
                _backupWorkflowSchedule = DefaultBackupWorkflowSchedule();
            UpdateBehaviorScheduleText();
        }

        UpdateScheduledRunsTexts();
    }

    private static long BackupJobsCount { get { return AppConfig.Settings.BackupJobs != null ? AppConfig.Settings.BackupJobs.Count : 0; } }

    /// <summary>
    /// FindAll never returns null, so the null test always passes and the list is filtered twice.
    /// </summary>
    private static long BackupJobsEnabledCount { get { return AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled) != null ? AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled).Count : 0; } }

    /// <summary>
    /// What the enabled sources hold right now, measured by the shared rule
    /// (<see cref="BackupSizeEstimate"/>).
    /// </summary>
    private static BackupSizeEstimate.Result SelectionEstimate => BackupSizeEstimate.ForSelectedSources();

    /// <summary>
    /// The space for the destination check: what the sources occupy
    /// (<see cref="SelectionEstimate"/>).
    /// </summary>
    private static long EstimatedBackupBytes => SelectionEstimate.Bytes;

    /// <summary>
    /// True only when every enabled source was scanned in full and contributed no files -
    /// the one emptiness verdict that may block a run.
    /// </summary>
    private static bool IsSelectionKnownEmpty
    {
        get
        {
            // Any enabled manual source decides it on its own: such sources back up even
            // when empty. Suggested sources keep the verdict to the estimate.
            if (AppConfig.Settings.BackupJobs.Exists(j => j != null && j.Enabled
                    && !string.IsNullOrWhiteSpace(j.SourcePath)
                    && !UserFilesSourceBuilder.IsSuggestedSource(j.SourcePath)))
            {
                return false;
            }
            BackupSizeEstimate.Result estimate = SelectionEstimate;
            // The selection is empty only when the scan covered everything and counted zero files;
            // a partial scan never blocks a run.
            return estimate.IsComplete && estimate.Count == 0;
        }
    }

    /// <summary>
    /// Whether the current selection may run: at least one enabled source and not a
    /// selection that is known to be empty - or the "create empty backups" setting is on.
    /// </summary>
    private static bool HasSomethingToBackUp => (BackupJobsEnabledCount > 0 && !IsSelectionKnownEmpty) || AppConfig.Settings.CreateEmptyBackups;

    private static long BackupJobsEnabledFilesCount
    {
        get
        {
            long filesCount = 0;
            foreach (BackupJob p in AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled))
            {
                if (p.ChangedFilesCountEnabled.HasValue)
                    filesCount += p.ChangedFilesCountEnabled.Value;
            }
            return filesCount;
        }
    }

    private static long BackupJobsEnabledFilesLength
    {
        get
        {
            long filesLength = 0;
            foreach (BackupJob p in AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled))
            {
                if (p.ChangedFilesLengthEnabled.HasValue)
                    filesLength += p.ChangedFilesLengthEnabled.Value;
            }
            return filesLength;
        }
    }

    private static List<string> BackupJobsEnabledDrives
    {
        get
        {
            List<string> drives = new();
            foreach (BackupJob p in AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled))
            {
                // Throws for a job whose source path is empty or invalid.
                drives.Add(Directory.GetDirectoryRoot(p.SourcePath));
            }
            return drives;
        }
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        WizardLogic(WizardStep.Next);
    }

    /// <summary>
    /// Applies the Review page's own scheduling choice (CurrentScheduling / its on/off
    /// switch) to the saved schedule. Both the Done and Save Only buttons cross this
    /// point.
    /// </summary>
    private void ApplyReviewScheduling()
    {
        // Nothing is applied when the summary never built a working schedule.
        if (CurrentScheduling == null)
            return;

        // The enabled switch is copied onto the model before it is cloned into the settings. The
        // working copy is then cleared, and the next summary clones it again from settings.
        CurrentScheduling.Enabled = CurrentSchedulingEnabled;
        AppConfig.Settings.Scheduling = (Scheduling)CurrentScheduling.Clone();
        AppConfig.Save();
        CurrentScheduling = null;
    }

    private void SaveOnly_Click(object sender, RoutedEventArgs e)
    {
        ApplyReviewScheduling();

        // Persist the pair without running it.
        var newPairs = BuildPairsFromSelection();
        // With no enabled sources, nothing is saved and the wizard just resets.
        if (newPairs.Count > 0)
        {
            bool scheduled = AskAndApplySaveOnlySchedule(newPairs);
            Internals.Log?.Info(scheduled
                ? "Pairs saved without an immediate first run (Save only); first run at the next slot"
                : "Pairs saved without a schedule (Save only); runs on demand only");

            AppConfig.MutatePairs(pairs => pairs.AddRange(newPairs));
            AppConfig.Save();
            // Setup and the idle-sleep setting are checked only for a scheduled new backup; an
            // unscheduled save needs neither.
            if (IsBackupWorkflow && scheduled)
            {
                SetupPrompt.EnsureConfigured(System.Windows.Window.GetWindow(this));
                MainWindow.ApplyIdleSleepSetting();
            }
        }

        UpdateAfterBackup(false, false, false);
    }

    /// <summary>Asks once, for all pairs saved from this review page that carry an enabled
    /// schedule, whether to keep the schedule (first run deferred to the next slot) or to
    /// switch it off. Returns the answer; false when no pair has a schedule.</summary>
    private bool AskAndApplySaveOnlySchedule(List<SyncPair> newPairs)
    {
        DateTime now = DateTime.Now;
        Scheduling model = null;
        foreach (SyncPair pair in newPairs)
        {
            // The first enabled schedule sets the time in the prompt; the answer is then applied
            // to every scheduled pair.
            if (pair.Schedule != null && pair.Schedule.Enabled)
            {
                model = pair.Schedule;
                break;
            }
        }
        if (model == null)
            return false;

        // The prompt's time is the schedule's next slot after now, or the next full hour when the
        // calculator returns none.
        DateTime slot = ScheduleCalculator.SkipTarget(model, now) ?? NextFullHour(now);
        // A slot later today shows just the time; a slot on another day shows the date as well.
        string when = slot.Date == DateTime.Today
            ? slot.ToString("t", CultureInfo.CurrentCulture)
            : slot.ToString("g", CultureInfo.CurrentCulture);
        bool schedule = MessageBoxEx.Show(
            string.Format(CultureInfo.CurrentCulture, UsesSyncWording ? Properties.Resources.SaveOnly_Schedule_Text_Sync : Properties.Resources.SaveOnly_Schedule_Text_Backup, when),
            Properties.Resources.SaveOnly_Schedule_Title, MessageBoxButton.YesNo, MessageBoxImage.Question)
            == MessageBoxResult.Yes;
        foreach (SyncPair pair in newPairs)
        {
            if (pair.Schedule == null || !pair.Schedule.Enabled)
                continue;

            if (schedule)
                pair.Schedule.DeferUntil(ScheduleCalculator.SkipTarget(pair.Schedule, now) ?? NextFullHour(now), Scheduling.SkipCause.User);
            else
                pair.Schedule.Enabled = false; // manual until they switch it on
        }
        return schedule;
    }

    /// <summary>The next full hour after <paramref name="now"/>.</summary>
    private static DateTime NextFullHour(DateTime now)
        => MelsaRa.AutoBackup.LibEngine.Engines.ScheduleCalculator.NextFullHourAfter(now);

    private void Previous_Click(object sender, RoutedEventArgs e)
    {
        WizardLogic(WizardStep.Previous);
    }

    /// <summary>
    /// Cancels a running folder-sizing scan; a no-op when nothing is scanning.
    /// </summary>
    private void CancelRunningScan()
    {
        BackupJobListVM.CancelScan();
    }

    private enum WizardStep
    {
        Next = 0,
        Previous
    }

    private void WizardLogic(WizardStep wizardStep)
    {
        if (wizardStep == WizardStep.Previous)
        {
            if (TabItem_Home.IsSelected)
            {
                CallAfterFinishedFunction?.Invoke(false, false, false);
            }
            else if (TabItem_FoldersOverview.IsSelected)
            {
                ResetButtonsAndNotifications();
                // Leaving the sources page drops edit mode, so a later init does not keep the old
                // pair.
                _editingPair = null;

                // Back goes to the chooser when the host offers one, otherwise the
                // control closes.
                if (BackToChooserAction != null)
                    BackToChooserAction();
                else
                    CallAfterFinishedFunction?.Invoke(false, false, false);
            }
            else if (TabItem_Summary.IsSelected)
            {
                BackupTo_TargetPathControl.RefreshDestinationViews();
                SelectStep(TabItem_BackupTo);
            }
            else if (TabItem_Review.IsSelected)
            {
                // The backup workflow skips the modes page in both directions, matching
                // UpdateAfterSelectTargetPath.
                if (IsBackupWorkflow)
                {
                    // Backup workflow has no synchronization modes to review, so Back from
                    // the Review page returns to the destination.
                    BackupTo_TargetPathControl.RefreshDestinationViews();
                    SelectStep(TabItem_BackupTo);
                }
                else
                {
                    SelectStep(TabItem_Summary);
                }
            }
        }
        else if (wizardStep == WizardStep.Next)
        {
            if (TabItem_Home.IsSelected)
            {
                SelectStep(TabItem_FoldersOverview);
                PrepareBackup();
            }
            else if (TabItem_FoldersOverview.IsSelected)
            {
                // When editing, Next on the sources page saves the pair and closes; the
                // destination and later pages are never reached.
                if (IsEditMode)
                {
                    SaveEditedPair();
                }
                else
                {
                    // Online handling has no screen of its own: the smart choice is
                    // taken here, and the Summary card stays for changing it.
                    if (_advOnlineHandling == SyncPair.OnlineFileHandlingEnum.Ask)
                        _advOnlineHandling = ComputeSmartOnlineHandling();

                    GoToTargetStep();
                }
            }
            else if (TabItem_Summary.IsSelected)
            {
                UpdateSummary();
                SelectStep(TabItem_Review);
            }
            else if (TabItem_Review.IsSelected)
            {
                // The Review page's schedule is applied to the settings before the run builds its
                // pairs.
                ApplyReviewScheduling();
                RunBackup();
            }

        }
        UpdateStatsAndWizard();
    }

    /// <summary>
    /// True while any folder scan is still running.
    /// </summary>
    public bool IsAnyScanRunning
    {
        get
        {
            foreach (BackupJobViewModel item in BackupJobListVM)
            {
                if (item.IsScanRunning)
                    return true;
            }
            return false;
        }
    }

    private void UpdateWizardButtons()
    {
        try
        {
            bool nextIsEnabled = false;
            bool doneIsEnabled = false;

            if (TabItem_Home.IsSelected)
            {
                nextIsEnabled = true;
                doneIsEnabled = false;
            }
            else if (TabItem_FoldersOverview.IsSelected)
            {
                // Next on the sources page needs something to back up; the Summary and Review
                // pages also need a valid target with enough free space.
                nextIsEnabled = HasSomethingToBackUp;
                BackupJobItem_Refresh.Visibility = Visibility.Visible;

                // Editing an existing pair: the primary button reads as a save.
                doneIsEnabled = IsEditMode;
                if (IsEditMode)
                    Finish.Content = Properties.Resources.Wizard_Save;
            }
            else if (TabItem_Summary.IsSelected)
            {
                nextIsEnabled = IsTargetPathValid && IsEnoughFreeSpaceAvailable && HasSomethingToBackUp;
                doneIsEnabled = false;
            }
            else if (TabItem_Review.IsSelected)
            {
                nextIsEnabled = IsTargetPathValid && IsEnoughFreeSpaceAvailable && HasSomethingToBackUp;
                doneIsEnabled = true;

                Finish.Content = FinishLabel;
            }
            else
            {
                // BackupProgress-View
                nextIsEnabled = true;
                doneIsEnabled = false;

                BackupJobItem_Refresh.Visibility = Visibility.Collapsed;
            }

            // The empty notice appears only when the scan has proved that the selection is empty,
            // not while sizes are still unknown.
            BackupJobs_NoFilesToBackup.Visibility = BackupJobsEnabledCount > 0 && IsSelectionKnownEmpty ? Visibility.Visible : Visibility.Collapsed;
            BackupJobs_RefreshScan.Visibility = Visibility.Collapsed;
            // The empty-state guidance: sources exist but none are checked.
            BackupJobs_SelectAtLeastOneJob.Visibility = BackupJobsCount > 0 && BackupJobsEnabledCount == 0
                ? Visibility.Visible
                : Visibility.Collapsed;

            Next.Visibility = !doneIsEnabled ? Visibility.Visible : Visibility.Collapsed;
            Next.IsEnabled = nextIsEnabled;

            Finish.Visibility = doneIsEnabled ? Visibility.Visible : Visibility.Collapsed;
            // Finish shares Next's enabled state. Both buttons call the same click handler.
            Finish.IsEnabled = nextIsEnabled;

            // Save Only: persist the pair set without running it. Only shown for a new set
            // (an edit already saves through Done).
            bool saveOnlyVisible = TabItem_Review.IsSelected && !IsEditMode;
            SaveOnly.Visibility = saveOnlyVisible ? Visibility.Visible : Visibility.Collapsed;
            SaveOnly.IsEnabled = nextIsEnabled;

            // While editing, the primary action reads as a plain Save.
            bool editing = IsEditMode && TabItem_FoldersOverview.IsSelected;
            Previous.Visibility = Visibility.Visible;
            Finish.SetResourceReference(FrameworkElement.StyleProperty,
                editing ? "AppPrimaryPlainButtonStyle" : "AppPrimaryButtonStyle");

            WizardScanningNotice.Visibility = Visibility.Collapsed;
        }
        catch
        {
        }
    }

    public bool AllowFolderManipulation { get; set; }

    /// <summary>
    /// Returns the wizard to its first state - the backup-type chooser.
    /// </summary>
    public void ResetWizard()
    {
        BackupTypeSelected = BackupType.None;
        SelectStep(TabItem_Home);
        UpdateButtons();
    }

    private void GoToTargetStep()
    {
        RefreshTargetSelectionStats();
        SelectStep(TabItem_BackupTo);
    }

    private void RefreshTargetSelectionStats()
    {
        BackupTo_TargetPathControl.MinimumSpaceRequired = EstimatedBackupBytes;
        // The sync workflow reports no source drives, so its destination check does not count the
        // sources' drives.
        BackupTo_TargetPathControl.GetSourceDrivesCallback = _workflow == CreationWorkflow.Synchronization
            ? () => new List<string>()
            : () => BackupJobsEnabledDrives;

        SelectDriveDeviceControl driveUi = BackupTo_TargetPathControl.SelectDriveDeviceControl;
        // The drive list reads the required space through the target control, so later changes to
        // MinimumSpaceRequired reach it.
        driveUi.GetRequiredFreeDiskSpaceCallback = () => BackupTo_TargetPathControl.MinimumSpaceRequired;
        driveUi.GetListOfBackupDrivesCallback = _workflow == CreationWorkflow.Synchronization
            ? () => new List<string>()
            : () => BackupJobsEnabledDrives;
        BackupTo_TargetPathControl.RefreshDestinationViews();

        // The backup workflow always has a destination: pick one when none is chosen.
        if (IsBackupWorkflow && string.IsNullOrEmpty(BackupToTargetPath))
            BackupTo_TargetPathControl.AutoSelectDestinationIfEmpty();
    }

    /// <summary>
    /// Decides how cloud files are handled when the user never makes the choice
    /// themselves, from the size of the online files and the free space on a
    /// regular source's volume.
    /// </summary>
    private SyncPair.OnlineFileHandlingEnum ComputeSmartOnlineHandling()
    {
        long cloudBytes = SelectionEstimate.OnlineBytes;
        bool anyCloudSource = false;
        BackupJob regularSource = null;
        // The first enabled job serves as the reference volume, whether or not it is a cloud
        // location.
        foreach (BackupJob job in AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled))
        {
            regularSource ??= job;
            if (job.IsCloudLocation)
                anyCloudSource = true;
        }
        // Without cloud bytes and without cloud sources, Download is returned and nothing is
        // decided.
        if (cloudBytes <= 0 && !anyCloudSource)
            return SyncPair.OnlineFileHandlingEnum.DownloadAll; // no cloud sources at all - nothing to decide

        // Headroom is measured on a source's volume - the cloud files are
        // materialised onto the machine.
        long freeBytes = -1;
        if (regularSource != null && !string.IsNullOrEmpty(regularSource.SourcePath))
        {
            try
            {
                DriveInfo drive = FileOps.GetDriveInfo(regularSource.SourcePath);
                if (drive != null)
                    freeBytes = drive.AvailableFreeSpace;
            }
            catch
            {
            }
        }

        return CloudFiles.SmartSelectHandling(cloudBytes, freeBytes);
    }

    private void SelectStep(TabItem tabItem)
    {
        tabItem.IsSelected = true;
        // Reaching the chooser refreshes the job grid.
        if (TabItem_Home.IsSelected)
        {
            ResetTargetPathTemporarily();
        }
        BackupJobItem_Toolbar.Visibility = Visibility.Collapsed;
        AdvancedSettingsButton.Visibility = tabItem == TabItem_Summary ? Visibility.Visible : Visibility.Collapsed;

        UpdateStatsInTitle();

        SetTitleFunction?.Invoke(StepTitle(tabItem), tabItem != TabItem_BackupProgress);
    }

    public void RunBackup()
    {
        Internals.Log?.Info(Properties.Resources.Log_RunBackup);

        var newPairs = BuildPairsFromSelection();
        if (newPairs.Count == 0)
        {
            UpdateAfterBackup(false, false, false);
            return;
        }

        // The new pairs are saved before the run starts, so a cancelled dialog or a lock conflict
        // below still leaves them in the configuration.
        AppConfig.MutatePairs(pairs => pairs.AddRange(newPairs));
        AppConfig.Save();

        // Automatic runs are held off while the online-file dialog is open. The hold is taken only
        // when no other run already holds it, so only a hold taken here is released again on each
        // early exit below.
        bool ownedConflictHold = !RunConflict.Active;
        if (ownedConflictHold)
            BackupAgent.SuppressAutomatic = true;
        if (IsBackupWorkflow)
        {
            SetupPrompt.EnsureConfigured(System.Windows.Window.GetWindow(this));
            MainWindow.ApplyIdleSleepSetting();
        }

        bool continueBackup;
        try
        {
            continueBackup = OnlineFileResolver.Resolve(newPairs, System.Windows.Window.GetWindow(this));
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("OnlineFileResolver.Resolve", ex);
            continueBackup = true;
        }

        if (!continueBackup)
        {
            if (ownedConflictHold)
                BackupAgent.SuppressAutomatic = false;
            UpdateAfterBackup(false, false, false);
            return;
        }

        // Re-checked after the dialog closed: a run may have started meanwhile.
        if (RunConflict.Blocks("RunBackup"))
        {
            if (ownedConflictHold)
                BackupAgent.SuppressAutomatic = false;
            UpdateAfterBackup(false, false, false);
            return;
        }

        // Mutual exclusion on the pair's destination.
        _pairLocks?.Dispose();
        _pairLocks = RunConflict.TryHoldPairs(newPairs, true);
        if (_pairLocks == null)
        {
            if (ownedConflictHold)
                BackupAgent.SuppressAutomatic = false;
            UpdateAfterBackup(false, false, false);
            return;
        }

        var engine = new SyncEngine
        {
            IsPreview = false
        };
        
        engine.SetParameter(newPairs);
        engine.ReportIOErrorCallback = ReportIOErrorToUser;

        BackupWorker = new();

        Backup_ProgressControl = new ProgressControl();
        Main_Progress.Children.Clear();
        Main_Progress.Children.Add(Backup_ProgressControl);

        Backup_ProgressControl.WorkerEngine = engine;
        Backup_ProgressControl.CallAfterFinishedFunction = UpdateAfterBackup;
        Backup_ProgressControl.ShowLog = ShowLog;

        SyncPair.SyncModeEnum runMode = IsBackupWorkflow ? SyncPair.SyncModeEnum.Backup : SelectedMode;
        Backup_ProgressControl.Init(runMode == SyncPair.SyncModeEnum.Backup ? ProgressControl.ViewType.Backup : ProgressControl.ViewType.Sync, null);
        Backup_ProgressControl.SetRunScope(newPairs);

        BackupWorker.ProgressChanged += RunBackup_Worker_ProgressChanged;
        BackupWorker.RunWorkerCompleted += RunBackup_Worker_RunWorkerCompleted;

        BackupWorker.WorkerSupportsCancellation = true;
        BackupWorker.WorkerReportsProgress = true;

        // From now until RunBackup_Worker_RunWorkerCompleted the automatic path stays quiet.
        BackupAgent.SuppressAutomatic = true;
        var runningEngine = engine;
        // The stop action passed to the status service cancels this run's engine; any exception
        // from the cancel is swallowed so a stop request never throws back into the status
        // service.
        BackupStatus.Instance.BeginRun(runMode == SyncPair.SyncModeEnum.Backup ? RunKind.Backup : RunKind.Sync, newPairs.Count > 0 ? newPairs[0] : null, () => { try { runningEngine.Cancel(true); } catch { } }, false, newPairs, RevealProgressPage);
        SelectStep(TabItem_BackupProgress);

        // An interrupted run can be continued from the tray.
        var toContinue = newPairs;
        var host = System.Windows.Window.GetWindow(this) as MainWindow;
        _watchedEngine = runningEngine;
        RunInterruptionWatch.Register(engine, () => host?.ContinueTrayBackup(toContinue), toContinue);

        engine.RunAsync(BackupWorker);
    }

    private void RevealProgressPage()
    {
        (System.Windows.Window.GetWindow(this) as MainWindow)?.RevealHostedPage(this);
        SelectStep(TabItem_BackupProgress);
    }

    private SyncPair.SyncModeEnum SelectedMode
    {
        get
        {
            if (PairMode_Copy.IsChecked == true) return SyncPair.SyncModeEnum.Contribute;
            if (PairMode_Merge.IsChecked == true) return SyncPair.SyncModeEnum.Merge;
            if (PairMode_Mirror.IsChecked == true) return SyncPair.SyncModeEnum.Echo;
            if (PairMode_Sync.IsChecked == true) return SyncPair.SyncModeEnum.Synchronize;
            // With no radio checked, the mode reads as Backup.
            return SyncPair.SyncModeEnum.Backup;
        }
    }

    private void SetupModeRadios()
    {
        PairMode_Backup.IsChecked = true;
        PairMode_Backup.Visibility = Visibility.Visible;
        UpdateModeDetail(SelectedMode);
    }

    /// <summary>
    /// The synchronization workflow has no Backup mode to choose; it starts on Copy.
    /// </summary>
    private void HideBackupModeForSyncWorkflow()
    {
        PairMode_Backup.Visibility = Visibility.Collapsed;
        // Checking Copy clears Backup through the radio group anyway; it is set explicitly so
        // SelectedMode cannot fall back to Backup.
        PairMode_Backup.IsChecked = false;
        PairMode_Copy.IsChecked = true;
        UpdateModeDetail(SelectedMode);
    }

    private void PairMode_Checked(object sender, RoutedEventArgs e)
    {
        UpdateModeDetail(SelectedMode);
    }

    /// <summary>
    /// Shows what the chosen mode will do: its explanation, its name on the method chip
    /// and its flow diagram.
    /// </summary>
    private void UpdateModeDetail(SyncPair.SyncModeEnum mode)
    {
        // Radio Checked events can fire during InitializeComponent, before later elements exist.
        if (PairMode_Bullets == null)
        {
            // Called before the page has loaded.
            return;
        }
        ShowExplanation(SyncModeInfo.GetExplanation(mode));
        Summary_MethodChip.Background = ModeBrush(mode);
        Summary_MethodText.Text = SyncModeInfo.GetName(mode);
        UpdateFlowDiagram(mode);
    }

    /// <summary>
    /// Shows a multi-line explanation as bulleted lines, a single line as plain text.
    /// </summary>
    private void ShowExplanation(string text)
    {
        string[] arrowLines = (text ?? string.Empty)
            .Split('\n')
            .Select(line => line.Trim('\r', ' ', '\t'))
            .Where(line => line.Length > 0)
            .ToArray();
        // Text that splits into more than one non-blank line becomes a bullet list; a single line
        // stays plain text.
        bool multiLine = arrowLines.Length > 1;
        PairMode_Bullets.ItemsSource = multiLine ? arrowLines : null;
        PairMode_Bullets.Visibility = multiLine ? Visibility.Visible : Visibility.Collapsed;
        PairMode_Explanation.Text = multiLine ? string.Empty : (text ?? string.Empty).Trim();
        PairMode_Explanation.Visibility = multiLine ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// The destination's own icon, with direction arrows in the mode's colours: the single
    /// arrow points right for files arriving, mirror's lower arrow for deletions, and the
    /// pointing-both-ways arrow where files or deletions flow back.
    /// </summary>
    private void UpdateFlowDiagram(SyncPair.SyncModeEnum mode)
    {
        if (Flow_ChangesArrow == null) return;
        Flow_DestinationFolder.Source = SyncModeInfo.GetFolderIcon(mode);

        System.Windows.Media.Brush ink = ModeInkBrush(mode);
        System.Windows.Media.Brush mutedBrush = TryFindResource("TextMutedBrush") as System.Windows.Media.Brush;

        bool bothWays = mode == SyncPair.SyncModeEnum.Merge || mode == SyncPair.SyncModeEnum.Synchronize;
        Flow_ChangesArrow.Data = FlowGeometry(bothWays ? "FlowArrowBothGeo" : "FlowArrowRightGeo");
        Flow_ChangesArrow.Stroke = ink;

        string deletionsGeo = mode == SyncPair.SyncModeEnum.Echo ? "FlowArrowRightGeo"
            : mode == SyncPair.SyncModeEnum.Synchronize ? "FlowArrowBothGeo"
            : "FlowDashGeo";
        Flow_DeletionsArrow.Data = FlowGeometry(deletionsGeo);
        // The deletions line is muted when there is no deletion flow; without the muted brush it
        // is gray.
        Flow_DeletionsArrow.Stroke = deletionsGeo == "FlowDashGeo" ? mutedBrush ?? Brushes.Gray : ink;
    }

    private System.Windows.Media.Geometry FlowGeometry(string key)
    {
        return TryFindResource(key) as System.Windows.Media.Geometry;
    }

    private System.Windows.Media.Brush ModeBrush(SyncPair.SyncModeEnum mode) => ModeBrush(mode, string.Empty);

    /// <summary>
    /// The mode's "Ink" brush resource.
    /// </summary>
    private System.Windows.Media.Brush ModeInkBrush(SyncPair.SyncModeEnum mode) => ModeBrush(mode, "Ink");

    private System.Windows.Media.Brush ModeBrush(SyncPair.SyncModeEnum mode, string variant)
    {
        string suffix = mode switch
        {
            SyncPair.SyncModeEnum.Contribute => "Copy",
            SyncPair.SyncModeEnum.Merge => "Merge",
            SyncPair.SyncModeEnum.Echo => "Mirror",
            SyncPair.SyncModeEnum.Synchronize => "Sync",
            _ => "Backup"
        };

        // The resource key is built as "Mode" + suffix + variant + "Brush", for example
        // "ModeMirrorInkBrush". A missing resource falls back to gray.
        System.Windows.Media.Brush b = TryFindResource("Mode" + suffix + variant + "Brush") as System.Windows.Media.Brush;
        return b ?? System.Windows.Media.Brushes.Gray;
    }

    private void SetModeRadio(SyncPair.SyncModeEnum mode)
    {
        switch (mode)
        {
            case SyncPair.SyncModeEnum.Contribute: PairMode_Copy.IsChecked = true; break;
            case SyncPair.SyncModeEnum.Merge: PairMode_Merge.IsChecked = true; break;
            case SyncPair.SyncModeEnum.Echo: PairMode_Mirror.IsChecked = true; break;
            case SyncPair.SyncModeEnum.Synchronize: PairMode_Sync.IsChecked = true; break;
            default: PairMode_Backup.IsChecked = true; break;
        }
    }

    #region Online files (cloud storage files at the destination)

    /// <summary>
    /// Refills the Online-files card from the current totals: one line stating the count
    /// and size of the online files in the current selection, and the handling choices
    /// with the one-line consequence of the selected choice under them. The card is hidden
    /// when no online files are involved.
    /// </summary>
    private void UpdateOnlineFilesCard(BackupSizeEstimate.Result estimate)
    {
        // Cached so that combo changes can rewrite the consequence line without measuring again.
        _onlineEstimate = estimate; // the consequence line reads it on every selection change

        // A cloud location whose files are not measured yet must not hide the card either.
        bool anyCloudSource = AppConfig.Settings.BackupJobs.FindAll(p => p.Enabled)
            .Exists(j => j.IsCloudLocation);
        bool show = estimate.OnlineBytes > 0 || estimate.OnlineCount > 0 || anyCloudSource;
        Summary_OnlineFilesPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        if (!show)
            return;

        // The combo is refilled under this flag so that its SelectionChanged handler does not copy
        // the default index back into the setting.
        _updatingOnlineCard = true;
        try
        {
            // The smart choice is made only when no value is set, so a user's or the defaults'
            // explicit choice is never overwritten.
            if (_advOnlineHandling == SyncPair.OnlineFileHandlingEnum.Ask)
                _advOnlineHandling = ComputeSmartOnlineHandling();

            int index = Array.IndexOf(OnlineHandlingChoices, _advOnlineHandling);
            // A value not in the combo's list falls back to the first entry, Download.
            Summary_Online_Combo.SelectedIndex = index >= 0 ? index : 0;
            // The unsigned cast is guarded with Math.Max, so a negative online total is shown as
            // zero bytes.
            Summary_Online_Volume.Text = estimate.OnlineCount > 0
                ? string.Format(CultureInfo.CurrentCulture, Properties.Resources.OnlineFiles_Summary, estimate.OnlineCount, Converter.ConvertBytes((ulong)Math.Max(0L, estimate.OnlineBytes)))
                : Properties.Resources.OnlineFiles_IntroWizard;
        }
        finally
        {
            _updatingOnlineCard = false;
        }
        UpdateOnlineConsequenceText();
    }

    private void UpdateOnlineConsequenceText()
    {
        string size = Converter.ConvertBytes((ulong)Math.Max(0L, _onlineEstimate.OnlineBytes)) ?? string.Empty;
        Summary_Online_Consequence.Text = SelectedOnlineHandling() switch
        {
            SyncPair.OnlineFileHandlingEnum.Skip => string.Format(CultureInfo.CurrentCulture, Properties.Resources.OnlineFiles_SkipHint, size),
            SyncPair.OnlineFileHandlingEnum.Smart => string.Format(CultureInfo.CurrentCulture, Properties.Resources.OnlineFiles_SmartHint, size),
            _ => string.Format(CultureInfo.CurrentCulture, Properties.Resources.OnlineFiles_DownloadHint, size),
        };
    }

    private SyncPair.OnlineFileHandlingEnum SelectedOnlineHandling()
    {
        // An out-of-range or empty selection reads as Download, the first choice.
        if (Summary_Online_Combo.SelectedIndex < 0 || Summary_Online_Combo.SelectedIndex >= OnlineHandlingChoices.Length)
            return SyncPair.OnlineFileHandlingEnum.DownloadAll;

        return OnlineHandlingChoices[Summary_Online_Combo.SelectedIndex];
    }

    // Choice order of the card's combo box.
    private static readonly SyncPair.OnlineFileHandlingEnum[] OnlineHandlingChoices =
    {
        SyncPair.OnlineFileHandlingEnum.DownloadAll,
        SyncPair.OnlineFileHandlingEnum.Smart,
        SyncPair.OnlineFileHandlingEnum.Skip
    };

    private void Summary_Online_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_updatingOnlineCard)
            return;

        _advOnlineHandling = SelectedOnlineHandling();
        UpdateOnlineConsequenceText();
    }
    #endregion Online files

    #region Advanced sync settings

    private void InitAdvancedControlsForAdd()
    {
        // Everything below starts from the user's saved defaults.
        PairDefaults d = AppConfig.Settings.Defaults ?? new PairDefaults();
        _advSkipHidden = d.SkipHidden;
        _advSkipSystem = d.SkipSystem;
        _advSkipReadOnly = d.SkipReadOnly;
        _advUseHash = d.UseHash;
        _advDetectRenames = d.DetectRenames;
        _advOnlineHandling = d.OnlineFileHandling;
        _advConflict = d.ConflictPolicy;
        _advMinFileSize = d.MinFileSize;
        _advMaxFileSize = d.MaxFileSize;
        _advUseRecordedState = d.UseRecordedDestinationState;
        _advConfirmDeletions = d.ConfirmDeletions;
        _advDisposal = d.DeletionDisposal;
        _advIncludeCloudFolders = d.IncludeCloudFolders;
        // A new pair always starts with managed retention and no age or count limits; those are
        // not stored as defaults.
        _advManagedRetention = true;
        _advMaxVersionAgeDays = 0;
        _advMaxVersionsPerFile = 0;
        // It also starts unencrypted: a vault armed in an earlier wizard is dropped.
        DiscardPendingVault();
        _encryptDestination = false;
        _obfuscateNames = false;
        SyncCloudFolderOptionControl();
    }

    /// <summary>
    /// Shows the cloud-folder option only when this machine has a OneDrive account.
    /// Called from both init paths, after the saved value is loaded.
    /// </summary>
    private void SyncCloudFolderOptionControl()
    {
        if (Sources_IncludeCloudFolders == null)
            return;

        bool accountPresent;
        try
        {
            // Any failure while reading the accounts hides the option.
            accountPresent = CloudFolderCollection.GetOneDriveAccounts().Count > 0;
        }
        catch
        {
            accountPresent = false;
        }

        // The checkbox is refilled under this flag so that its Changed handler does not treat the
        // load as a user choice.
        _updatingCloudOption = true;
        try
        {
            Sources_IncludeCloudFolders.IsChecked = _advIncludeCloudFolders;
            Sources_IncludeCloudFolders.Visibility = accountPresent ? Visibility.Visible : Visibility.Collapsed;
        }
        finally
        {
            _updatingCloudOption = false;
        }
    }

    private void Sources_IncludeCloudFolders_Changed(object sender, RoutedEventArgs e)
    {
        if (_updatingCloudOption)
            return;

        _advIncludeCloudFolders = Sources_IncludeCloudFolders.IsChecked == true;
    }

    private void LoadAdvancedControlsFromPair(SyncPair pair)
    {
        _advSkipHidden = pair.SkipHidden;
        _advSkipSystem = pair.SkipSystem;
        _advSkipReadOnly = pair.SkipReadOnly;
        _advUseHash = pair.ChangeDetection == SyncPair.ChangeDetectionEnum.MetadataPlusHash;
        _advDetectRenames = pair.DetectRenames;
        _advManagedRetention = pair.ManagedRetention;
        _advMaxVersionAgeDays = pair.MaxVersionAgeDays;
        _advMaxVersionsPerFile = pair.MaxVersionsPerFile;
        _advOnlineHandling = pair.OnlineFileHandling;
        _advConflict = pair.ConflictPolicy;
        _advMinFileSize = pair.MinFileSize;
        _advMaxFileSize = pair.MaxFileSize;
        _advUseRecordedState = pair.UseRecordedDestinationState;
        _advConfirmDeletions = pair.ConfirmDeletions;
        _advDisposal = pair.DeletionDisposal;
        _advIncludeCloudFolders = pair.IncludeCloudFolders;

        SyncCloudFolderOptionControl();
    }

    // Stores the current advanced values as the defaults for new pairs.
    private void StoreAdvancedControlsAsDefaults()
    {
        var cfg = AppConfig.Settings;
        cfg.Defaults = cfg.Defaults ?? new PairDefaults();
        PairDefaults d = cfg.Defaults;
        d.SkipHidden = _advSkipHidden;
        d.SkipSystem = _advSkipSystem;
        d.SkipReadOnly = _advSkipReadOnly;
        d.UseHash = _advUseHash;
        d.DetectRenames = _advDetectRenames;
        d.MinFileSize = _advMinFileSize;
        d.MaxFileSize = _advMaxFileSize;
        d.UseRecordedDestinationState = _advUseRecordedState;
        d.ConfirmDeletions = _advConfirmDeletions;
        d.DeletionDisposal = _advDisposal;
        d.OnlineFileHandling = _advOnlineHandling;
        d.IncludeCloudFolders = _advIncludeCloudFolders;
        d.ConflictPolicy = _advConflict;
        AppConfig.Save();
        Internals.Log?.Info("Advanced options stored as defaults for new pairs.");
    }

    /// <summary>
    /// Copies the advanced-panel values onto a pair, so the same controls drive both the
    /// synchronization-pair path and the backup-set path.
    /// </summary>
    private void ApplyAdvancedToPair(SyncPair pair)
    {
        pair.SkipHidden = _advSkipHidden;
        pair.SkipSystem = _advSkipSystem;
        pair.SkipReadOnly = _advSkipReadOnly;
        pair.ChangeDetection = _advUseHash ? SyncPair.ChangeDetectionEnum.MetadataPlusHash : SyncPair.ChangeDetectionEnum.MetadataOnly;
        pair.DetectRenames = _advDetectRenames;
        pair.ManagedRetention = _advManagedRetention;
        pair.MaxVersionAgeDays = _advMaxVersionAgeDays;
        pair.MaxVersionsPerFile = _advMaxVersionsPerFile;
        pair.OnlineFileHandling = _advOnlineHandling;
        pair.ConflictPolicy = _advConflict;
        pair.MinFileSize = _advMinFileSize;
        pair.MaxFileSize = _advMaxFileSize;
        pair.UseRecordedDestinationState = _advUseRecordedState;
        pair.ConfirmDeletions = _advConfirmDeletions;
        pair.DeletionDisposal = _advDisposal;
        pair.IncludeCloudFolders = _advIncludeCloudFolders;
    }

    private void AdvancedSettings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AdvancedSettingsDialog(
            _advSkipHidden, _advSkipSystem, _advSkipReadOnly, _advUseHash, _advDetectRenames,
            _advOnlineHandling, _advConflict, SelectedMode,
            _advMinFileSize, _advMaxFileSize, _advUseRecordedState, _advConfirmDeletions, _advDisposal)
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() == true)
        {
            _advSkipHidden = dialog.SkipHidden;
            _advSkipSystem = dialog.SkipSystem;
            _advSkipReadOnly = dialog.SkipReadOnly;
            _advUseHash = dialog.UseHash;
            _advDetectRenames = dialog.DetectRenames;
            _advOnlineHandling = dialog.OnlineHandling;
            _advConflict = dialog.Conflict;
            _advMinFileSize = dialog.MinFileSize;
            _advMaxFileSize = dialog.MaxFileSize;
            _advUseRecordedState = dialog.UseRecordedDestinationState;
            _advConfirmDeletions = dialog.ConfirmDeletions;
            _advDisposal = dialog.Disposal;

            // Saving as defaults persists at once, independent of whether this pair is ever saved.
            if (dialog.SaveAsDefaults)
                StoreAdvancedControlsAsDefaults();

            // The card shows the current choice's consequence.
            UpdateOnlineFilesCard(SelectionEstimate);
        }
    }
    #endregion Advanced sync settings

    /// <summary>
    /// Collects the enabled sources of the current selection and the union of their
    /// file groups.
    /// </summary>
    private List<PairSource> BuildSourcesFromJobs(out List<Guid> fileGroups)
    {
        var sources = new List<PairSource>();
        fileGroups = new List<Guid>();
        // File groups are merged across all enabled sources without duplicates, because a pair
        // carries a single group list.
        foreach (BackupJob job in AppConfig.Settings.BackupJobs)
        {
            if (job == null || !job.Enabled || string.IsNullOrWhiteSpace(job.Source))
                continue;

            sources.Add(new PairSource(job.Source, job.IncludeSubfolders, job.IsFile));
            if (job.FileGroupIDs != null)
            {
                foreach (Guid group in job.FileGroupIDs)
                    if (!fileGroups.Contains(group))
                        fileGroups.Add(group);
            }
        }
        return sources;
    }

    /// <summary>
    /// Converts the wizard selection into the synchronization pair every engine
    /// runs - a backup set is a Backup pair with several sources, the synchronization
    /// wizard produces whatever mode is selected.
    /// </summary>
    private List<SyncPair> BuildPairsFromSelection()
    {
        // The chosen root comes from the configuration's temporary target, which
        // SetTargetPathTemporarily wrote when the destination page was confirmed.
        string chosenRoot = AppConfig.Settings.Target?.Path ?? "";

        List<PairSource> sources = BuildSourcesFromJobs(out List<Guid> fileGroups);
        if (sources.Count == 0)
            return new List<SyncPair>();

        bool isMyFiles = _streamlinedKind == StreamlinedKind.MyFiles;
        string name = BuildPairName(sources, isMyFiles);
        var pair = new SyncPair
        {
            Name = name,
            SyncMode = IsBackupWorkflow ? SyncPair.SyncModeEnum.Backup : SelectedMode,
            SourceFolders = sources,
            Destination = new MelsaRa.AutoBackup.LibEngine.DataStructures.DrivePath(_resolvedPairDestination ?? ResolvePairDestination(chosenRoot, name)),
            Enabled = true,
            FileGroupIDs = fileGroups,
            Origin = _streamlinedKind == StreamlinedKind.MyFiles
                ? SyncPair.PairOriginEnum.MyFiles
                : SyncPair.PairOriginEnum.Custom,
            EncryptDestination = _encryptDestination,
            ObfuscateNames = _obfuscateNames && _encryptDestination,
            // Name-protected destinations always ship with the recovery app.
            CopyRecoveryApp = _copyRecoveryApp || (_obfuscateNames && _encryptDestination)
        };
        // Order matters here. The destination volume is recorded and the vault persisted, which
        // reassigns the pair ID, before the advanced settings and the schedule are applied.
        DestinationVolumeGuard.Record(pair);
        PersistPendingVault(pair);
        ApplyAdvancedToPair(pair);
        if (IsBackupWorkflow)
            pair.Schedule = (_backupWorkflowSchedule ?? DefaultBackupWorkflowSchedule()).Clone() as Scheduling;
        else
            pair.Schedule = AppConfig.Settings.Scheduling.Clone() as Scheduling;
        return new List<SyncPair> { pair };
    }

    /// <summary>
    /// Writes the current wizard selection back over the pair being edited: its sources,
    /// file groups and advanced settings. Its mode, schedule and every other pair stay
    /// untouched.
    /// </summary>
    private void SaveEditedPair()
    {
        if (_editingPair == null) return;

        List<PairSource> sources = BuildSourcesFromJobs(out List<Guid> fileGroups);
        // An edit that leaves no enabled sources is refused, and the pair and edit mode stay
        // unchanged.
        if (sources.Count == 0)
        {
            MessageBoxEx.Show(UsesSyncWording ? Properties.Resources.Sync_Jobs_SelectAtLeastOne : Properties.Resources.BackupJobs_SelectAtLeastOneJob,
                Properties.Resources.SyncPairDialog_Title_Edit, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        _editingPair.SourceFolders = sources;
        _editingPair.FileGroupIDs = fileGroups;
        ApplyAdvancedToPair(_editingPair);
        _editingPair.DateLastModified = DateTime.Now;
        // Only the edited pair is replaced in the collection; its mode and schedule are kept as
        // they were.
        AppConfig.MutatePairs(pairs => pairs.Update(_editingPair));
        AppConfig.Save();
        _editingPair = null;

        UpdateAfterBackup(false, false, false);
    }

    /// <summary>
    /// The new pair's name: the My Files set name, the leaf folder of a single source,
    /// or a source count.
    /// </summary>
    private static string BuildPairName(List<PairSource> sources, bool isMyFiles)
    {
        if (isMyFiles)
            return Properties.Resources.Home_MyFiles_SetName;

        return sources.Count == 1
            ? LeafFolderName(sources[0].Path)
            : string.Format(CultureInfo.CurrentCulture, Properties.Resources.Pair_SourceCount, sources.Count);
    }

    private string PreviewPairName()
    {
        return BuildPairName(BuildSourcesFromJobs(out _), _streamlinedKind == StreamlinedKind.MyFiles);
    }

    /// <summary>
    /// Where a run reads and writes for this unit. Backup sets and My Files get their own
    /// folder below the chosen location; synchronization units take the chosen location
    /// outright.
    /// </summary>
    private string ResolvePairDestination(string chosenRoot, string pairName)
    {
        // Backup-mode pairs get their own subfolder. Other sync modes write straight into the
        // chosen folder, which is also what the target control's verbatim callback reports.
        bool ownFolder = IsBackupWorkflow || SelectedMode == SyncPair.SyncModeEnum.Backup;
        return ownFolder ? BuildPairDestination(chosenRoot, pairName) : chosenRoot;
    }

    /// <summary>
    /// A pair's own destination below the chosen location, named after the pair. A free
    /// or empty folder is reused, a non-empty one gets a collision suffix, and folders
    /// another pair already points at are never reused regardless of their contents.
    /// </summary>
    private static string BuildPairDestination(string chosenRoot, string pairName)
    {
        // With no chosen root, the empty or whitespace value is returned as it is, with no pair
        // folder added.
        if (string.IsNullOrWhiteSpace(chosenRoot))
            return chosenRoot;

        string leaf = SanitiseFolderName(pairName);
        var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (SyncPair p in AppConfig.Settings.Pairs ?? new SyncPairCollection())
        {
            // Every folder an existing pair writes to is reserved, whether or not it exists or is
            // empty. The comparison ignores case and trailing separators.
            if (!string.IsNullOrEmpty(p?.Right))
                taken.Add(p.Right.TrimEnd('\\', '/'));
        }

        // Tries "Name", then "Name (2)" up to "Name (999)". For example, if "Docs" is taken and
        // "Docs (2)" is not empty, "Docs (3)" is the next candidate.
        for (int i = 1; i <= 999; i++)
        {
            string candidate = i == 1 ? leaf : string.Format(CultureInfo.CurrentCulture, "{0} ({1})", leaf, i);
            string path = Path.Combine(chosenRoot, candidate);
            if (taken.Contains(path.TrimEnd('\\', '/')))
                continue;
            if (IsFreeOrEmpty(path))
                return path;
        }
        // When all 999 names are used, a random six-hex-digit suffix is added, for example "Docs
        // (a1b2c3)". This path is not checked for being free.
        return Path.Combine(chosenRoot, leaf + " (" + Guid.NewGuid().ToString("N").Substring(0, 6) + ")");
    }

    private static bool IsFreeOrEmpty(string path)
    {
        try
        {
            if (!Directory.Exists(path))
                return true;
            using IEnumerator<string> entries = Directory.EnumerateFileSystemEntries(path).GetEnumerator();
            return !entries.MoveNext();
        }
        catch
        {
            return false; // unreadable - prefer a fresh sibling over pointing a pair at it
        }
    }

    private static string SanitiseFolderName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "Backup";
        var sb = new StringBuilder(name.Length);
        foreach (char c in name.Trim())
            sb.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 ? '_' : c);
        // Trailing dots and spaces are removed because Windows does not keep them in folder names.
        // A name made only of invalid characters still becomes underscores, and a blank or
        // dot-only result falls back to "Backup".
        string result = sb.ToString().TrimEnd('.', ' ');
        return result.Length > 0 ? result : "Backup";
    }

    private static string LeafFolderName(string path)
    {
        if (string.IsNullOrEmpty(path))
            return "Backup";
        string trimmed = path.TrimEnd('\\', '/');
        string leaf = Path.GetFileName(trimmed);
        // For a root like "C:\" the trimmed path has no file name, so the trimmed root itself,
        // "C:", becomes the name.
        return string.IsNullOrEmpty(leaf) ? trimmed : leaf;
    }

    private void UpdateAfterBackup(bool backupWasRun, bool shutdownComputer, bool exitApplication)
    {
        // Always go back to the first page
        ResetWizard();

        CallAfterFinishedFunction?.Invoke(backupWasRun, shutdownComputer, exitApplication);
    }

    private SyncEngine.MissingDriveResult ReportIOErrorToUser(string path)
    {
        SyncEngine.MissingDriveResult result = SyncEngine.MissingDriveResult.Retry;

        // The engine calls this from its worker thread. Wait() blocks that thread until the user
        // answers, so the engine receives the dialog's choice and not the Retry default.
        Dispatcher.BeginInvoke(() =>
        {
            // Cancel-Button has no functionality here, therefore hide it
            Backup_ProgressControl.HideCancelButton();

            string pathWithoutSpecialPrefix = FileOps.RemoveMaxPathPrefix(path);

            string message = string.Format(Properties.Resources.Backup_MissingDrive_Msg_Text, pathWithoutSpecialPrefix);
            string title = Properties.Resources.Backup_MissingDrive_Msg_Title;

            result = MissingDriveDialogEx.Show(message, title);

            // Restore Cancel-Button
            Backup_ProgressControl.ShowCancelButton();

        }, DispatcherPriority.Background).Wait();

        return result;
    }

    public void RunBackup_Worker_ProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
    {
        if (progressChangedEventArgs == null)
        {
            throw new ArgumentNullException(nameof(progressChangedEventArgs));
        }

        ProgressStatus progressStatus = (ProgressStatus)progressChangedEventArgs.UserState;

        BackupStatus.Instance.ReportProgress(progressStatus);

        // No need to update anything from UI, if nothing has changed
        // This will prevent unnecessary recalculation and redrawings
        if (Equals(progressStatus, previousProgressStatus))
        {
            return;
        }

        // A clone is kept because the engine may reuse and mutate the same status object between
        // reports.
        previousProgressStatus = progressStatus.Clone() as ProgressStatus;

        Backup_ProgressControl.UpdateStatus(progressStatus);
    }

    public void RunBackup_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
    {
        if (runWorkerCompletedEventArgs == null)
        {
            throw new ArgumentNullException(nameof(runWorkerCompletedEventArgs));
        }

        // Teardown order: the interruption watch is unregistered and the destination locks are
        // released before the status service ends the run, and automatic runs resume last.
        Backup_ProgressControl.FinishRun(runWorkerCompletedEventArgs.Cancelled);

        if (_watchedEngine != null)
        {
            RunInterruptionWatch.Unregister(_watchedEngine);
            _watchedEngine = null;
        }

        _pairLocks?.Dispose();
        _pairLocks = null;

        BackupStatus.Instance.EndRun(runWorkerCompletedEventArgs.Cancelled);

        BackupAgent.SuppressAutomatic = false;
        BackupAgent.ResyncMonitor();

        // A run started by the scheduler finishes the scheduled backup and reports with
        // exitApplication set; a run started by hand leaves the wizard on the progress page.
        if (AppConfig.Settings.Scheduling.IsBackupRunning)
        {
            AppConfig.Settings.Scheduling.FinishBackup();

            UpdateAfterBackup(true, false, true);
        }
    }

    /// <summary>
    /// Scans the sources again, optionally only the given folder.
    /// </summary>
    public void RunScan(string folder = null)
    {
        BackupJobListVM.RunScan(folder);
    }

    static private void UpdateVisibility_Placeholder(DataGrid dataGrid, HintWhenEmpty hintWhenEmpty)
    {
        long itemsCount = dataGrid.Items.Count;

        // Hidden, not Collapsed, so the grid keeps its layout space while the hint is shown.
        dataGrid.Visibility = itemsCount != 0 ? Visibility.Visible : Visibility.Hidden;
        hintWhenEmpty.Visibility = itemsCount != 0 ? Visibility.Hidden : Visibility.Visible;
    }

    #endregion

    #region BackupJobItemsDataGrid

    public void BackupJobItemsDataGrid_Init()
    {
        Internals.Log?.Debug("Initialize sync items view");

        BackupJobListVM.UpdateScanRunningCallback = UpdateScanRunningCallback;
        BackupJobListVM.UpdateStats = UpdateStatsInTitle;
        BackupJobListVM.CollectionChanged += BackupJobItem_ItemList_CollectionChanged;
        BackupJobListVM.InitListView(BackupJobItemsDataGrid);

        BackupSourcesControl.AddFolderRequested += BackupSources_AddFolderRequested;
        BackupSourcesControl.AddFilesRequested += BackupSources_AddFilesRequested;
        BackupSourcesControl.RemoveRequested += BackupSources_RemoveRequested;
        BackupSourcesControl.SelectionChanged += BackupSources_SelectionChanged;
        BackupSourcesControl.RefreshRequested += BackupSources_RefreshRequested;
        BackupSourcesControl.CancelRequested += (_, _) => CancelRunningScan();
        BackupSourcesControl.MeasuredSizesChanged += BackupSources_MeasuredSizesChanged;
        BackupSourcesControl.Refresh();

        UpdateButtons();
    }

    private void BackupSources_SelectionChanged(object sender, EventArgs e)
    {
        UpdateBackupJobs(reset: false);
    }

    private void BackupSources_AddFolderRequested(object sender, EventArgs e)
    {
        AddFolder();
        BackupSourcesControl.Refresh();
    }

    private void BackupSources_AddFilesRequested(object sender, EventArgs e)
    {
        AddFiles();
        BackupSourcesControl.Refresh();
    }

    private void BackupSources_RemoveRequested(object sender, BackupSourceItem item)
    {
        if (item?.Job == null)
            return;

        // Removal is saved at once, even if the wizard is cancelled later.
        BackupJobCollection.RemoveJob(item.Job);
        AppConfig.Save();
        UpdateBackupJobs(reset: false);
        BackupSourcesControl.Refresh();
    }

    private void BackupSources_MeasuredSizesChanged(object sender, EventArgs e)
    {
        // A walk measured new figures: refresh the title's stats and the wizard buttons,
        // and on the destination page the space figures follow.
        UpdateStatsInTitle();
        UpdateStatsAndWizard();
        if (TabItem_BackupTo.IsSelected)
            RefreshTargetSelectionStats();
    }

    private void BackupSources_RefreshRequested(object sender, EventArgs e)
    {
        // Every source measures itself again.
        BackupSourcesControl.InvalidateSizes();
    }

    /// <summary>
    /// Called when a scan's running state changes; marshals the UI updates onto the
    /// dispatcher and starts a scheduled backup once scanning has completed.
    /// </summary>
    private void UpdateScanRunningCallback()
    {
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // The flag makes the scan-finished log entry and the column-width reset happen once
            // per scan, not on every callback after the scan.
            if (IsAnyScanRunning)
            {
                LogScanFinished = false;
            }
            else if (!LogScanFinished)
            {
                LogScanFinished = true;

                Internals.Log?.Info(Properties.Resources.Log_ScanFinished, BackupJobsEnabledFilesCount, BackupJobsEnabledFilesLength);

                // Reapply the auto column widths once the new rows are laid out.
                Dispatcher.BeginInvoke(new Action(RefreshColumnWidths), DispatcherPriority.Background);
            }

            UpdateStatsInTitle();
            UpdateStatsAndWizard();
            // Keep the target page's space figures live while it is open.
            if (!IsAnyScanRunning && TabItem_BackupTo.IsSelected)
                RefreshTargetSelectionStats();
        }));

        UpdateButtons();

        // Start backup when counting files & folders has completed and backup started by scheduler.
        if (AppConfig.Settings.Scheduling.IsBackupRunning && !IsAnyScanRunning)
        {
            Internals.Log?.Info(Properties.Resources.Log_AutomatedBackup_Run);

            Dispatcher.BeginInvoke(new Action(() =>
            {
                RunBackup();
            }));
        }
    }

    private void RefreshColumnWidths()
    {
        if (BackupJobItemsDataGrid == null)
            return;

        foreach (DataGridColumn column in BackupJobItemsDataGrid.Columns)
        {
            if (column.Width.UnitType == DataGridLengthUnitType.Auto)
            {
                // A column already set to Auto does not measure again; going through zero pixels
                // forces it to recompute from the current content.
                column.Width = new DataGridLength(0, DataGridLengthUnitType.Pixel);
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }
    }

    private bool LogScanFinished = true;

    private void ResetButtonsAndNotifications()
    {
    }

    /// <summary>
    /// The wizard step's title: the synchronization workflow words its own source,
    /// target and review steps.
    /// </summary>
    private string StepTitle(TabItem tab)
    {
        bool sync = UsesSyncWording;
        if (tab == TabItem_FoldersOverview)
        {
            return sync ? Properties.Resources.Sync_Source_StepTitle : Properties.Resources.Wizard_SelectFilesAndFolders;
        }
        if (tab == TabItem_BackupTo && sync)
        {
            return Properties.Resources.Sync_Target_StepTitle;
        }
        if (tab == TabItem_Review && sync)
        {
            return Properties.Resources.Sync_Summary_Header;
        }
        return tab?.Header?.ToString() ?? string.Empty;
    }

    private void UpdateStatsInTitle(bool reset = false)
    {
        // Only three pages have stats titles. Every other page maps to the sources page's title
        // here, and SelectStep sets the real step title afterwards.
        TabItem tabItem = TabItem_Home.IsSelected ? TabItem_Home : TabItem_BackupTo.IsSelected ? TabItem_BackupTo : TabItem_FoldersOverview;
        SetTitleFunction?.Invoke(StepTitle(tabItem), true);

        // Number and size of the files selected to backup. Before any measurement has
        // finished, no figure is shown.
        BackupSizeEstimate.Result estimate = SelectionEstimate;
        long filesCount = estimate.Count;
        long filesLength = estimate.Bytes;
        string stats;
        // While sources exist but none has been measured yet, no figure is shown, instead of a
        // misleading zero.
        if (reset || (!estimate.HasAny && estimate.Sources > 0))
        {
            stats = string.Empty;
        }
        else if (filesCount == 0)
        {
            stats = Properties.Resources.BackupControl_TitleWithStats_Files_0;
        }
        else if (filesCount == 1)
        {
            // Negative lengths would wrap around when cast to ulong; the estimate is assumed to be
            // non-negative.
            stats = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupControl_TitleWithStats_Files_1, Converter.ConvertBytes((ulong)filesLength));
        }
        else
        {
            stats = string.Format(CultureInfo.CurrentCulture, Properties.Resources.BackupControl_TitleWithStats_Files_N,
                Converter.PrettyNumberConverter(filesCount), Converter.ConvertBytes((ulong)filesLength));
        }

        if (BackupJobItems_Stats != null)
            BackupJobItems_Stats.Text = stats;

        BackupSourcesControl?.SetScanningPaths(GetScanningSourcePaths());
        if (BackupSourcesControl != null)
            BackupSourcesControl.IsScanning = IsAnyScanRunning;
        BackupSourcesControl?.RefreshCounts();

        UpdateButtons();
    }

    public void BackupJobItemsDataGrid_Update()
    {
        UpdateBackupJobs();
        UpdateButtons();
    }

    private void BackupJobItem_ItemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        BackupJobItemsDataGrid_UpdatePlaceholder();
    }

    private void BackupJobItemsDataGrid_UpdatePlaceholder()
    {
        if (BackupJobItemsDataGrid != null)
        {
            UpdateVisibility_Placeholder(BackupJobItemsDataGrid, BackupJobItemsDataGrid_Empty);
        }
    }

    private void UpdateButtons()
    {
        Dispatcher.BeginInvoke(() =>
        {
            if (AllowFolderManipulation && TabItem_FoldersOverview.IsSelected)
            {
                BackupJobItem_Toolbar.Visibility = Visibility.Collapsed;

                long selectedItemsCount = BackupJobItemsDataGrid.SelectedItems.Count;
                long itemsCount = BackupJobItemsDataGrid.Items.Count;

                BackupJobItem_Edit.IsEnabled = selectedItemsCount >= 1 && !IsAnyScanRunning;
                BackupJobItem_Remove.IsEnabled = selectedItemsCount >= 1 && !IsAnyScanRunning;
                BackupJobItem_OpenFolder.IsEnabled = selectedItemsCount >= 1 && !IsAnyScanRunning;
                BackupJobItem_AddFolderControl.IsEnabled = !IsAnyScanRunning;
                BackupJobItem_AddFolder.IsEnabled = !IsAnyScanRunning;
                BackupJobItem_AddFile.IsEnabled = !IsAnyScanRunning;
                BackupJobItem_Refresh.IsEnabled = !IsAnyScanRunning && BackupJobsCount > 0;
            }
            else
            {
                BackupJobItem_Toolbar.Visibility = Visibility.Collapsed;
            }

            UpdateStatsAndWizard();

            BackupJobItemsDataGrid_UpdatePlaceholder();
        });
    }

    #region Filter

    private void FilterControl_UpdateFilterEvent(object sender, EventArgs e)
    {
        var filterControl = sender as TextBox;
        BackupJobListVM.SetFilter(filterControl.Text);
    }
    #endregion Filter

    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
        UpdateButtons();
    }

    private void BackupJobItemsDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (BackupJobItem_Edit.IsEnabled && BackupJobItemsDataGrid.SelectedItem != null)
        {
            BackupJobItem_Edit_Click(sender, e);
        }
    }

    private void BackupJobItem_SelectAll_Click(object sender, RoutedEventArgs e)
    {
        BackupJobItemsDataGrid.SelectAll();
        UpdateButtons();
    }

    private void BackupJobItem_UnselectAll_Click(object sender, RoutedEventArgs e)
    {
        BackupJobItemsDataGrid.UnselectAll();
        UpdateButtons();
    }

    private void BackupJobItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateButtons();
    }

    private void BackupJobItem_New_Click(object sender, RoutedEventArgs e)
    {
        BackupJobDialog dialog = new BackupJobDialog(BackupJobDialog.EditType.AddFolder)
        {
            Owner = System.Windows.Window.GetWindow(this),
            UpdateFuncCallback = ProcessBackupJobResult
        };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Opens the source path of each selected row.
    /// </summary>
    private void BackupJobItem_OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        foreach (object item in BackupJobItemsDataGrid.SelectedItems)
        {
            // Each selected row is opened through the shell; a missing path throws from
            // Process.Start.
            Process.Start(new ProcessStartInfo(((BackupJobViewModel)item).SourcePath) { UseShellExecute = true });
        }
    }

    private void BackupJobItem_AddFolder_Click(object sender, RoutedEventArgs e)
    {
        AddFolder();
        BackupJobItem_AddFolderControl.Update();
    }

    private void BackupJobItem_AddFile_Click(object sender, RoutedEventArgs e)
    {
        AddFiles();
        BackupJobItem_AddFolderControl.Update();
    }

    /// <summary>
    /// Adds one or more individual files picked by the user.
    /// </summary>
    private void AddFiles()
    {
        string[] files = FileDialogs.BrowseForFiles();
        if (files == null || files.Length == 0)
            return;

        bool added = false;
        foreach (string file in files)
        {
            // The list is refreshed only when at least one file was actually added.
            if (!string.IsNullOrEmpty(file) && BackupJobCollection.AddFileToBackup(file, DateTime.Now, Properties.Resources.AddFolder_Manual_Comment))
                added = true;
        }
        if (!added)
            return;

        UpdateBackupJobs();
    }

    private void AddFolder()
    {
        string folderPath = FileDialogs.BrowseForFolder("");
        if (string.IsNullOrEmpty(folderPath))
            return;

        // An enabled source for the same folder already exists - say so.
        BackupJob existingJob = AppConfig.Settings.BackupJobs.FindExistingFolder(folderPath);
        if (existingJob != null && existingJob.Enabled)
        {
            MessageBoxEx.Show(string.Format(Properties.Resources.Msg_AddFolder_AlreadyExists, folderPath),
                Properties.Resources.Msg_AddFolder_AlreadyExists_Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        BackupJobCollection.AddFolderToBackup(folderPath, DateTime.Now, Properties.Resources.AddFolder_Manual_Comment, true, false, true);
        UpdateBackupJobs();
    }

    /// <summary>
    /// Rebinds the job list and refreshes the stats in the title.
    /// </summary>
    /// <param name="reset">True when the selection was just replaced; the stats are then
    /// cleared until the next measurement.</param>
    public void UpdateBackupJobs(bool reset = false)
    {
        BackupJobListVM.Update();
        UpdateStatsInTitle(reset);
    }

    private void ProcessBackupJobResult(BackupJobViewModel BackupJobItemVM, BackupJobDialog.EditType editType)
    {
        // Viewmodel has already changed

        switch (editType)
        {
            case BackupJobDialog.EditType.AddFile:
            case BackupJobDialog.EditType.AddFolder:
                Internals.Log?.Debug("Add user BackupJobItem to BackupJobItem set");
                BackupJobItemVM.BackupJob.DateLastModified = DateTime.Now;
                AppConfig.Settings.BackupJobs.Add(BackupJobItemVM.BackupJob);
                BackupJobListVM.AddBackupJobItem(BackupJobItemVM);
                AppConfig.Save();
                break;
            case BackupJobDialog.EditType.EditFile:
            case BackupJobDialog.EditType.EditFolder:
                Internals.Log?.Debug("Edit user BackupJobItem in BackupJobItem set");
                BackupJobItemVM.BackupJob.DateLastModified = DateTime.Now;
                AppConfig.Settings.BackupJobs.Update(BackupJobItemVM.BackupJob);
                BackupJobListVM.UpdateBackupJobItem(BackupJobItemVM);
                AppConfig.Save();
                break;
        }

        BackupJobItemsDataGrid_Update();
        BackupSourcesControl?.Refresh();
    }

    private void BackupJobItem_Remove_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBoxEx.Show(BackupJobItemsDataGrid.SelectedItems.Count == 1 ? Properties.Resources.Remove_1Item_Msg : string.Format(Properties.Resources.Remove_nItems_Msg, BackupJobItemsDataGrid.SelectedItems.Count), Properties.Resources.Remove_Items_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            foreach (object item in BackupJobItemsDataGrid.SelectedItems)
            {
                BackupJobCollection.RemoveJob(((BackupJobViewModel)item).BackupJob);
            }

            AppConfig.Save();

            BackupJobItemsDataGrid_Update();
        }
    }

    private void BackupJobItem_Edit_Click(object sender, RoutedEventArgs e)
    {
        BackupJobViewModel BackupJobItemVM = (BackupJobViewModel)BackupJobItemsDataGrid.SelectedItem;
        ShowEditBackupJob(BackupJobItemVM);
    }

    private void ShowEditBackupJob(BackupJobViewModel BackupJobItemVM)
    {
        BackupJobDialog dialog = new BackupJobDialog(BackupJobItemVM.BackupJob.IsFile ? BackupJobDialog.EditType.EditFile : BackupJobDialog.EditType.EditFolder, BackupJobItemVM)
        {
            Owner = System.Windows.Window.GetWindow(this),
            UpdateFuncCallback = ProcessBackupJobResult,
        };
        dialog.ShowDialog();
    }

    private void BackupJobItemsActiveSlider_Click(object sender, RoutedEventArgs e)
    {
        UpdateBackupJobs();
    }

    // AddFolderControl: automatic backup jobs

    private void AddLibraryFolders(bool enable)
    {
        if (enable)
        {
            BackupJobCollection.AddLibraryFolders(Properties.Resources.AddFolder_Automatic_Comment);
        }
        else
        {
            BackupJobCollection.RemoveLibraryFolders();
        }

        UpdateBackupJobs();
    }

    private void AddMediaFolders(bool enable)
    {
        if (enable)
        {
            BackupJobCollection.AddMediaFolders(Properties.Resources.AddFolder_Automatic_Comment);
        }
        else
        {
            BackupJobCollection.RemoveMediaFolders();
        }

        UpdateBackupJobs();
    }

    private void AddAllFiles(bool enable)
    {
        if (enable)
        {
            BackupJobCollection.AddAllFiles(Properties.Resources.AddFolder_Automatic_Comment);
        }
        else
        {
            BackupJobCollection.RemoveAllFiles();
        }

        UpdateBackupJobs();
    }

    private void AddOneDriveFolder(string path, bool enable)
    {
        if (string.IsNullOrEmpty(path))
            return;

        if (enable)
        {
            BackupJobCollection.AddFolderToBackup(path, DateTime.Now, Properties.Resources.AddFolder_Automatic_Comment, true, false, true);
        }
        else
        {
            BackupJobCollection.RemoveFolderFromBackup(path, false);
        }

        UpdateBackupJobs();
    }

    /// <summary>
    /// Source paths of the viewmodels a scan is currently running for.
    /// </summary>
    private List<string> GetScanningSourcePaths()
    {
        var paths = new List<string>();
        foreach (BackupJobViewModel item in BackupJobListVM)
        {
            if (item.IsScanRunning)
                paths.Add(item.SourcePath);
        }
        return paths;
    }

    private void BackupJobItem_Refresh_Click(object sender, RoutedEventArgs e)
    {
        // Every source measures itself again.
        BackupSourcesControl?.InvalidateSizes();
    }

    /// <summary>
    /// Opens a log file in the log window. Synchronous so the caller can delete the
    /// log afterwards.
    /// </summary>
    private void ShowLog(string filename)
    {
        // Invoke, not BeginInvoke: the dialog closes before this returns, so the caller can delete
        // the file.
        Dispatcher.Invoke(new Action(() =>
        {
            var dlg = new LogDialog(filename) { Owner = System.Windows.Window.GetWindow(this) };
            dlg.ShowDialog();
        }));
    }
    #endregion Events

    #region Wizard Targetpath

    private string BackupToTargetPath { get { return BackupTo_TargetPathControl.GetTargetPath(); } }


    public void UpdateAfterSelectTargetPath(bool isNextClicked)
    {
        if (isNextClicked)
        {
            // The chosen path goes into the configuration's temporary target, which
            // BuildPairsFromSelection reads as the chosen root.
            SetTargetPathTemporarily(BackupToTargetPath);
            // The recovery copy defaults on for a local destination and off for a remote
            // one; once the user answers the toggle, their answer sticks.
            if (IsBackupWorkflow && !_copyRecoveryAppChosenByUser)
                _copyRecoveryApp = !DestinationStorage.IsRemote(BackupToTargetPath);
            UpdateSummary();

            // The backup workflow goes straight to Review; the sync workflow goes to the modes
            // page first.
            SelectStep(IsBackupWorkflow ? TabItem_Review : TabItem_Summary);
        }
        else
        {
            SelectStep(TabItem_FoldersOverview);
        }
    }

    private void SetTargetPathTemporarily(string path)
    {
        AppConfig.SetTargetPathTemporarily(path);

        // Avoid calling UpdateBackupJobs() but call the minimum operation
        BackupJobItemsDataGrid_Update();
    }

    private void ResetTargetPathTemporarily()
    {
        BackupJobItemsDataGrid_Update();
    }

    #endregion Wizard Targetpath

    public enum BackupType
    {
        None = 0,
        Libraries,
        Media,
        Custom,
        RepeatRecent
    }

    // The two things this control can be asked to create.
    public enum CreationWorkflow
    {
        Backup,
        Synchronization
    }

    // Fixed entries with their own preset sources.
    private enum StreamlinedKind
    {
        None,
        MyFiles
    }

    #region Wizard BackupType

    public BackupType BackupTypeSelected
    {
        get
        {
            if (BackupLibraries.IsChecked == true)
                return BackupType.Libraries;
            if (BackupMedia.IsChecked == true)
                return BackupType.Media;
            if (BackupRecent.IsChecked == true)
                return BackupType.RepeatRecent;
            if (BackupCustom.IsChecked == true)
                return BackupType.Custom;

            return BackupType.None;
        }
        set
        {
            switch (value)
            {
                case BackupType.Libraries:
                    BackupLibraries.IsChecked = true;
                    break;
                case BackupType.Media:
                    BackupMedia.IsChecked = true;
                    break;
                case BackupType.RepeatRecent:
                    BackupRecent.IsChecked = true;
                    break;
                case BackupType.Custom:
                    BackupCustom.IsChecked = true;
                    break;
                case BackupType.None:
                default:
                    BackupLibraries.IsChecked = false;
                    BackupMedia.IsChecked = false;
                    BackupRecent.IsChecked = false;
                    BackupCustom.IsChecked = false;
                    break;
            }
        }
    }

    private void UpdateBackupTypeSelected()
    {
        BackupRecent.Visibility = Visibility.Collapsed;
        BackupRecent_Seperator.Visibility = Visibility.Collapsed;

        // None and RepeatRecent always become Libraries when the chooser refreshes, because the
        // recent option is hidden.
        if (BackupTypeSelected == BackupType.None || BackupTypeSelected == BackupType.RepeatRecent)
        {
            BackupTypeSelected = BackupType.Libraries;
        }

        BackupLibraries.Content = string.Format(Properties.Resources.BackupControl_Backup_Recommended, Properties.Resources.BackupControl_AutoBackup_Title);
    }

    private void PrepareBackup()
    {
        // Any pending scheduled-run state is finished before the selection is rebuilt.
        AppConfig.Settings.Scheduling.FinishBackup();

        if (BackupTypeSelected == BackupType.Libraries)
        {
            // The library and media presets disable the existing jobs and add their own; a custom
            // selection enables all jobs again.
            SetTargetPathTemporarily(string.Empty);
            BackupJobCollection.Enable(false);
            BackupJobCollection.AddLibraryFolders(null);
        }
        else if (BackupTypeSelected == BackupType.Media)
        {
            SetTargetPathTemporarily(string.Empty);
            BackupJobCollection.Enable(false);
            BackupJobCollection.AddMediaFolders(null);
        }
        else if (BackupTypeSelected == BackupType.RepeatRecent)
        {
            SetTargetPathTemporarily(AppConfig.Settings.LastTargetUsed.Path);
        }
        else
        {
            SetTargetPathTemporarily(string.Empty);
            BackupJobCollection.Enable(true);
        }

        RefreshFolders();
    }

    private void RefreshFolders()
    {
        AllowFolderManipulation = true;
        UpdateBackupJobs(reset: true);

        BackupSourcesControl?.Refresh();
    }
    #endregion Wizard BackupType

    #region Summary Events

    private void Summary_ScheduleCard_Click(object sender, MouseButtonEventArgs e)
    {
        ShowSchedulingDialog();
    }

    private void UpdateScheduledRunsTexts()
    {
        // The card may not exist yet on early init paths.
        if (Summary_ScheduleSummary is null) return;
        // The card shows the next run time only when the schedule is on and a time is known.
        if (CurrentSchedulingEnabled)
        {
            DateTime? next = CurrentScheduling?.NextRun;
            // An enabled card states when the next run fires.
            Summary_ScheduleSummary.Text = next.HasValue
                ? string.Format(CultureInfo.CurrentCulture, Properties.Resources.Schedule_Card_OnNext, next.Value.ToString("g", CultureInfo.CurrentCulture))
                : Properties.Resources.Schedule_Card_On;
        }
        else
        {
            Summary_ScheduleSummary.Text = Properties.Resources.Schedule_Card_Off;
        }
    }

    #endregion Summary Events

    /// <summary>
    /// Identical to schedule the automatic backup settings.
    /// We implement a separate run backup when user creates a new backup settings,
    /// to be able to create a specific new backup name.
    /// </summary>
    /// <returns>false, if user canceled the dialog</returns>
    public bool ShowSchedulingDialog()
    {
        // CurrentScheduling must be set before this is called; UpdateSummary creates it on the way
        // to Review.
        SchedulingDialog dialog = new SchedulingDialog()
        {
            Owner = System.Windows.Window.GetWindow(this),
            Scheduling = (Scheduling)CurrentScheduling.Clone()
        };

        if (dialog.ShowDialog() == true)
        {
            CurrentSchedulingEnabled = dialog.IsSchedulerEnabled;
            CurrentScheduling = dialog.Scheduling.Clone() as Scheduling;

            UpdateScheduledRunsTexts();
            return true;
        }
        return false;
    }

    #region Backup-workflow schedule

    /// <summary>
    /// The Backup workflow's default schedule: enabled, a steady hourly cycle.
    /// </summary>
    private static Scheduling DefaultBackupWorkflowSchedule()
        => new Scheduling { Enabled = true, Recurrence = Scheduling.RecurrencePattern.Hourly, IntervalMinutes = 60 };

    private void Behavior_ScheduleCard_Click(object sender, MouseButtonEventArgs e)
    {
        SchedulingDialog dialog = new SchedulingDialog
        {
            Owner = Window.GetWindow(this),
            Scheduling = (_backupWorkflowSchedule ?? DefaultBackupWorkflowSchedule()).Clone() as Scheduling,
            // The dialog offers the simple cadences only.
            SimpleCadence = true
        };

        if (dialog.ShowDialog() == true)
        {
            // The dialog's on/off answer is copied onto the cloned schedule, which then replaces
            // the workflow's schedule.
            Scheduling s = dialog.Scheduling?.Clone() as Scheduling;
            if (s != null)
            {
                s.Enabled = dialog.IsSchedulerEnabled;
                _backupWorkflowSchedule = s;
            }
            UpdateBehaviorScheduleText();
        }
    }

    /// <summary>Shows the backup workflow's cadence and whether it runs automatically.</summary>
    private void UpdateBehaviorScheduleText()
    {
        var s = _backupWorkflowSchedule ?? DefaultBackupWorkflowSchedule();
        if (Behavior_ScheduleSummary != null)
            Behavior_ScheduleSummary.Text = DescribeCadence(s);
        bool on = s != null && s.Enabled;
        if (Behavior_Automatic_Line != null)
            Behavior_Automatic_Line.Text = on ? Properties.Resources.Backup_Behavior_Automatic_Line : Properties.Resources.Backup_Behavior_Automatic_Line_Manual;
        Behavior_Automatic_Glyph?.SetResourceReference(ContentControl.ContentTemplateProperty, on ? "Backup.Assurance12" : "Backup.ManualOnly12");
    }

    /// <summary>
    /// Hourly reads "every hour", every 15 minutes its own line, a day of the week or a
    /// day of the month reads as a plain cadence sentence with the hour.
    /// </summary>
    private static string DescribeCadence(Scheduling s)
    {
        if (s == null || !s.Enabled)
            return Properties.Resources.Schedule_Card_Off;

        // The hour is clamped to the range 0 to 23 on a fixed date, so an out-of-range value still
        // formats; for example Hour 25 shows as 23:00.
        string hour = new DateTime(2000, 1, 1, Math.Max(0, Math.Min(23, s.Hour)), 0, 0).ToString("t", CultureInfo.CurrentCulture);
        return s.Recurrence switch
        {
            Scheduling.RecurrencePattern.Continuous
                => Properties.Resources.Detail_Schedule_Continuous,
            Scheduling.RecurrencePattern.Hourly
                when s.IntervalMinutes == 15 => Properties.Resources.Detail_Schedule_Every15,
            Scheduling.RecurrencePattern.Hourly
                => Properties.Resources.Detail_Schedule_Hourly,
            Scheduling.RecurrencePattern.Weekly
                => string.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Weekly, ScheduleWeekdayName(s.Day), hour),
            Scheduling.RecurrencePattern.Monthly
                => string.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Monthly, s.Day + 1, hour),
            _ => string.Format(CultureInfo.CurrentCulture, Properties.Resources.Detail_Schedule_Daily, hour),
        };
    }

    private static string ScheduleWeekdayName(int index)
    {
        return index switch
        {
            0 => Properties.Resources.Settings_Schedule_WeekDay_Monday,
            1 => Properties.Resources.Settings_Schedule_WeekDay_Tuesday,
            2 => Properties.Resources.Settings_Schedule_WeekDay_Wednesday,
            3 => Properties.Resources.Settings_Schedule_WeekDay_Thursday,
            4 => Properties.Resources.Settings_Schedule_WeekDay_Friday,
            5 => Properties.Resources.Settings_Schedule_WeekDay_Saturday,
            _ => Properties.Resources.Settings_Schedule_WeekDay_Sunday,
        };
    }

    #endregion

}
