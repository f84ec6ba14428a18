using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Common.Wpf.Data;

using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.LibUI.UI.Controls;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.UI.Controls;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.Base.FileEx;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.Shared.Lib.UI.Support;

using AppResources = MelsaRa.AutoBackup.WinApp.Properties.Resources;


// ReSharper disable PartialMethodWithSinglePart

namespace MelsaRa.AutoBackup.WinApp.UI.MainControls;

/// <summary>
///     RestoreControl uses a BackupSetList to display all backup sets where a restore
///     is possible and shows the available restore sets in the dataGrid that is
///     DataGridBackupItems.
///     When user clicks the next button, PrepareRestore function will prepare the
///     FilesToRestore structure to show.
/// </summary>
public partial class RestoreControl
{
    /// <summary>
    ///     Gets or sets the CallAfterFinishedFunction which is called when this control is finished.
    ///     It informs the host whether a restore was done and may then shutdown afterwards.
    /// </summary>
    /// <value>
    ///     The call after finished function.
    /// </value>
    public Action<bool, bool, bool> CallAfterFinishedFunction { get; set; }

    /// <summary>
    ///     Gets or sets the set title function.
    /// </summary>
    /// <value>
    ///     The set title function.
    /// </value>
    public Action<string, bool> SetTitleFunction { get; set; }

    /// <summary>
    ///     Gets a count of all selected files.
    /// </summary>
    public long GetSelectedFilesToRestoreCount()
    {
        // FilesToRestore is null before any source has loaded and after an unreadable archive, and
        // the count is then zero.
        if (FilesToRestore != null)
        {
            return FilesToRestore.ChildrenCountEnabled;
        }

        return 0;
    }

    /// <summary>
    ///     Gets a length of all selected files.
    /// </summary>
    public long GetSelectedFilesToRestoreLength()
    {
        if (FilesToRestore != null)
        {
            return FilesToRestore.ChildrenLengthEnabled;
        }

        return 0;
    }

    /// <summary>
    ///     Gets a count of all selected folders (empty folders included).
    /// </summary>
    public long GetSelectedFoldersToRestoreCount()
    {
        if (FilesToRestore != null)
        {
            return FilesToRestore.ChildrenFoldersCountEnabled;
        }

        return 0;
    }

    /// <summary>
    ///     True when anything is selected for restore, files or folders.
    /// </summary>
    public bool HasSelectionToRestore() => GetSelectedFilesToRestoreCount() > 0 || GetSelectedFoldersToRestoreCount() > 0;

    #region Init

    /// <summary>
    ///     Initializes a new instance of the <see cref="RestoreControl" /> class.
    /// </summary>
    public RestoreControl()
    {
        Init();
    }

    /// <summary>
    ///     Init.
    /// </summary>
    private void Init()
    {
        InitializeComponent();

        ControlBase.HideTabControlHeader(Wizard);
        Restore_Timeline.PointSelected += OnTimelinePointSelected;
        Restore_SelectFilesControl.SelectionChanged += (_, _) => UpdateWizardButtons();
        Restore_SelectFilesControl.LoadingCancelled += (_, _) => WizardLogic(WizardStep.Previous);
    }

    /// <summary>
    ///     User control loaded.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        ControlBase.HideTabControlHeader(Wizard);

        UpdateWizardButtons();

        // The callbacks are attached on load, after the XAML controls exist. Both path steps share
        // one handler, which tells them apart by the selected tab.
        RestoreFrom_TargetPathControl.CallAfterFinishedFunction = UpdateAfterSelectTargetPath;
        RestoreTo_TargetPathControl.CallAfterFinishedFunction = UpdateAfterSelectTargetPath;
        // The drive check asks for the selected size at the moment it checks, so it follows the
        // selection made since.
        RestoreTo_TargetPathControl.SelectDriveDeviceControl.GetRequiredFreeDiskSpaceCallback = GetRequiredDiskSpace;
    }

    /// <summary>
    ///     Gets the required disk space.
    /// </summary>
    /// <returns>required disk space</returns>
    private long GetRequiredDiskSpace()
    {
        return GetSelectedFilesToRestoreLength();
    }

    #endregion

    #region Wizard

    /// <summary>
    ///     Defines navigate direction.
    /// </summary>
    private enum WizardStep
    {
        /// <summary>
        ///     Navigate forward
        /// </summary>
        Next,

        /// <summary>
        ///     Navigate backwards
        /// </summary>
        Previous
    }

    /// <summary>
    ///     Update summary page.
    /// </summary>
    private void UpdateSummary()
    {
        Restore_Summary_CreationDate.Text = string.Format(AppResources.RestoreDialog_Summary_Source_Template, BackupTimeStamp.ToString("F"));
        // An archive entry shows its archive path. Only a set-based restore shows the restore-from
        // path.
        Restore_Summary_Source.Text = !string.IsNullOrEmpty(_restoreSourceOverride) ? _restoreSourceOverride : RestoreFromTargetPath;
        Restore_Summary_Target.Text = RestoreToTargetPath;
        // The length comes from byte counts, so casting it to ulong is used for the size
        // formatting.
        Restore_Summary_SelectedFiles.Text = string.Format(AppResources.RestoreDialog_Summary_SelectedFiles_Template, GetSelectedFilesToRestoreCount().PrettyNumberConverter(), ((ulong)GetSelectedFilesToRestoreLength()).ConvertBytes(2, true));
        RestoreDialog_Summary_Explanation2.Text = string.Format(AppResources.RestoreDialog_Summary_Explanation2, AppResources.Wizard_Restore);
    }

    /// <summary>
    ///     Gets the target folder.
    /// </summary>
    private string RestoreToTargetPath => RestoreTo_TargetPathControl.GetTargetPath();

    /// <summary>
    ///     Gets the target folder.
    /// </summary>
    private string RestoreFromTargetPath => RestoreFrom_TargetPathControl.GetTargetPath();

    /// <summary>
    ///     Update target stats.
    /// </summary>
    private void UpdateTargetStats()
    {
        var minimumSpaceRequired = GetSelectedFilesToRestoreLength();

        RestoreTo_TargetPathControl.MinimumSpaceRequired = minimumSpaceRequired;
    }

    /// <summary>
    ///     Handles the TextChanged event of the TargetPath control.
    /// </summary>
    private void TargetPath_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateTargetStats();
        UpdateWizardButtons();
    }

    /// <summary>
    ///     Handles next button click.
    /// </summary>
    private void Next_Click(object sender, RoutedEventArgs e)
    {
        WizardLogic(WizardStep.Next);
    }

    /// <summary>
    ///     Handles previous button click.
    /// </summary>
    private void Previous_Click(object sender, RoutedEventArgs e)
    {
        WizardLogic(WizardStep.Previous);
    }

    /// <summary>
    ///     Wizard logic.
    /// </summary>
    /// <param name="wizardStep">The wizard step.</param>
    private void WizardLogic(WizardStep wizardStep)
    {
        if (wizardStep == WizardStep.Previous)
        {
            if (TabItem_BackupsOverview.IsSelected)
            {
                RestoreFrom_TargetPathControl.SelectDriveDeviceControl.Update();
                SelectStep(TabItem_RestoreFrom);
            }
            else if (TabItem_Summary.IsSelected)
            {
                RestoreTo_TargetPathControl.SelectDriveDeviceControl.Update();
                SelectStep(TabItem_RestoreTo);
            }
            else if (TabItem_SelectFilesToRestore.IsSelected)
            {
                // The Previous button is already collapsed in this case. This guard also stops
                // calls made through LoadingCancelled.
                if (_recoveryLaunch)
                {
                    // A recovery launch has one file selection and nowhere to go back to.
                    return;
                }

                // A pending read is cancelled before leaving, so its result does not land on a
                // step that is no longer shown.
                CancelArchiveScan();
                // No override means the tree came from the backup overview, so going back leads
                // there.
                if (_restoreSourceOverride == null)
                {
                    SelectStep(TabItem_BackupsOverview);
                }
                else if (_enteredFromPairList)
                {
                    // Entered from the pair list there is no earlier wizard step, so the host is
                    // told that the wizard ended without a restore.
                    CallAfterFinishedFunction?.Invoke(false, true, false);
                }
                else
                {
                    RestoreFrom_TargetPathControl.SelectDriveDeviceControl.Update();
                    SelectStep(TabItem_RestoreFrom);
                }
            }
            else if (TabItem_RestoreTo.IsSelected)
            {
                SelectStep(TabItem_SelectFilesToRestore);
            }
        }
        else if (wizardStep == WizardStep.Next)
        {
            if (TabItem_BackupsOverview.IsSelected)
            {
                // The tree is built before the step is selected, so the file selection step opens
                // with content.
                PrepareRestore();
                SelectStep(TabItem_SelectFilesToRestore);
            }
            else if (TabItem_SelectFilesToRestore.IsSelected)
            {
                // The required space is set before the target step is shown, so the drive check
                // uses the current selection size.
                UpdateTargetStats();
                RestoreTo_TargetPathControl.SelectDriveDeviceControl.Update();
                SelectStep(TabItem_RestoreTo);
            }
            else if (TabItem_Summary.IsSelected)
            {
                Internals.Log?.Info(AppResources.Log_RunRestore);

                DoRestore();
            }
        }

        UpdateWizardButtons();
    }

    /// <summary>
    ///     Switch the buttons based on the active step.
    /// </summary>
    public void UpdateWizardButtons()
    {
        // Errors while switching the buttons are ignored, so a navigation in progress is never
        // interrupted.
        try
        {
            // A recovery launch has exactly one file selection, there is no selection screen to go
            // back to.
            Previous.Visibility = _recoveryLaunch && TabItem_SelectFilesToRestore.IsSelected ? Visibility.Collapsed : Visibility.Visible;

            // Enabling the button
            if (TabItem_BackupsOverview.IsSelected)
            {
                // Next is only enabled here and never disabled. UpdateButtons handles the disabled
                // state.
                if (BackupItemsDataGrid.SelectedItem is BackupSetViewModel)
                {
                    Next.IsEnabled = true;
                }
            }
            else if (TabItem_SelectFilesToRestore.IsSelected)
            {
                // While the archive contents are still being read nothing is selectable yet, and
                // leaving for the next step would restore an empty selection.
                Next.IsEnabled = _archiveScanCts == null && HasSelectionToRestore();
            }
            else
            {
                Next.IsEnabled = true;
            }

            // Next button visible?
            Next.Visibility = TabItem_Summary.IsSelected ? Visibility.Collapsed : Visibility.Visible;

            // Finish button visible?
            Finish.Visibility = TabItem_Summary.IsSelected ? Visibility.Visible : Visibility.Collapsed;
        }
        catch
        {
            // nothing to do
        }
    }

    /// <summary>
    ///     Prepare wizard before start.
    /// </summary>
    public void InitWizard()
    {
        _enteredFromPairList = false;
        _recoveryLaunch = false;
        _restoreSourceOverride = null;
        RestoreFrom_TargetPathControl.SelectDriveDeviceControl.Update();
        SelectStep(TabItem_RestoreFrom);

        UpdateButtons();
    }

    /// <summary>
    ///     Select a new wizard step.
    /// </summary>
    /// <param name="tabItem">Wizard step to go.</param>
    private void SelectStep(TabItem tabItem)
    {
        // Select the step
        tabItem.IsSelected = true;

        // The navigation is not shown on the progress and target path steps
        WizardNavigation.Visibility = (tabItem != TabItem_RestoreProgress) && (tabItem != TabItem_RestoreFrom) && (tabItem != TabItem_RestoreTo) ? Visibility.Visible : Visibility.Collapsed;
        SelectBackup_StackPanel.Visibility = tabItem == TabItem_BackupsOverview ? Visibility.Visible : Visibility.Collapsed;

        // Update Title
        SetTitleFunction?.Invoke(tabItem.Header.ToString() ?? string.Empty, tabItem != TabItem_RestoreProgress);

        UpdateWizardButtons();
    }

    #endregion

    #region Restore

    /// <summary>
    ///     The worker running the restore.
    /// </summary>
    private BackgroundWorker RestoreWorker;

    /// <summary>
    ///     The last progress shown.
    /// </summary>
    private ProgressStatus previousProgressStatus;

    /// <summary>
    ///     The restore engine.
    /// </summary>
    private RestoreEngine RestoreEngine;

    /// <summary>
    ///     The progress control of the running restore.
    /// </summary>
    private ProgressControl Restore_ProgressControl;

    /// <summary>
    ///     The archive restored from when it did not come from the restore-from step.
    /// </summary>
    private string _restoreSourceOverride;

    /// <summary>
    ///     Cancels the archive read in progress, if any.
    /// </summary>
    private CancellationTokenSource _archiveScanCts;

    /// <summary>
    ///     True when the wizard was entered from the pair list.
    /// </summary>
    private bool _enteredFromPairList;

    /// <summary>
    ///     True when the wizard was started in recovery mode.
    /// </summary>
    private bool _recoveryLaunch;

    /// <summary>
    ///     Gets or sets the files to restore tree.
    /// </summary>
    private FileObject FilesToRestore { get; set; }

    /// <summary>
    ///     Gets or sets the backup time stamp.
    /// </summary>
    private DateTime BackupTimeStamp { get; set; }

    #endregion

    #region Restore From

    /// <summary>
    ///     Init the restore from backup sets.
    /// </summary>
    /// <param name="backupSetsToRestore">Backups to restore.</param>
    public void InitRestore(BackupSetList backupSetsToRestore)
    {
        // A fresh engine per set-based restore, with no archive attached. The archive-based
        // entries create their own engine instead.
        RestoreEngine = new RestoreEngine { ReportIOErrorCallback = ReportIOErrorToUser };
        RestoreEngine.InitRestore(backupSetsToRestore);
        FilesToRestore = RestoreEngine.FilesToRestore;
        BackupTimeStamp = RestoreEngine.BackupTimeStamp;
        // _archivePath is cleared so a timeline selection cannot re-read an archive left over from
        // an earlier entry.
        _archivePath = null;

        // Closing also cancels any pending read. It must come after the new engine is created, so
        // it does not clear the Archive of the engine built here.
        CloseArchiveSource();
        Restore_Timeline.Visibility = Visibility.Collapsed;

        // Null display roots are passed for set-based restores. Only archive trees hand over their
        // children.
        InitRestoreFilesControl(null);
    }

    /// <summary>
    ///     Opens a sync pair's archive for restore, at its latest version.
    /// </summary>
    /// <param name="pair">The sync pair to restore.</param>
    /// <remarks>
    ///     From the pair list the destination is already known - it is the pair's left-hand
    ///     side - so the wizard goes straight to the file selection.
    /// </remarks>
    public void InitRestoreForPair(SyncPair pair)
    {
        // A null pair is ignored, and the wizard stays where it was.
        if (pair == null)
        {
            return;
        }

        _enteredFromPairList = true;
        _recoveryLaunch = false;
        _scannedPair = pair;

        // The pair's right path is its archive, which is what is restored from. The left path,
        // the pair's source, is what a restore targets.
        if (!string.IsNullOrEmpty(pair.Left))
        {
            AppConfig.UpdateRestoreToPath(pair.Left);
        }

        // When the archive cannot be read, the notice step has already been shown and nothing is
        // opened.
        if (ShowNoticeIfArchiveUnavailable(pair))
        {
            return;
        }

        InitRestoreFromArchivePath(pair.Right);
    }

    /// <summary>
    ///     Shows a notice when the sync pair's archive cannot be restored from right now.
    /// </summary>
    /// <returns><see langword="true" /> when a notice was shown, <see langword="false" /> when the archive can be read.</returns>
    /// <remarks>
    ///     Looking inside an archive is a read, not a write, which is why this uses the
    ///     forgiving form of the guard.
    /// </remarks>
    private bool ShowNoticeIfArchiveUnavailable(SyncPair pair)
    {
        DestinationVolumeResult check;

        // Any exception from the check is treated as passable, so the restore goes on to the
        // actual read.
        try
        {
            check = DestinationVolumeGuard.Check(pair);
        }
        catch (Exception ex)
        {
            // Nothing sensible can be concluded from a check that failed, and refusing the
            // whole restore over a diagnostic error would be worse than proceeding.
            Internals.Log?.Error($"Checking the destination of '{pair.Name ?? string.Empty}' failed", ex);

            return false;
        }

        if (check.IsOk)
        {
            return false;
        }

        // A pending read and the open handle belong to the previous source and are dropped before
        // the notice for this pair is set up.
        CancelArchiveScan();
        CloseArchiveSource();

        // The pair's archive is still recorded as the source. Going back and the summary then
        // treat this as an archive entry, not a set-based one.
        _restoreSourceOverride = pair.Right;
        _archivePath = pair.Right;

        // No restore readable - no file selection counted, and no stale timeline for the
        // other pair this control used to be showing.
        FilesToRestore = null;
        Restore_Timeline.Visibility = Visibility.Collapsed;

        // The step is selected before the notice text is set, and the notice stays visible because
        // nothing hides it until the next read starts.
        SelectStep(TabItem_SelectFilesToRestore);
        switch (check.State)
        {
            case DestinationVolumeState.WrongVolume:
                ShowArchiveNotice(AppResources.Issue_WrongDrive_Title, string.Format(CultureInfo.CurrentCulture, AppResources.Issue_WrongDrive_Detail, check.Found?.DisplayName ?? string.Empty,
                    check.Expected?.DisplayName ?? pair.Right ?? string.Empty));

                break;
            case DestinationVolumeState.NotConnected:
                ShowArchiveNotice(AppResources.Restore_ArchiveUnavailable_Title, string.Format(CultureInfo.CurrentCulture, AppResources.Restore_ArchiveUnavailable_Detail, check.Expected?.DisplayName ?? pair.Right ?? string.Empty));

                break;
            default:
                ShowArchiveNotice(AppResources.Issue_DestinationUnreachable_Title, string.Format(CultureInfo.CurrentCulture, AppResources.Issue_DestinationUnreachable_Detail, pair.Right ?? string.Empty));

                break;
        }

        return true;
    }

    /// <summary>
    ///     Opens a sync pair's archive for restore in recovery mode.
    /// </summary>
    /// <param name="archivePath">Archive root of the pair.</param>
    /// <param name="pairName">Name of the pair - logged, nothing more.</param>
    /// <remarks>
    ///     A recovery launch goes straight into the file selection, with no step to go back to.
    /// </remarks>
    public void InitRestoreForRecoveryLaunch(string archivePath, string pairName)
    {
        // An empty path leaves the wizard untouched.
        if (string.IsNullOrEmpty(archivePath))
        {
            return;
        }

        _enteredFromPairList = false;
        _recoveryLaunch = true;
        // A recovery launch has no pair, so no folder count is stored afterwards.
        _scannedPair = null;

        // The files go to the user's documents folder.
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // GetFolderPath can return an empty string. In that case the last used target is kept.
        if (!string.IsNullOrEmpty(documents))
        {
            AppConfig.UpdateRestoreToPath(documents);
        }

        InitRestoreFromArchivePath(archivePath);

        if (!string.IsNullOrEmpty(pairName))
        {
            Internals.Log?.Info("Recovery mode for backup '{0}'", pairName);
        }
    }

    /// <summary>
    ///     Shared tail of every archive-based entry into this wizard.
    /// </summary>
    /// <remarks>
    ///     Three callers come through here - reading an archive by browsing to its root, a
    ///     sync pair from the pair list, and a start into recovery mode: go to the
    ///     file-selection step first, and only then read the archive contents.
    /// </remarks>
    private void InitRestoreFromArchivePath(string archivePath)
    {
        // The override and _archivePath must be set before the read, because ApplyRestoreTree and
        // the summary use them.
        _restoreSourceOverride = archivePath;
        _archivePath = archivePath;

        // Opening may show an unlock prompt or a notice. It happens before the engine is created,
        // so the engine gets the final handle.
        OpenArchiveSource(archivePath);

        RestoreEngine = new RestoreEngine { ReportIOErrorCallback = ReportIOErrorToUser, Archive = _archiveSource };

        // An archive source gets the time range slider.
        Restore_Timeline.Visibility = Visibility.Visible;

        // The wizard step goes first, on its own; the archive contents are read afterwards
        // while the progress display is shown.
        SelectStep(TabItem_SelectFilesToRestore);

        // Read the latest point, together with the timeline.
        BeginArchiveScan(archivePath, PairArchiveReader.Latest, true);
    }

    /// <summary>
    ///     Rebuilds the file selection tree for a new point on the restore timeline.
    /// </summary>
    private void LoadArchiveAtPointInTime(DateTime pointInTime)
    {
        // Without an archive path the timeline has nothing to re-read, for example after a
        // set-based restore.
        if (string.IsNullOrEmpty(_archivePath))
        {
            return;
        }

        // The timeline keeps its points, only the tree is rebuilt.
        BeginArchiveScan(_archivePath, pointInTime, false);
    }

    /// <summary>
    ///     Reads the archive for the current content of the file selection step, off the UI
    ///     thread.
    /// </summary>
    /// <param name="archivePath">The archive being read.</param>
    /// <param name="pointInTime">The timeline point - <see cref="PairArchiveReader.Latest" /> for the newest point, which is what a restore needs.</param>
    /// <param name="withTimeline">
    ///     <see langword="true" /> when a new source is being read - the timeline is (re)filled from the
    ///     points found then; <see langword="false" /> for a move along it, which keeps the points already there.
    /// </param>
    private async void BeginArchiveScan(string archivePath, DateTime pointInTime, bool withTimeline)
    {
        // One read at a time for the whole step. A new read cancels the one in flight, and the
        // result of a cancelled read must never be allowed to install itself. The source handle
        // is captured here and never re-read afterwards.
        CancelArchiveScan();

        // Each read owns its own token source. The field points to the current one, and every
        // later step checks it by reference to tell whether this read has been superseded.
        var scanCts = new CancellationTokenSource();
        _archiveScanCts = scanCts;

        var token = scanCts.Token;
        // The source is captured once. A later OpenArchiveSource that swaps _archiveSource cannot
        // change the handle this read already uses.
        var scanSource = _archiveSource;

        HideArchiveNotice();
        ShowArchiveScan(true);
        BeginArchiveScanDisplay(archivePath, scanSource);

        // The reader reports from its own task, so the display follows on the dispatcher.
        var reporter = new Progress<ArchiveScanProgress>(p =>
        {
            // Progress from a superseded read is dropped, so an old read cannot overwrite the
            // counter or bar of the read that replaced it.
            if (ReferenceEquals(_archiveScanCts, scanCts))
            {
                UpdateArchiveScanDisplay(p);
            }
        });

        try
        {
            // The token is passed to Task.Run as well as to the read. A read cancelled before it
            // starts ends in OperationCanceledException without running at all.
            var result = await Task.Run(() => ScanArchive(archivePath, pointInTime, scanSource, token, reporter), token);

            // After the await this runs on the UI thread again. A read that was cancelled, or
            // replaced by a newer one, must not install its tree or timeline, even if it finished
            // normally.
            if (token.IsCancellationRequested || !ReferenceEquals(_archiveScanCts, scanCts))
            {
                return;
            }

            // Remember the folder count for the progress bar of later reads.
            RememberFolderCount(archivePath, result.Folders);

            // The timeline is filled from the same read the tree comes from.
            if (withTimeline)
            {
                Restore_Timeline.SetPoints(result.Stamps, result.Tree.ChildrenMaxLastWriteTime, result.FirstBackupTime);
            }

            ApplyRestoreTree(result.Tree, pointInTime);

            // The empty-archive notice is only considered for a new source. Moving along the
            // timeline to a point with no files leaves the notice off.
            if (withTimeline && result.Stamps.Count == 0 && (result.Tree.Children == null || result.Tree.Children.Count == 0))
            {
                ShowArchiveNotice(AppResources.Restore_ArchiveEmpty_Title, string.Format(CultureInfo.CurrentCulture, AppResources.Restore_ArchiveEmpty_Detail, archivePath));
            }
        }
        catch (OperationCanceledException)
        {
            // superseded by a newer read or by leaving this step - nothing to report
        }
        catch (Exception ex)
        {
            // The archive cannot be read.
            Internals.Log?.Error($"Reading the backup at '{archivePath}' failed", ex);

            // The warning only appears for the current read. A read that failed after it was
            // superseded is logged but stays silent.
            if (!token.IsCancellationRequested && ReferenceEquals(_archiveScanCts, scanCts))
            {
                FilesToRestore = null;
                MessageBoxEx.Show(AppResources.Restore_ReadingArchive_Failed, AppResources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning, false);
            }
        }
        finally
        {
            // Only the current read clears the field and removes the wait screen. A superseded
            // read reaching here must leave the newer read's wait screen in place.
            if (ReferenceEquals(_archiveScanCts, scanCts))
            {
                _archiveScanCts = null;
                ShowArchiveScan(false);
            }
        }
    }

    /// <summary>
    ///     The off-UI part of a read - builds the tree and the timeline points.
    /// </summary>
    private static ArchiveScanResult ScanArchive(string archivePath, DateTime pointInTime, ArchiveSource archive, CancellationToken token, IProgress<ArchiveScanProgress> reporter)
    {
        var folders = 0;

        // Keeps the last folder count reported.
        var countingReporter = new CountingProgress(reporter, p => folders = p.Folders);

        var tree = PairArchiveReader.BuildTree(archivePath, pointInTime, out var stamps, archive, token, countingReporter);

        DateTime firstBackupTime;

        // A remote archive has no creation time to read, so the caption falls back to the
        // first backup point in that case.
        if (archive != null && archive.IsRemote)
        {
            firstBackupTime = DateTime.MinValue;
        }
        else
        {
            try
            {
                // A missing or inaccessible folder also ends up as DateTime.MinValue instead of
                // failing the read.
                firstBackupTime = Directory.GetCreationTime(archivePath);
            }
            catch
            {
                firstBackupTime = DateTime.MinValue;
            }
        }

        return new ArchiveScanResult(tree, stamps, firstBackupTime, folders);
    }

    /// <summary>The pieces a scan produces, handed back to the UI thread as one value.</summary>
    private sealed class ArchiveScanResult
    {
        /// <summary>Initializes a new instance of the <see cref="ArchiveScanResult"/> class.</summary>
        public ArchiveScanResult(FileObject tree, List<DateTime> stamps, DateTime firstBackupTime, int folders)
        {
            Tree = tree;
            Stamps = stamps;
            FirstBackupTime = firstBackupTime;
            Folders = folders;
        }

        public FileObject Tree { get; }

        public List<DateTime> Stamps { get; }

        public DateTime FirstBackupTime { get; }

        public int Folders { get; }
    }

    /// <summary>Forwards every report to two places - the display and the count kept.</summary>
    private sealed class CountingProgress : IProgress<ArchiveScanProgress>
    {
        private readonly IProgress<ArchiveScanProgress> _inner;

        private readonly Action<ArchiveScanProgress> _observe;

        public CountingProgress(IProgress<ArchiveScanProgress> inner, Action<ArchiveScanProgress> observe)
        {
            _inner = inner;
            _observe = observe;
        }

        public void Report(ArchiveScanProgress value)
        {
            // The count is taken before forwarding, so the value returned in the result matches
            // the last report made.
            _observe(value);
            _inner.Report(value);
        }
    }
    /// <summary>
    ///     Aborts a read that has not finished.
    /// </summary>
    /// <remarks>
    ///     Called when the user picks a different drive or directory whose restorable contents
    ///     are not there yet - two reads must not be able to overwrite each other's result.
    /// </remarks>
    private void CancelArchiveScan()
    {
        // The field is cleared before Cancel. The finally block of the cancelled read then sees a
        // mismatch, and UpdateWizardButtons sees no read running.
        var existing = _archiveScanCts;

        _archiveScanCts = null;

        if (existing == null)
        {
            return;
        }

        try
        {
            // Cancel can throw when the source has already been disposed. It is swallowed here
            // because the read is abandoned either way.
            existing.Cancel();
        }
        catch
        {
            // already disposed - nothing left to cancel
        }

        // This runs only when a read was actually pending. Without a pending read the wait screen
        // is already hidden.
        ShowArchiveScan(false);
    }

    /// <summary>
    ///     Toggles the wait-screen that replaces the file selection while a read is in progress.
    /// </summary>
    private void ShowArchiveScan(bool running)
    {
        Restore_ArchiveScan.Visibility = running ? Visibility.Visible : Visibility.Collapsed;

        // Navigation is only allowed once a restorable source is in place.
        UpdateWizardButtons();
    }

    /// <summary>
    ///     Shows why the chosen restore source cannot be read, in place of the file selection.
    /// </summary>
    private void ShowArchiveNotice(string title, string detail)
    {
        Restore_ArchiveNotice_Title.Text = title;
        Restore_ArchiveNotice_Detail.Text = detail;
        Restore_ArchiveNotice.Visibility = Visibility.Visible;
    }

    /// <summary>
    ///     Removes a notice again once the restore source is readable.
    /// </summary>
    private void HideArchiveNotice()
    {
        Restore_ArchiveNotice.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    ///     Starts the progress caption for a scan.
    /// </summary>
    /// <param name="archivePath">The archive being read.</param>
    /// <param name="archive">The resolved source - only one that is slow to list gets the "this can take a while" line.</param>
    private void BeginArchiveScanDisplay(string archivePath, ArchiveSource archive)
    {
        Restore_ArchiveScan_SlowHint.Visibility = archive?.IsSlowToList == true ? Visibility.Visible : Visibility.Collapsed;

        _expectedFolders = ExpectedFolderCount(archivePath);

        // Nothing counted yet for this archive, so no fill level can be shown.
        Restore_ArchiveScan_Bar.IsIndeterminate = _expectedFolders <= 0;
        Restore_ArchiveScan_Bar.Value = 0;

        // The counter starts at zero, so no numbers from a previous read stay visible.
        UpdateArchiveScanDisplay(new ArchiveScanProgress(0, 0));
    }

    /// <summary>
    ///     Updates what has been read so far.
    /// </summary>
    private void UpdateArchiveScanDisplay(ArchiveScanProgress progress)
    {
        // Raw counts of folders and files read so far.
        Restore_ArchiveScan_Counter.Text = string.Format(CultureInfo.CurrentCulture, AppResources.Restore_ReadingArchive_Counter, progress.Folders, progress.Files);

        if (_expectedFolders <= 0)
        {
            return;
        }

        // The bar is driven by folders only. For example, 250 folders read of 1000 expected gives
        // 25.
        var percent = 100.0 * progress.Folders / _expectedFolders;

        // The expected count is an estimate and can sit a little under the real figure.
        Restore_ArchiveScan_Bar.Value = Math.Min(100.0, percent);
    }

    /// <summary>
    ///     How many folders the archive being read is expected to hold, for the progress bar.
    /// </summary>
    /// <remarks>
    ///     This figure is only the denominator of the progress bar, which is clamped.
    /// </remarks>
    private long ExpectedFolderCount(string archivePath)
    {
        // A count measured in this session comes first. The pair's stored figure is used only when
        // no count has been measured yet, and zero means unknown.
        if (_folderCountByArchive.TryGetValue(archivePath, out var known) && known > 0)
        {
            return known;
        }

        // A restore that was opened from a pair reads that pair's own archive.
        var fromPair = _scannedPair?.ArchiveFolderCount ?? 0;

        return fromPair;
    }

    /// <summary>
    ///     Notes how many folders reading this archive gives.
    /// </summary>
    private void RememberFolderCount(string archivePath, int folders)
    {
        // A read that found no folders gives no useful denominator and is not remembered.
        if (folders <= 0)
        {
            return;
        }

        // The cache is keyed case-insensitively. The same archive root typed in different case
        // shares one count.
        _folderCountByArchive[archivePath] = folders;

        if (_scannedPair == null)
        {
            return;
        }

        var stored = _scannedPair.ArchiveFolderCount;

        // Within five percent of the stored figure - nothing worth saving.
        if (stored > 0 && Math.Abs(stored - folders) * 20 <= stored)
        {
            return;
        }

        // The pair's figure is updated in memory even if the save below fails, so later reads in
        // this session still use it.
        _scannedPair.ArchiveFolderCount = folders;

        try
        {
            // A failed save only loses the estimate for the progress bar. It is logged at debug
            // level and does not reach the user.
            AppConfig.Save(true);
        }
        catch (Exception ex)
        {
            Internals.Log?.Debug("Storing the folder count failed: {0}", ex.Message);
        }
    }

    /// <summary>Archive currently read from.</summary>
    private string _archivePath;

    /// <summary>
    ///     The archive being restored from, opened once for the whole restore.
    /// </summary>
    /// <remarks>
    ///     Browsing the timeline, scanning for files and the run itself all read through this one
    ///     handle.
    /// </remarks>
    private ArchiveSource _archiveSource;

    /// <summary>
    ///     The password vault that unlocks the archive at <see cref="_archivePath" />, if it is
    ///     encrypted.
    /// </summary>
    private Vault _archiveVault;

    /// <summary>
    ///     Opens the archive for the whole restore and opens the user's encryption vault when
    ///     the archive needs one.
    /// </summary>
    private void OpenArchiveSource(string archivePath)
    {
        // Closing first also cancels any read still running against the old handle.
        CloseArchiveSource();

        if (string.IsNullOrEmpty(archivePath))
        {
            return;
        }

        _archiveSource = ArchiveSource.For(archivePath);
        _archiveVault = TryUnlockArchive(archivePath);

        // The archive is opened without a vault when unlocking failed or no vault is needed.
        // Reading an encrypted archive may then fail.
        if (_archiveVault != null)
        {
            _archiveSource.WithVault(_archiveVault);
        }
    }

    /// <summary>
    ///     Closes the archive source this control opened.
    /// </summary>
    private void CloseArchiveSource()
    {
        // Nothing continues a read against this handle once it is closed, including one the
        // timeline has left behind.
        CancelArchiveScan();

        try
        {
            _archiveSource?.Dispose();
        }
        catch
        {
            // nothing to do
        }

        _archiveSource = null;

        try
        {
            _archiveVault?.Dispose();
        }
        catch
        {
            // nothing to do
        }

        _archiveVault = null;

        // The engine must not keep a handle that has just been disposed.
        if (RestoreEngine != null)
        {
            RestoreEngine.Archive = null;
        }
    }

    /// <inheritdoc cref="ArchiveUnlock.TryUnlock"/>
    private Vault TryUnlockArchive(string archivePath)
    {
        var locked = ArchiveUnlock.TryUnlock(archivePath, Window.GetWindow(this), out var needsVault);

        // needsVault reports that a vault is required, which is told to the user with this
        // information message.
        if (needsVault)
        {
            MessageBoxEx.Show(AppResources.Vault_Restore_Locked, AppResources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information, false);
        }

        return locked;
    }

    /// <summary>
    ///     Loads an already built restore tree into the file selection control.
    /// </summary>
    /// <param name="tree">The archive's restore source, from <see cref="PairArchiveReader.BuildTree" />.</param>
    /// <param name="pointInTime">The timeline point the tree was built for.</param>
    private void ApplyRestoreTree(FileObject tree, DateTime pointInTime)
    {
        // The set-based path may not have created an engine yet, so one is made here when needed.
        RestoreEngine ??= new RestoreEngine { ReportIOErrorCallback = ReportIOErrorToUser };

        // The Latest marker is not a real point in time. It becomes the current time, which is the
        // stamp the engine and the summary then show.
        var stamp = pointInTime == PairArchiveReader.Latest ? DateTime.Now : pointInTime;

        // The snapshot's dated versions need the archive they were read from.
        RestoreEngine.InitRestoreFromPairArchive(tree, stamp, _archivePath);

        FilesToRestore = RestoreEngine.FilesToRestore;
        BackupTimeStamp = RestoreEngine.BackupTimeStamp;

        // For an archive at a drive root, the root node itself is disabled.
        if (FilesToRestore != null && IsDriveRootPath(_archivePath))
        {
            FilesToRestore.IsEnabled = false;
        }

        // Only the children are shown as top level entries. The root node stays the object that
        // holds the selection counts.
        InitRestoreFilesControl(FilesToRestore?.Children);
        UpdateWizardButtons();
    }

    private static bool IsDriveRootPath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        string root;

        try
        {
            // GetPathRoot can throw on malformed paths. Such a path is treated as not a drive
            // root.
            root = Path.GetPathRoot(path);
        }
        catch
        {
            return false;
        }

        return !string.IsNullOrEmpty(root) && string.Equals(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     Init the restore files control that allow the user to choose the desired files.
    /// </summary>
    /// <param name="displayRoots">The tree's top level folders.</param>
    private void InitRestoreFilesControl(IEnumerable<FileObject> displayRoots)
    {
        // Nothing is initialized without a tree, for example after an unreadable archive has set
        // FilesToRestore to null.
        if (FilesToRestore == null)
        {
            return;
        }

        Restore_SelectFilesControl.Initialize(new FileObjectRestoreFileSource(FilesToRestore, displayRoots), BackupTimeStamp.ToString("g"));
    }

    /// <summary>Re-reads the selected pair's archive as of the chosen timeline point.</summary>
    private void OnTimelinePointSelected(DateTime pointInTime)
    {
        LoadArchiveAtPointInTime(pointInTime);
    }

    private MelsaRa.AutoBackup.LibEngine.BusinessLogic.Engine.MissingDriveResult ReportIOErrorToUser(string path)
    {
        var retVal = MelsaRa.AutoBackup.LibEngine.BusinessLogic.Engine.MissingDriveResult.Cancel;

        // Wait blocks the calling thread until the user has answered the dialog on the UI thread.
        // The answer is then in retVal when it is returned.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
        {
            // The cancel button is hidden while the dialog is open, and shown again once the user
            // has answered.
            Restore_ProgressControl.HideCancelButton();

            // The prefix for long paths is removed so the user sees a normal path.
            var displayPath = path.RemoveMaxPathPrefix();
            var message = string.Format(AppResources.Restore_MissingDrive_Msg_Text, displayPath);
            retVal = UI.Dialogs.MissingDriveDialogEx.Show(message, AppResources.Restore_MissingDrive_Msg_Title);

            Restore_ProgressControl.ShowCancelButton();
        })).Wait();

        return retVal;
    }

    /// <summary>
    ///     Run restore engine.
    /// </summary>
    private void DoRestore()
    {
        // The restore does not start while another run blocks it, and the wizard stays on the
        // summary step.
        if (RunConflict.Blocks(nameof(DoRestore)))
        {
            return;
        }

        // The target is handed to the engine here, at run time, so a change on the restore-to step
        // before Finish is still applied.
        RestoreEngine.SetTargetPath(RestoreToTargetPath);

        // Start backup
        RestoreWorker = new BackgroundWorker();

        // Create a new instance of the configuration restore progress control and add it to the host.
        Restore_ProgressControl = new ProgressControl();
        // A progress control left over from an earlier run is removed, so only the control of this
        // run receives status updates.
        Main_Progress.Children.Clear();
        Main_Progress.Children.Add(Restore_ProgressControl);
        Restore_ProgressControl.WorkerEngine = RestoreEngine;
        Restore_ProgressControl.CallAfterFinishedFunction = UpdateAfterRestore;
        Restore_ProgressControl.ShowLog = ShowLog;
        Restore_ProgressControl.Init(ProgressControl.ViewType.Restore);
        Restore_ProgressControl.SetRestoreScope(!string.IsNullOrEmpty(_restoreSourceOverride) ? _restoreSourceOverride : RestoreFromTargetPath, BackupTimeStamp);

        // Wire up the events so the UI can update.
        RestoreWorker.ProgressChanged += RunRestore_Worker_ProgressChanged;
        RestoreWorker.RunWorkerCompleted += RunRestore_Worker_RunWorkerCompleted;
        RestoreWorker.WorkerSupportsCancellation = true;
        RestoreWorker.WorkerReportsProgress = true;

        // The cancel under the progress page is this run's cancel - set before the page is
        // revealed, since revealing navigates away and the user could already press it.
        var restoring = RestoreEngine;

        // The run is registered before the progress step is selected. The cancel and reveal
        // callbacks are then in place before the page can be reached.
        BackupStatus.Instance.BeginRun(RunKind.Restore, null, () =>
        {
            try
            {
                restoring.Cancel(true);
            }
            catch
            {
                // nothing to do
            }
        },
            false, null, RevealProgressPage);

        // Keep the agent from starting its own run while a restore is in progress.
        BackupAgent.SuppressAutomatic = true;

        SelectStep(TabItem_RestoreProgress);

        // Run restore.
        RestoreEngine.RunAsync(RestoreWorker);
    }

    /// <summary>
    ///     Brings this page forward when a running restore is opened from the main window.
    /// </summary>
    private void RevealProgressPage()
    {
        (Window.GetWindow(this) as MelsaRa.AutoBackup.WinApp.UI.Main.MainWindow)?.RevealHostedPage(this);
        SelectStep(TabItem_RestoreProgress);
    }

    /// <summary>
    ///     Updates the wizard. Also enables and disables the next and previous button.
    /// </summary>
    private void UpdateAfterRestore(bool restoreWasRun, bool shutdown, bool exitApplication)
    {
        // The wizard is reset to its first step before the host is told, so a later return to this
        // page starts over.
        InitWizard();

        CallAfterFinishedFunction?.Invoke(restoreWasRun, restoreWasRun, shutdown);
    }

    /// <summary>
    ///     Handles the ProgressChanged event of the RunRestore_Worker control.
    ///     Updates restore progress bar.
    /// </summary>
    private void RunRestore_Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        //Update the progress-bar: e.ProgressPercentage and UserState
        var progress = (ProgressStatus)e.UserState;
        // The first report always passes, because there is nothing to compare it with yet.
        if (previousProgressStatus != null)
        {
            // only update if parameter have changed
            if (progress == previousProgressStatus)
            {
                return;
            }
        }

        // A copy is stored, so the next comparison is made against the values as they were shown,
        // not against an instance that may have changed since.
        previousProgressStatus = progress.Clone() as ProgressStatus;
        Restore_ProgressControl.UpdateStatus(progress);
    }

    /// <summary>
    ///     Handles the RunWorkerCompleted event of the RunRestore_Worker control.
    ///     Update the UI.
    /// </summary>
    private void RunRestore_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // Let the progress page show the outcome of the run.
        Restore_ProgressControl.FinishRun(e.Cancelled);

        // Free the tray menu again and allow automatic runs anew.
        BackupStatus.Instance.EndRun(e.Cancelled);
        BackupAgent.SuppressAutomatic = false;
    }

    /// <summary>
    ///     Prepares the restore of the selected backup set, or of all sets below a selected root.
    /// </summary>
    private void PrepareRestore()
    {
        var selected = BackupItemsDataGrid.SelectedItem as BackupSetViewModel;

        var backupSets = new BackupSetList();
        // Next is only enabled on this step while a BackupSetViewModel is selected, so the
        // selection is expected to be present here. A root item stands for all of its child sets.
        if (selected!.IsRoot)
        {
            foreach (BackupSetViewModel child in selected.Children)
            {
                backupSets.Add(child.BackupSet);
            }
        }
        else
        {
            backupSets.Add(selected.BackupSet);
        }

        // InitRestore resets the archive state, so a set-based restore never reads through an
        // archive handle left from an earlier read.
        InitRestore(backupSets);
    }

    #endregion

    #region Backup items

    /// <summary>
    ///     The BackupSetListViewModelCollection used as source for the BackupSet list (with Backup.Description)
    /// </summary>
    private readonly BackupSetListViewModelCollection BackupSet_ItemList = new();

    /// <summary>
    ///     Initial preparation of the BackupSet items.
    /// </summary>
    public void BackupItemsDataGrid_Init()
    {
        Internals.Log?.Debug("Initialize backup items view");

        BackupSet_ItemList.CollectionChanged += BackupItem_ItemList_CollectionChanged;
        BackupSet_ItemList.InitListView(BackupItemsDataGrid);
        UpdateButtons();
    }

    /// <summary>
    ///     Updates the BackupSets items.
    /// </summary>
    public void BackupItemsDataGrid_Update(bool reload)
    {
        BackupSet_ItemList.Update(reload);
        UpdateButtons();
    }

    /// <summary>
    ///     The total folder count found by the archive scans, keyed by archive root.
    /// </summary>
    private readonly Dictionary<string, long> _folderCountByArchive = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    ///     The sync pair whose archive is currently being restored from, when the wizard was
    ///     entered from the pair list - which is also what gives it a place to store the measured
    ///     folder count afterwards.
    /// </summary>
    private SyncPair _scannedPair;

    /// <summary>
    ///     How many folders the archive being read is expected to hold.
    /// </summary>
    private long _expectedFolders;

    /// <summary>
    ///     Update placeholder visibility via static function.
    /// </summary>
    private void UpdatePlaceholder()
    {
        if (BackupItemsDataGrid != null)
        {
            UpdateVisibility_Placeholder(BackupItemsDataGrid, BackupItemsDataGrid_Empty);
        }
    }

    /// <summary>
    ///     Update visibility of placeholder text.
    /// </summary>
    private static void UpdateVisibility_Placeholder(DataGrid dataGrid, HintWhenEmpty hintWhenEmpty)
    {
        // An empty list hides the grid and shows the hint instead. Hidden keeps the grid's layout
        // space.
        var hasItems = dataGrid.Items.Count != 0;
        dataGrid.Visibility = hasItems ? Visibility.Visible : Visibility.Hidden;
        hintWhenEmpty.Visibility = hasItems ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    ///     Check if backup item has changed then update the items.
    /// </summary>
    private void BackupItem_ItemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdatePlaceholder();
    }

    /// <summary>
    ///     Checks the state of all buttons and then enables or disables the appropriate buttons.
    /// </summary>
    private void UpdateButtons()
    {
        var selectedCount = BackupItemsDataGrid.SelectedItems.Count;
        var hasSelection = BackupItemsDataGrid.SelectedIndex >= 0;

        // Next and Files need exactly one selected set. Removal accepts any number of selected
        // sets.
        Next.IsEnabled = hasSelection && selectedCount == 1;
        Restore_ShowFiles.IsEnabled = hasSelection && selectedCount == 1;
        Restore_RemoveBackupSet.IsEnabled = hasSelection && (selectedCount >= 1);
        // The log button is only enabled when a single selected set has a log file on disk.
        Restore_ShowLog.IsEnabled = DoesLogForSelectedBackupExist() && (selectedCount == 1);

        UpdatePlaceholder();
    }

    /// <summary>
    ///     BackupItemsDataGrid selection changed, update buttons.
    /// </summary>
    private void BackupItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateButtons();
    }

    /// <summary>
    ///     Handles the MouseDoubleClick event of the BackupItemsDataGrid control.
    /// </summary>
    private void BackupItemsDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        try
        {
            if (sender != null)
            {
                // The handler is attached to rows through the row style, so the sender is a
                // DataGridRow.
                var dataGridRow = (DataGridRow)sender;
                if (dataGridRow.Item is TreeGridElement item)
                {
                    if (item.HasChildren)
                    {
                        item.IsExpanded = !item.IsExpanded;
                    }
                }
            }
        }
        catch
        {
            // nothing to do
        }
    }

    /// <summary>
    ///     Show backup files in Windows Explorer.
    /// </summary>
    private void ShowFiles_Click(object sender, RoutedEventArgs e)
    {
        if (BackupItemsDataGrid.SelectedItem is BackupSetViewModel)
        {
            // The set's folder is opened through the shell, which shows it in Explorer.
            Process.Start(new ProcessStartInfo((BackupItemsDataGrid.SelectedItem as BackupSetViewModel)!.BackupSet!.Path) { UseShellExecute = true });
        }
    }

    /// <summary>
    ///     Remove the selected backup set.
    /// </summary>
    private void Restore_RemoveBackupSet_Click(object sender, RoutedEventArgs e)
    {
        var msg = "";

        if (!(BackupItemsDataGrid.SelectedItem is BackupSetViewModel))
        {
            return;
        }

        // The confirmation names the set when one is selected, and otherwise only shows the count.
        if (BackupItemsDataGrid.SelectedItems.Count == 1)
        {
            var backupSetViewModel = BackupItemsDataGrid.SelectedItem as BackupSetViewModel;
            msg = string.Format(AppResources.BackupItems_RemoveRootBackupSet, backupSetViewModel!.Description);
        }
        else
        {
            msg = string.Format(AppResources.BackupItems_RemoveNRootBackupSets, BackupItemsDataGrid.SelectedItems.Count);
        }

        if (MessageBoxEx.Show(msg, AppResources.BackupItems_RemoveTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
        {
            using (new WaitCursor())
            {
                // A selected root deletes the folders of its child sets, any other selected set its
                // own folder. The host is then told, so it can reload the list.
                foreach (BackupSetViewModel? selected in BackupItemsDataGrid.SelectedItems)
                {
                    if (!selected!.IsRoot)
                    {
                        selected.BackupSet!.DeleteBackupFolder();
                        continue;
                    }

                    foreach (BackupSetViewModel child in selected.Children)
                    {
                        child.BackupSet!.DeleteBackupFolder();
                    }
                }
            }

            CallAfterFinishedFunction?.Invoke(true, false, false);
        }
    }

    /// <summary>
    ///     Show the log of the selected backup.
    /// </summary>
    private void Restore_ShowLog_Click(object sender, RoutedEventArgs e)
    {
        if (BackupItemsDataGrid.SelectedItem is BackupSetViewModel backupSetViewModel)
        {
            var dlgLog = new LogDialog(backupSetViewModel.BackupSet!.BackupLogPathForRestore)
            {
                Owner = Window.GetWindow(this)
            };

            dlgLog.ShowDialog();
            // After a log was deleted, the log button state has to be checked again.
            if (dlgLog.LogWasDeleted)
            {
                UpdateButtons();
            }
        }
    }

    /// <summary>
    ///     If there is a selected Backup, does a Log For Selected Backup exist.
    /// </summary>
    private bool DoesLogForSelectedBackupExist()
    {
        var retVal = false;
        if (BackupItemsDataGrid.SelectedItem is BackupSetViewModel)
        {
            var path = (BackupItemsDataGrid.SelectedItem as BackupSetViewModel)!.BackupSet.BackupLogPathForRestore;
            if (FileOps.Exists(path))
            {
                retVal = true;
            }
        }

        return retVal;
    }

    /// <summary>
    ///     Show the content of a log file.
    /// </summary>
    /// <param name="filename">Select the log file to display.</param>
    [SuppressMessage("Minor Code Smell", "S6966:Awaitable method should be used", Justification = "<Pending>")]
    private void ShowLog(string filename)
    {
        // Invoke is used because this may be called from the restore's worker thread, and it
        // blocks until the dialog is closed.
        Dispatcher.Invoke(new Action(() =>
        {
            var dlgLog = new LogDialog(filename)
            {
                Owner = Window.GetWindow(this)
            };

            dlgLog.ShowDialog();
        }));
    }

    #endregion

    #region Restore path

    /// <summary>
    ///     Update after selection of restore target path.
    /// </summary>
    /// <param name="newTargetSelected">Is RestoreTargetNew has changed?</param>
    public void UpdateAfterSelectTargetPath(bool newTargetSelected)
    {
        if (newTargetSelected)
        {
            if (TabItem_RestoreFrom.IsSelected)
            {
                UpdateRestoreSetListFromPath(RestoreFromTargetPath);
                BackupItemsDataGrid_Update(false);

                // Listed sets lead to the overview, and the archive override is cleared so going
                // back from the file selection returns there.
                if (BackupItemsDataGrid.Items.Count > 0)
                {
                    _restoreSourceOverride = null;
                    SelectStep(TabItem_BackupsOverview);
                }
                else
                {
                    // A single full backup cannot be listed as sets, but the archive still has
                    // files to restore - go straight to the file selection rather than failing.
                    InitRestoreFromArchivePath(RestoreFromTargetPath);
                }
            }
            else if (TabItem_RestoreTo.IsSelected)
            {
                // The chosen target is saved before the summary is built, so the summary and the
                // next start use it.
                AppConfig.UpdateRestoreToPath(RestoreToTargetPath);

                UpdateSummary();

                SelectStep(TabItem_Summary);
            }
        }
        else
        {
            if (TabItem_RestoreFrom.IsSelected)
            {
                // Cancelling the source selection ends the wizard without a restore.
                CallAfterFinishedFunction?.Invoke(false, true, false);
            }
            else if (TabItem_RestoreTo.IsSelected)
            {
                SelectStep(TabItem_SelectFilesToRestore);
            }
        }
    }

    /// <summary>
    ///     Update restore data base.
    /// </summary>
    /// <param name="path">Backup location to scan.</param>
    /// <remarks>
    ///     This  function is only called if RestoreTarget property RestoreSourcePathNew changed
    /// </remarks>
    private void UpdateRestoreSetListFromPath(string path)
    {
        // Gets information of all backup sets created at the target directory specified by the path
        BackupSetList tmpBackupSetList = [];

        // Gets unique identifier from the application's configuration file.
        AppConfig.AllBackupSetsList.Reset();
        tmpBackupSetList.GetBackupSet(path, null);

        AppConfig.RestoreJobs.Clear();

        foreach (var backupSet in tmpBackupSetList)
        {
            // Sets with the same job ID are added once, and each job's set list is filled from the
            // same location.
            if (AppConfig.RestoreJobs.Find(p => p.ID == backupSet.ID) == null)
            {
                AppConfig.RestoreJobs.Add(backupSet.BackupJob);
                backupSet.BackupJob.BackupSetList.GetBackupSet(RestoreFromTargetPath, backupSet.BackupJob.ID);
            }
        }

        AppConfig.UpdateRestoreFromPath(RestoreFromTargetPath);
    }
    #endregion
}
