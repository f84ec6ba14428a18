/*
 * Runs the pair list page and its detail, preview and progress views; the Show methods make
 * exactly one of the four views visible and announce the new heading. A row opens the detail view,
 * or builds a preview. The preview runs a SyncEngine in preview mode on a BackgroundWorker and
 * groups the planned actions by source folder. Apply hands that same engine, or a fresh one, to
 * StartRun, which takes the pair locks, registers the run with BackupStatus and shows a
 * ProgressControl; AfterSync reloads the list. _pendingPairs, _actionsPair and _selectedRow carry
 * the state between these steps, and InitList must run before rows exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MelsaRa.AutoBackup.LibEngine;
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using Settings = MelsaRa.AutoBackup.LibEngine.Settings;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.Windows;
using MelsaRa.AutoBackup.WinApp.Logic;
using MelsaRa.AutoBackup.WinApp.Properties;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.AutoBackup.WinApp.UI.Controls;
using MelsaRa.AutoBackup.WinApp.UI.Dialogs;
using MelsaRa.AutoBackup.WinApp.UI.Main;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.UI;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.Dialogs;
using MelsaRa.AutoBackup.LibEngine.Sync;
using System.Linq;

namespace MelsaRa.AutoBackup.WinApp.UI.MainControls;

public partial class SyncControl : UserControl
{
    public event Action<string, string> PageHeadingChanged;
    public event Action PairsChanged;
    public event Action<bool> ListViewShownChanged;
    public event Action AddPairRequested;
    public event Action AddSyncRequested;                       // alias names the action for both pages
    public event Action<SyncPair> EditPairRequested;
    public event Action<SyncPair> PairSelectionChanged;
    public event Action<SyncPair> RestorePairRequested;         // user: inspect and recover that folder
    public event Action MyFilesDetailClosed;                    // My Vault's detail page just closed
    /// <summary>
    /// Set by the host; AfterSync passes its three flags through unchanged once a run's progress
    /// page finishes.
    /// </summary>
    public Action<bool, bool, bool> CallAfterFinishedFunction { get; set; }

    /// <summary>
    /// Row view models bound to SyncPairItemsList; every lookup by pair ID, every selection and
    /// every detail page works on these rows.
    /// </summary>
    private readonly SyncPairViewModelCollection SyncPairListVM = new();
    private BackgroundWorker _previewWorker;
    private SyncEngine _previewEngine;
    private BackgroundWorker _applyWorker;
    private SyncEngine _applyEngine;
    private ProgressControl _syncProgressControl;
    private IDisposable _pairLocks;
    /// <summary>
    /// Pairs of the current preview or run; BuildPreview and StartRun replace it, and the wording,
    /// deletion checks and AfterSync's cache clearing read it.
    /// </summary>
    private List<SyncPair> _pendingPairs = [];
    /// <summary>
    /// Row whose detail page is open or was last open; the detail handlers act on its SyncPair and
    /// do nothing while it is null.
    /// </summary>
    private SyncPairViewModel _actionsPair;
    /// <summary>
    /// Pair asked for before the list could show it; ConsumePendingDetail uses it once and clears
    /// it.
    /// </summary>
    private SyncPair _pendingDetailPair;
    private bool _listInitialized;
    /// <summary>
    /// The one selected card, kept so that selecting another card can deselect it.
    /// </summary>
    private SyncPairViewModel _selectedRow;
    /// <summary>
    /// Set while code writes IsChecked on the detail toggles, so their Changed handlers skip that
    /// write and do not save it as a user change.
    /// </summary>
    private bool _suppressEncryptToggle;
    /// <summary>
    /// How many source paths BuildFolderSummary writes out before it counts the rest.
    /// </summary>
    private const int FolderSummaryMaxPaths = 2;

    public SyncControl()
    {
        InitializeComponent();

        // Tells the shared status whether this pair list is on screen; Unloaded reports false,
        // because an unloaded control raises no further visibility change.
        ListView.IsVisibleChanged += (_, _) => BackupStatus.Instance.SetPairListVisible(ListView, ListView.IsVisible);
        Unloaded += (_, _) => BackupStatus.Instance.SetPairListVisible(ListView, false);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire each time the control re-enters the tree; the flag keeps later loads
        // from reloading the list and throwing away an open detail page.
        if (!_listInitialized)
        {
            InitList();
        }
    }

    private void LiveRunState_Changed(object sender, PropertyChangedEventArgs e)
        => RefreshRowRunState();

    private void LiveRun_Finished(bool cancelled)
        => SyncPairListVM.RefreshAllStatus();

    /// <summary>
    /// Called whenever a shared run, pending-run, power-pause or idle-wait state changes. A card
    /// whose pair has started running loses its selection, and an open detail page redraws its
    /// encryption row, because RunConflict.Active decides whether the toggle can be used.
    /// </summary>
    private void RefreshRowRunState()
    {
        foreach (var row in SyncPairListVM)
        {
            row.RefreshRunState();
        }

        if (_selectedRow is { IsSyncRunning: true })
        {
            ClearRowSelection();
        }

        if (ActionsView.Visibility == Visibility.Visible && _actionsPair?.SyncPair is not null)
        {
            ApplyEncryptionRow(_actionsPair.SyncPair);
        }
    }

    private void Row_SkipRun_Click(object sender, RoutedEventArgs e)
    {
        // Nothing to redraw when Skip returns null; otherwise the rows show the skipped pending
        // run at once instead of waiting for the next property change.
        if (PendingRun.Instance.Skip() is null)
        {
            return;
        }

        RefreshRowRunState();
    }

    public void InitList()
    {
        // Set first so that a Loaded event raised during this setup does not start InitList a
        // second time.
        _listInitialized = true;

        if (!ReferenceEquals(SyncPairItemsList.ItemsSource, SyncPairListVM))
        {
            SyncPairItemsList.ItemsSource = SyncPairListVM;
        }

        SyncPairListVM.Update();
        // Every handler is removed before it is added, so repeated calls to InitList leave exactly
        // one subscription on each singleton and no handler runs twice.
        SyncPairListVM.CollectionChanged -= SyncPairListVM_CollectionChanged;
        SyncPairListVM.CollectionChanged += SyncPairListVM_CollectionChanged;

        BackupStatus.Instance.PropertyChanged -= LiveRunState_Changed;
        BackupStatus.Instance.PropertyChanged += LiveRunState_Changed;
        PendingRun.Instance.PropertyChanged -= LiveRunState_Changed;
        PendingRun.Instance.PropertyChanged += LiveRunState_Changed;
        PowerPause.Instance.PropertyChanged -= LiveRunState_Changed;
        PowerPause.Instance.PropertyChanged += LiveRunState_Changed;
        IdleWait.Instance.PropertyChanged -= LiveRunState_Changed;
        IdleWait.Instance.PropertyChanged += LiveRunState_Changed;
        BackupStatus.Instance.RunFinished -= LiveRun_Finished;
        BackupStatus.Instance.RunFinished += LiveRun_Finished;
        RefreshRowRunState();

        UpdatePlaceholder();
        UpdateButtons();

        // A pending detail request wins over the list; when its pair is no longer among the rows,
        // the list shows instead.
        if (_pendingDetailPair is null || !ConsumePendingDetail())
        {
            ShowList();
        }
    }

    private void SyncPairListVM_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdatePlaceholder();
    }

    private void ShowList()
    {
        ListView.Visibility = Visibility.Visible;
        ActionsView.Visibility = Visibility.Collapsed;
        PreviewView.Visibility = Visibility.Collapsed;
        ProgressView.Visibility = Visibility.Collapsed;
        ListViewShownChanged?.Invoke(true);
        EmitPageHeading();
    }

    /// <summary>
    /// Opens the pair list root.
    /// </summary>
    public void ShowListRoot()
    {
        _pendingDetailPair = null;
        ShowList();
    }

    /// <summary>
    /// Fills the detail page from the row before making it visible: folder summary and tooltip,
    /// links shown only for a source folder and a local target, a read-only name for the My Files
    /// pair, recover button only outside backup mode, then the encryption and quiet-list rows and a
    /// fresh change scan.
    /// </summary>
    private void ShowActions(SyncPairViewModel vm)
    {
        if (vm is null)
        {
            return;
        }

        _actionsPair = vm;
        ActionsView.DataContext = vm;

        Detail_FoldersSummary.Text = BuildFolderSummary(vm.SyncPair);
        Detail_FoldersSummary.ToolTip = BuildFolderTooltip(vm.SyncPair);
        Detail_OpenSourceLink.Visibility = BuildFolderRows(vm.SyncPair).Count > 0
            ? Visibility.Visible : Visibility.Collapsed;
        string targetPath = vm.SyncPair?.Right ?? string.Empty;
        // A remote destination has no Explorer path (see NearestExistingFolder), so the target
        // link stays hidden for it as well as for an empty path.
        Detail_OpenTargetLink.Visibility = targetPath.Length > 0
            && !DestinationStorage.IsRemote(targetPath)
            ? Visibility.Visible : Visibility.Collapsed;

        bool readOnlyName = vm.SyncPair is { Origin: SyncPair.PairOriginEnum.MyFiles };
        Actions_NameEdit.IsReadOnly = readOnlyName;
        // A zero border makes the read-only name look like plain text; editable names get a bottom
        // underline.
        Actions_NameEdit.BorderThickness = readOnlyName
            ? new Thickness(0)
            : new Thickness(0, 0, 0, 1);
        Actions_LastRunLabel.Text = vm.LastRunLabel;
        Actions_NameEdit.ToolTip = vm.IsBackupMode
            ? Properties.Resources.Detail_RenameHint
            : Properties.Resources.Detail_RenameHint_Sync;

        Actions_RecoverButton.Visibility = vm.IsBackupMode
            ? Visibility.Collapsed
            : Visibility.Visible;

        Actions_RepairIndexButton.Visibility =
            vm.SyncPair?.IsNameObfuscationActive ?? false ? Visibility.Visible : Visibility.Collapsed;

        ApplyEncryptionRow(vm.SyncPair);
        ApplyQuietListRow(vm.SyncPair);
        vm.ScanForChanges();

        ListView.Visibility = Visibility.Collapsed;
        ActionsView.Visibility = Visibility.Visible;
        PreviewView.Visibility = Visibility.Collapsed;
        ProgressView.Visibility = Visibility.Collapsed;
        ListViewShownChanged?.Invoke(false);
        EmitPageHeading();
    }

    /// <summary>
    /// The encryption and copy-app rows share one visibility: both appear only for a pair that
    /// allows encryption. Each toggle value is written inside the suppression flag and a
    /// try/finally, so the flag is cleared even when the write throws.
    /// </summary>
    private void ApplyEncryptionRow(SyncPair pair)
    {
        bool visible = pair is not null && pair.IsEncryptionAllowed;
        Detail_EncryptDivider.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        Detail_EncryptRow.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        Detail_CopyAppDivider.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        Detail_CopyAppRow.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        if (!visible)
        {
            return;
        }

        _suppressEncryptToggle = true;
        try
        {
            Detail_CopyAppToggle.IsChecked = pair.CopyRecoveryApp;
        }
        finally
        {
            _suppressEncryptToggle = false;
        }
        Detail_CopyAppHint.Text = pair.EncryptDestination
            ? Properties.Resources.Vault_Pair_CopyApp_Encrypted
            : Properties.Resources.Vault_Pair_CopyApp_Sub;
        // The copy-app toggle stays visible but cannot be changed while the name flag that also
        // shows the repair-index button is active.
        Detail_CopyAppToggle.IsEnabled = !pair.IsNameObfuscationActive;

        // A running pair, or any other conflicting run, locks the toggle; the hint then states
        // whether encryption is locked on or off.
        bool canToggle = pair.CanChangeEncryption && !RunConflict.Active;

        _suppressEncryptToggle = true;
        try
        {
            Detail_EncryptToggle.IsChecked = pair.EncryptDestination;
        }
        finally
        {
            _suppressEncryptToggle = false;
        }

        Detail_EncryptToggle.IsEnabled = canToggle;
        Detail_EncryptHint.Text = canToggle
            ? Properties.Resources.Vault_Pair_Encrypt_Sub
            : pair.EncryptDestination
                ? Properties.Resources.Vault_Pair_Encrypt_LockedOn
                : Properties.Resources.Vault_Pair_Encrypt_LockedOff;

        Detail_ObfuscateRow.Visibility = pair.IsNameObfuscationActive
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// The quiet-list row shows only for a pair with at least one entry. For 3 entries the hint
    /// uses the plural template with "3"; when the last run held 2 files back, the held sentence is
    /// appended after a space.
    /// </summary>
    private void ApplyQuietListRow(SyncPair pair)
    {
        int count = pair?.QuietList?.Count ?? 0;
        bool visible = count > 0;

        Detail_QuietDivider.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        Detail_QuietRow.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        if (!visible || pair is null)
        {
            return;
        }

        string hint = count == 1
            ? Properties.Resources.Detail_QuietList_Hint_One
            : string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.Detail_QuietList_Hint, count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture));

        if (pair.LastRunQuietCount > 0)
        {
            string held = pair.LastRunQuietCount == 1
                ? Properties.Resources.Detail_QuietList_LastRun_One
                : string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Detail_QuietList_LastRun,
                    pair.LastRunQuietCount.ToString("N0", System.Globalization.CultureInfo.CurrentCulture));
            hint = hint + " " + held;
        }

        Detail_QuietHint.Text = hint;
    }

    private void Detail_QuietList_Click(object sender, RoutedEventArgs e)
    {
        if (_actionsPair?.SyncPair is not { } pair)
        {
            return;
        }

        // The dialog can change the list, so the row is redrawn from the pair once it closes.
        QuietListDialog.ShowFor(Window.GetWindow(this), pair);
        ApplyQuietListRow(pair);
    }

    private void Detail_CopyAppToggle_Changed(object sender, RoutedEventArgs e)
    {
        if (_suppressEncryptToggle)
        {
            return;
        }

        if (_actionsPair?.SyncPair is not { } pair)
        {
            return;
        }

        // A toggle that already matches the pair is not saved again.
        bool on = Detail_CopyAppToggle.IsChecked == true;
        if (on == pair.CopyRecoveryApp)
        {
            return;
        }

        pair.CopyRecoveryApp = on;
        AppConfig.Save(true);
    }

    private void Detail_EncryptToggle_Changed(object sender, RoutedEventArgs e)
    {
        if (_suppressEncryptToggle)
        {
            return;
        }

        if (_actionsPair?.SyncPair is not { } pair)
        {
            return;
        }

        bool requested = Detail_EncryptToggle.IsChecked == true;
        if (requested == pair.EncryptDestination)
        {
            return;
        }

        // A change that is not allowed is undone by redrawing the row, which puts the toggle back
        // to the stored value without calling this handler again.
        if (!pair.CanChangeEncryption || RunConflict.Active)
        {
            ApplyEncryptionRow(pair);
            return;
        }

        pair.EncryptDestination = requested;
        AppConfig.Save(true);

        // After the change is saved the hint shows the one-time text when encryption was switched
        // on, the normal sub-text when it was switched off.
        Detail_EncryptHint.Text = requested
            ? Properties.Resources.Vault_Wizard_OneTime
            : Properties.Resources.Vault_Pair_Encrypt_Sub;
    }

    /// <summary>
    /// Opens the detail page of a pair from outside. A null pair shows the list. Before the list
    /// has ever been built, InitList builds it and then opens the detail; otherwise the rows are
    /// refreshed only if the config changed, and the pair is looked up among them.
    /// </summary>
    public void ShowPairDetail(SyncPair pair)
    {
        if (pair is null)
        {
            ShowList();
            return;
        }

        _pendingDetailPair = pair;

        if (!IsLoaded && !_listInitialized)
        {
            InitList();   // InitList consumes _pendingDetailPair
            return;
        }

        SyncPairListVM.UpdateIfChanged();
        if (!ConsumePendingDetail())
        {
            ShowList();
        }
    }

    /// <summary>
    /// The field is cleared before the search, so a request is used at most once even when its pair
    /// is not found. Rows are matched by ID, not by reference, because Update can rebuild the
    /// SyncPair objects.
    /// </summary>
    private bool ConsumePendingDetail()
    {
        SyncPair pair = _pendingDetailPair;
        _pendingDetailPair = null;
        if (pair is null)
        {
            return false;
        }

        foreach (var row in SyncPairListVM)
        {
            if (row.SyncPair is not null && row.SyncPair.ID == pair.ID)
            {
                ShowActions(row);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The folders a pair is built from: every source folder of a multi-source pair, otherwise
    /// its single source folder.
    /// </summary>
    private static List<PairFolderRow> BuildFolderRows(SyncPair pair)
    {
        List<PairFolderRow> rows = [];
        if (pair is null)
        {
            return rows;
        }

        // Blank or null entries of a multi-source pair are skipped; a single-source pair with an
        // empty Left yields no row, which hides the open-source link.
        if (pair.IsMultiSource)
        {
            foreach (PairSource source in pair.SourceFolders)
            {
                if (source is not null && !string.IsNullOrWhiteSpace(source.Path))
                {
                    rows.Add(new PairFolderRow { Path = source.Path, IncludeSubfolders = source.IncludeSubfolders });
                }
            }
        }
        else if (!string.IsNullOrEmpty(pair.Left))
        {
            rows.Add(new PairFolderRow { Path = pair.Left, IncludeSubfolders = pair.IncludeSubfolders });
        }

        return rows;
    }

    /// <summary>
    /// "C:\Docs, D:\Photos and 3 more" once there are more folders than are shown, the paths
    /// themselves otherwise; an empty string when the pair has no folder.
    /// </summary>
    private static string BuildFolderSummary(SyncPair pair)
    {
        List<PairFolderRow> folders = BuildFolderRows(pair);
        if (folders.Count == 0)
        {
            return string.Empty;
        }

        // With 5 folders, the first 2 paths are joined and hidden is 3, so the "more" template
        // gets 3; with 2 folders, hidden is 0 and only the joined paths are returned.
        string shown = string.Join(", ", folders.Take(FolderSummaryMaxPaths).Select(r => r.Path));
        int hidden = folders.Count - FolderSummaryMaxPaths;
        return hidden <= 0
            ? shown
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}, {1}",
                shown, string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Dashboard_LocationsMore, hidden));
    }

    /// <summary>
    /// Every folder of a multi-source pair on its own line - what the hover tooltip shows. The summary
    /// above abbreviates them; hovering is how you see them all.
    /// </summary>
    private static string BuildFolderTooltip(SyncPair pair)
    {
        List<PairFolderRow> folders = BuildFolderRows(pair);
        // Null rather than an empty string, so a pair without folders shows no tooltip at all.
        return folders.Count == 0 ? null : string.Join(Environment.NewLine, folders.Select(r => r.Path));
    }

    // --- Preview view ---------------------------------------------------

    private void ShowPreview()
    {
        ListView.Visibility = Visibility.Collapsed;
        ActionsView.Visibility = Visibility.Collapsed;
        PreviewView.Visibility = Visibility.Visible;
        ProgressView.Visibility = Visibility.Collapsed;
        ListViewShownChanged?.Invoke(false);
        EmitPageHeading();
    }

    private void ShowProgress()
    {
        ListView.Visibility = Visibility.Collapsed;
        ActionsView.Visibility = Visibility.Collapsed;
        PreviewView.Visibility = Visibility.Collapsed;
        ProgressView.Visibility = Visibility.Visible;
        ListViewShownChanged?.Invoke(false);
        EmitPageHeading();
    }

    /// <summary>
    /// Also raised on every collection change, so the host learns of added or removed pairs as well
    /// as of edits.
    /// </summary>
    private void UpdatePlaceholder()
    {
        bool hasRows = SyncPairListVM.Count > 0;
        ListScroller.Visibility = hasRows ? Visibility.Visible : Visibility.Collapsed;
        SyncList_Empty.Visibility = hasRows ? Visibility.Collapsed : Visibility.Visible;
        PairsChanged?.Invoke();
    }

    private void UpdateButtons()
    {

    }

    private void Sync_Add_Click(object sender, RoutedEventArgs e)
    {
        AddPair();
    }

    private void EditPair(SyncPairViewModel selectedVM)
    {
        if (selectedVM?.SyncPair is null)
        {
            return;
        }
        EditPairRequested?.Invoke(selectedVM.SyncPair);
    }

    /// <summary>
    /// When neither event has a handler, nothing happens; AddSync falls back to AddPair only when
    /// AddSyncRequested has no handler, so the two methods cannot call each other in a loop.
    /// </summary>
    public void AddPair()
    {
        // A host that handles the event opens its own wizard; without one the request goes to a
        // host of the alias, as AddSync's goes here.
        if (AddPairRequested is not null)
        {
            AddPairRequested();
            return;
        }
        AddSyncRequested?.Invoke();
    }

    private void AddPair_Click(object sender, RoutedEventArgs e)
    {
        AddPair();
    }

    // Same wizard as AddPair(); the alias names the action for both pages - a setup no longer has to read as a pair.
    public void AddSync()
    {
        if (AddSyncRequested is not null)
        {
            AddSyncRequested();
            return;
        }
        AddPair();
    }

    // Entry point used to run all enabled pairs from outside the pair grid.
    public void RunAll()
    {
        // Same path as the toolbar button: enabled pairs go through the preview, and nothing
        // happens when no pair is enabled.
        Sync_RunAll_Click(this, new RoutedEventArgs());
    }

    // Entry point used to run a single pair from outside the pair grid.
    // Goes through the preview page rather than jumping straight into a run.
    public void RunPair(SyncPair pair)
    {
        if (pair is null)
        {
            return;
        }

        BuildPreview([pair]);
    }

    // Runs a single pair straight away and shows the progress view.
    public void RunPairWithProgress(SyncPair pair)
    {
        if (pair is not null)
        {
            // Skips the preview: a null prepared engine makes StartRun build and configure a new
            // one.
            StartRun([pair], null);
        }
    }

    public void CatchUpPairWithProgress(SyncPair pair)
    {
        if (pair is not null)
        {
            // Same as RunPairWithProgress, but the engine is told to retry only what is still
            // pending.
            StartRun([pair], null, retryPendingOnly: true);
        }
    }

    // Re-render the rows from the config so external changes (e.g. language switch) appear.
    public void RefreshRows()
    {
        SyncPairListVM.Update();
        UpdatePlaceholder();
    }

    // Backup tab opened: reload the pair list from the config and return to the list, unless a
    // run is showing its progress, so edits made with the tab away show up without restarting the app.
    public void RefreshList()
    {
        if (!ReferenceEquals(SyncPairItemsList.ItemsSource, SyncPairListVM))
        {
            SyncPairItemsList.ItemsSource = SyncPairListVM;
        }

        // UpdateIfChanged leaves unchanged rows, and with them the selection, in place.
        SyncPairListVM.UpdateIfChanged();
        UpdatePlaceholder();
        UpdateButtons();

        // A visible progress view means a run is on screen; switching to the list would hide it,
        // so the method stops after refreshing.
        if (ProgressView.Visibility == Visibility.Visible)
        {
            return;
        }

        ShowList();
    }

    /// <summary>
    /// Each row widget carries its pair's view model as DataContext; a sender without one yields
    /// null and the handlers ignore the click.
    /// </summary>
    private static SyncPairViewModel RowVM(object sender)
        => (sender as FrameworkElement)?.DataContext as SyncPairViewModel;

    private void Row_Run_Click(object sender, RoutedEventArgs e)
    {
        if (RowVM(sender) is { } vm)
        {
            BuildPreview([vm.SyncPair]);
        }
    }

    /// <summary>
    /// A click on a pair's card: a running pair brings its progress to the front, any other
    /// pair toggles its selection.
    /// </summary>
    private void Row_Card_Click(object sender, MouseButtonEventArgs e)
    {
        var vm = RowVM(sender);
        if (vm is null)
        {
            return;
        }

        // A running card is not selected; the click asks the shared status to bring the run's
        // progress to the front and is marked handled.
        if (vm.IsSyncRunning)
        {
            e.Handled = true;
            BackupStatus.Instance.RequestShowProgress();
            return;
        }

        // A second click on the selected card deselects it without raising PairSelectionChanged.
        if (vm.IsSelected)
        {
            vm.IsSelected = false;
            if (ReferenceEquals(_selectedRow, vm))
            {
                _selectedRow = null;
            }
            return;
        }

        SelectRow(vm);
    }

    private void Row_RunAgain_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        var vm = RowVM(sender);
        if (vm?.SyncPair is null)
        {
            return;
        }

        // The My Files pair runs straight away; every other pair goes through the preview
        // page first.
        if (vm.IsMyFilesPair)
        {
            RunPairWithProgress(vm.SyncPair);
            return;
        }

        BuildPreview([vm.SyncPair]);
    }

    private void Row_Restore_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        var vm = RowVM(sender);
        if (vm?.SyncPair is not null)
        {
            RestorePairRequested?.Invoke(vm.SyncPair);
        }
    }

    // The "Change" button opens the details page.
    private void Row_Change_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (RowVM(sender) is { } vm)
        {
            ShowActions(vm);
        }
    }

    private void Row_CatchUp_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        // Matches only a row whose SyncPair is not null, and binds that pair to a local for the
        // call below.
        if (RowVM(sender) is not { SyncPair: { } pair })
        {
            return;
        }

        CatchUpPairWithProgress(pair);
    }

    // Double-clicking the card body opens the details page.
    // Buttons and links inside the card stay untouched - their own handlers run instead.
    private void Row_Card_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The first click of a double click still reaches Row_Card_Click, so the card is toggled
        // before the detail page opens.
        if (e.ClickCount != 2)
        {
            return;
        }

        var vm = RowVM(sender);
        // A running pair does not open its detail page on double click.
        if (vm is null || vm.IsSyncRunning)
        {
            return;
        }

        ShowActions(vm);
    }

    /// <summary>
    /// Only one card is selected at a time; the previous card is cleared before the new one is set
    /// and reported to the host.
    /// </summary>
    private void SelectRow(SyncPairViewModel vm)
    {
        if (_selectedRow is not null && !ReferenceEquals(_selectedRow, vm))
        {
            _selectedRow.IsSelected = false;
        }

        _selectedRow = vm;
        vm.IsSelected = true;
        PairSelectionChanged?.Invoke(vm.SyncPair);
    }

    public void ClearRowSelection()
    {
        if (_selectedRow is null)
        {
            return;
        }
        _selectedRow.IsSelected = false;
        _selectedRow = null;
    }

    /// <summary>
    /// Called by the host for clicks anywhere in the window. It walks up from the clicked element;
    /// the selection stays when the walk meets an element bound to a pair row or a scrollbar, and
    /// is cleared once the walk passes the root without such a match.
    /// </summary>
    public void CollapseSelectionOnOutsideClick(object originalSource)
    {
        if (_selectedRow is null)
        {
            return;
        }

        if (ListView.Visibility != Visibility.Visible)
        {
            return;
        }

        DependencyObject node = originalSource as DependencyObject;
        while (node is not null)
        {
            if (node is FrameworkElement fe && fe.DataContext is SyncPairViewModel)
            {
                return;   // inside a pair card or any widget the card owns
            }
            if (node is System.Windows.Controls.Primitives.ScrollBar)
            {
                return;
            }
            node = AnyParent(node);
        }

        ClearRowSelection();
    }

    // VisualTreeHelper for visuals; LogicalTreeHelper for the elements of a pair card that
    // live in no visual tree.
    private static DependencyObject AnyParent(DependencyObject node)
        => node is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(node)
            : LogicalTreeHelper.GetParent(node);

    /// <summary>
    /// Selects the row with this ID without raising PairSelectionChanged. Returns true when the row
    /// exists, even if it was already selected; when no row has the ID, any selection is cleared
    /// and false is returned.
    /// </summary>
    public bool TryReselectPair(Guid id)
    {
        foreach (var row in SyncPairListVM)
        {
            if (row.SyncPair is not null && row.SyncPair.ID == id)
            {
                if (!ReferenceEquals(_selectedRow, row))
                {
                    // Null-conditional assignment: the old row is deselected only when one exists.
                    _selectedRow?.IsSelected = false;
                    _selectedRow = row;
                    row.IsSelected = true;
                }
                return true;
            }
        }

        ClearRowSelection();
        return false;
    }

    private void Row_Status_Click(object sender, MouseButtonEventArgs e)
    {
        var vm = RowVM(sender);
        if (vm is null)
        {
            return;
        }

        if (vm.IsSyncRunning)
        {
            e.Handled = true;
            BackupStatus.Instance.RequestShowProgress();
            return;
        }

        // A finished pair without a report lets the click pass on unhandled.
        if (!vm.HasReport)
        {
            return;
        }

        e.Handled = true;
        ReportDialog.TryShow(Window.GetWindow(this), vm.ReportPath);
    }

    private void Row_IssueAction_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;
        var vm = RowVM(sender);
        if (vm?.SyncPair is null)
        {
            return;
        }

        // Only these two issue kinds open the editor; other kinds make the button do nothing
        // beyond handling the click.
        switch (vm.IssueAction)
        {
            case PairIssueAction.EditSources:
            case PairIssueAction.ChooseDestination:
                EditPairRequested?.Invoke(vm.SyncPair);
                break;
        }
    }

    // --- Detail view ----------------------------------------------------

    private void CloseDetail()
    {
        // Read before ShowList so the host hears about a closed My Files detail page.
        bool wasMyFiles = _actionsPair?.SyncPair?.Origin == SyncPair.PairOriginEnum.MyFiles;
        ShowList();
        if (wasMyFiles)
        {
            MyFilesDetailClosed?.Invoke();
        }
    }

    // Back arrow closes the detail page.
    private void Actions_Back_Click(object sender, RoutedEventArgs e)
    {
        // The name is committed and the config saved before leaving, so an edit still in the box
        // is not lost even if no LostFocus arrives.
        CommitPairName();
        AppConfig.Save(true);
        CloseDetail();
    }

    private void Actions_Name_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter moves focus onward; the resulting LostFocus commits the name.
        if (e.Key == Key.Enter)
        {
            (sender as TextBox)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }

    private void Actions_Name_LostFocus(object sender, RoutedEventArgs e)
    {
        CommitPairName();
    }

    private void CommitPairName()
    {
        if (_actionsPair?.SyncPair is null)
        {
            return;
        }

        // Pushes the box's current text into the bound PairName before it is checked, because the
        // binding may not have written it back yet.
        Actions_NameEdit?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        // An empty or whitespace name is replaced by the default resource name, so a pair never
        // ends up without a name.
        if (string.IsNullOrWhiteSpace(_actionsPair.PairName))
        {
            _actionsPair.PairName = Properties.Resources.Pair_MultiSourceName;
        }
        AppConfig.Save(true);
        PairsChanged?.Invoke();
        EmitPageHeading();
    }

    private void Actions_Edit_Click(object sender, RoutedEventArgs e)
    {
        if (_actionsPair is null)
        {
            return;
        }

        EditPair(_actionsPair);
    }

    /// <summary>
    /// Opens the pair's source folders in Explorer. One folder opens directly; a pair with two
    /// or more puts a small menu under the link to choose from.
    /// </summary>
    private void Detail_OpenSource_Click(object sender, RoutedEventArgs e)
    {
        List<PairFolderRow> folders = BuildFolderRows(_actionsPair?.SyncPair);
        if (folders.Count == 0)
        {
            return;
        }

        if (folders.Count == 1)
        {
            OpenFolderInExplorer(folders[0].Path);
            return;
        }

        // With two or more folders a menu is built on each click and attached to the clicked link,
        // opening below it. Each item captures its own path local, so every item opens its own
        // folder.
        ContextMenu menu = new() { Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };
        foreach (PairFolderRow folder in folders)
        {
            string path = folder.Path;
            MenuItem item = new() { Header = path };
            item.Click += (_, _) => OpenFolderInExplorer(path);
            menu.Items.Add(item);
        }

        if (sender is FrameworkElement anchor)
        {
            anchor.ContextMenu = menu;
            menu.PlacementTarget = anchor;
        }
        menu.IsOpen = true;
    }

    private void Detail_OpenTarget_Click(object sender, RoutedEventArgs e)
    {
        OpenFolderInExplorer(_actionsPair?.SyncPair?.Right);
    }

    /// <summary>
    /// Opens the nearest existing folder rather than the stored path; when none exists it only
    /// logs, and a failing shell start is logged, not shown.
    /// </summary>
    private static void OpenFolderInExplorer(string path)
    {
        string target = NearestExistingFolder(path);
        if (target is null)
        {
            Internals.Log?.Info("'{0}' cannot be opened: neither it nor any folder above it is available.", path ?? string.Empty);
            return;
        }

        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Opening the folder '" + target + "' failed", ex);
        }
    }

    /// <summary>
    /// The folder itself when it exists, otherwise the nearest ancestor that does - the parent
    /// "C:\source" once "C:\source\project" was renamed - and null once not even the drive is
    /// there. Explorer refuses a path that does not exist.
    /// </summary>
    private static string NearestExistingFolder(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || DestinationStorage.IsRemote(path))
        {
            return null;   // a remote destination has no Explorer path
        }

        // Any error from connecting is swallowed; the existence check below decides alone.
        try
        {
            NetworkShareConnector.EnsureConnected(path);   // a share may need connecting before the check below
        }
        catch
        {
        }

        string candidate = path.Trim();
        while (!string.IsNullOrEmpty(candidate))
        {
            try
            {
                // Each step climbs one level: GetDirectoryName returns null at a drive root, which
                // ends the loop and yields null; an exception from a malformed path also yields
                // null.
                if (System.IO.Directory.Exists(candidate))
                {
                    return candidate;
                }

                candidate = System.IO.Path.GetDirectoryName(candidate);
            }
            catch
            {
                return null;
            }
        }

        return null;
    }

    private void Actions_Schedule_Click(object sender, RoutedEventArgs e)
    {
        OpenSchedule(_actionsPair);
    }

    /// <summary>
    /// Opens the advanced per-pair settings dialog. Behaviour flags, edit-and-save; nothing runs
    /// here. Optionally the chosen settings also become the defaults for new pairs.
    /// </summary>
    private void Actions_Advanced_Click(object sender, RoutedEventArgs e)
    {
        // A pair that is running now cannot have its settings changed; the click does nothing.
        SyncPair pair = _actionsPair?.SyncPair;
        if (pair is null || BackupStatus.Instance.IsRunningPair(pair.ID))
        {
            return;
        }

        AdvancedSettingsDialog dialog = new(
            pair.SkipHidden,
            pair.SkipSystem,
            pair.SkipReadOnly,
            pair.ChangeDetection == SyncPair.ChangeDetectionEnum.MetadataPlusHash,
            pair.DetectRenames,
            pair.OnlineFileHandling,
            pair.ConflictPolicy,
            pair.SyncMode,
            pair.MinFileSize,
            pair.MaxFileSize,
            pair.UseRecordedDestinationState,
            pair.ConfirmDeletions,
            pair.DeletionDisposal)
        { Owner = Window.GetWindow(this) };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        pair.SkipHidden = dialog.SkipHidden;
        pair.SkipSystem = dialog.SkipSystem;
        pair.SkipReadOnly = dialog.SkipReadOnly;
        // The dialog's hash flag maps back onto the two change-detection values: true is metadata
        // plus hash, false metadata only.
        pair.ChangeDetection = dialog.UseHash ? SyncPair.ChangeDetectionEnum.MetadataPlusHash : SyncPair.ChangeDetectionEnum.MetadataOnly;
        pair.DetectRenames = dialog.DetectRenames;
        pair.OnlineFileHandling = dialog.OnlineHandling;
        pair.ConflictPolicy = dialog.Conflict;
        pair.MinFileSize = dialog.MinFileSize;
        pair.MaxFileSize = dialog.MaxFileSize;
        pair.UseRecordedDestinationState = dialog.UseRecordedDestinationState;
        pair.ConfirmDeletions = dialog.ConfirmDeletions;
        pair.DeletionDisposal = dialog.Disposal;

        if (dialog.SaveAsDefaults)
        {
            Settings settings = AppConfig.Settings;
            // Creates the defaults object the first time any settings are saved as defaults.
            PairDefaults defaults = settings.Defaults ??= new PairDefaults();
            defaults.SkipHidden = dialog.SkipHidden;
            defaults.SkipSystem = dialog.SkipSystem;
            defaults.SkipReadOnly = dialog.SkipReadOnly;
            defaults.UseHash = dialog.UseHash;
            defaults.DetectRenames = dialog.DetectRenames;
            defaults.MinFileSize = dialog.MinFileSize;
            defaults.MaxFileSize = dialog.MaxFileSize;
            defaults.UseRecordedDestinationState = dialog.UseRecordedDestinationState;
            defaults.ConfirmDeletions = dialog.ConfirmDeletions;
            defaults.DeletionDisposal = dialog.Disposal;
            defaults.OnlineFileHandling = dialog.OnlineHandling;
            defaults.ConflictPolicy = dialog.Conflict;
        }

        // The change time and the save happen once, whether or not defaults were also written.
        pair.DateLastModified = DateTime.Now;
        AppConfig.Save(true);
        Internals.Log?.Info("Sync pair '{0}': advanced settings changed on the details page.", pair.Name);
    }

    private void OpenSchedule(SyncPairViewModel vm)
    {
        if (vm?.SyncPair is null)
        {
            return;
        }

        SchedulingDialog dialog = new(vm.SyncPair)
        {
            Owner = Window.GetWindow(this)
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // A changed schedule invalidates the stored next-run time.
        if (vm.SyncPair.Schedule is not null)
        {
            vm.SyncPair.Schedule.NextRun = null;
        }
        AppConfig.Save(true);
        // After saving, the background monitor, setup prompt and idle-sleep setting are brought in
        // line with the new schedule before the rows redraw their status.
        BackupAgent.ResyncMonitor();
        SetupPrompt.EnsureConfigured(Window.GetWindow(this));
        MainWindow.ApplyIdleSleepSetting();
        vm.RefreshStatus();
        SyncPairListVM.RefreshAllStatus();
        PairsChanged?.Invoke();
    }

    private void Actions_Recover_Click(object sender, RoutedEventArgs e)
    {
        if (_actionsPair?.SyncPair is null)
        {
            return;
        }

        RecoverFilesDialog dialog = new(_actionsPair.SyncPair)
        {
            Owner = Window.GetWindow(this)
        };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Rebuilds the index of the pair's archive at its Right path after a confirmation. The archive
    /// must be unlocked first; a cancelled unlock explains that it stayed locked, any other failed
    /// unlock returns silently. The vault is disposed at the end of the method.
    /// </summary>
    private void Actions_RepairIndex_Click(object sender, RoutedEventArgs e)
    {
        SyncPair pair = _actionsPair?.SyncPair;
        if (pair is null || !pair.IsNameObfuscationActive)
        {
            return;
        }

        string archiveRoot = pair.Right;
        if (string.IsNullOrEmpty(archiveRoot))
        {
            return;
        }

        if (MessageBoxEx.Show(
                Properties.Resources.Vault_RepairIndex_Confirm,
                Properties.Resources.ApplicationName,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        using var vault = ArchiveUnlock.TryUnlock(archiveRoot, Window.GetWindow(this), out bool cancelled);
        if (vault is null)
        {
            if (cancelled)
            {
                MessageBoxEx.Show(
                    Properties.Resources.Vault_Restore_Locked,
                    Properties.Resources.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            return;
        }

        // The wait cursor is put back in finally, on success, on an empty result and on an
        // exception.
        Cursor previous = Cursor;
        Cursor = Cursors.Wait;
        try
        {
            var result = MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto.ObfuscatedArchive.Repair(
                archiveRoot, vault,
                pair.ID.ToString());

            // Nothing recovered is shown as a warning, not as success.
            if (result.Recovered == 0)
            {
                MessageBoxEx.Show(
                    Properties.Resources.Vault_RepairIndex_Empty,
                    Properties.Resources.ApplicationName,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // With 12 recovered and 0 unreadable only the count of 12 is shown; with 3 unreadable
            // the second template reports both numbers.
            string summary = result.Unreadable == 0
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Vault_RepairIndex_Done, result.Recovered)
                : string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Vault_RepairIndex_DoneWithSkipped, result.Recovered, result.Unreadable);

            MessageBoxEx.Show(summary, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            Internals.Log?.Error("Rebuilding the index of '" + archiveRoot + "' failed", ex);
            MessageBoxEx.Show(
                Properties.Resources.Vault_RepairIndex_Failed,
                Properties.Resources.ApplicationName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            Cursor = previous;
        }
    }

    private void Actions_Delete_Click(object sender, RoutedEventArgs e)
    {
        DeletePair(_actionsPair);
    }

    // Removes the pair's profile from the config after an explicit confirmation
    private void DeletePair(SyncPairViewModel vm)
    {
        if (vm?.SyncPair is null)
        {
            return;
        }

        string msg = Properties.Resources.Remove_1Item_Msg;

        MessageBoxResult result = MessageBoxEx.Show(
            msg,
            Properties.Resources.Remove_Items_Title,
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);

        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        SyncPair removedPair = vm.SyncPair;
        // Read before the pair is removed, so the host can still be told that the My Files page is
        // gone.
        bool wasMyFiles = removedPair.Origin == SyncPair.PairOriginEnum.MyFiles;
        SyncPairCollection.RemovePair(removedPair);
        AppConfig.Save(true);
        BackupAgent.ResyncMonitor();
        MainWindow.ApplyIdleSleepSetting();

        // The removed row must not stay the detail row, or later detail handlers would act on a
        // deleted pair.
        if (ReferenceEquals(_actionsPair, vm))
        {
            _actionsPair = null;
        }

        SyncPairListVM.Update();
        UpdatePlaceholder();
        ShowList();

        if (wasMyFiles)
        {
            // The My Files pair's detail page is gone; let My Vault take the user back.
            MyFilesDetailClosed?.Invoke();
        }
    }

    /// <summary>
    /// The first visible view decides the heading: the detail page (only with a detail row), then
    /// the preview, then progress; the list sends two nulls.
    /// </summary>
    private void EmitPageHeading()
    {
        if (ActionsView.Visibility == Visibility.Visible && _actionsPair is not null)
        {
            PageHeadingChanged?.Invoke(_actionsPair.DisplayName, Properties.Resources.Detail_Intro);
        }
        else if (PreviewView.Visibility == Visibility.Visible)
        {
            PageHeadingChanged?.Invoke(Properties.Resources.SyncPreview_Header, null);
        }
        else if (ProgressView.Visibility == Visibility.Visible)
        {
            PageHeadingChanged?.Invoke(
                IsBackupWording ? Properties.Resources.Breadcrumb_RunningBackup : Properties.Resources.Breadcrumb_Running,
                null);
        }
        else
        {
            PageHeadingChanged?.Invoke(null, null);
        }
    }

    private void Sync_RunAll_Click(object sender, RoutedEventArgs e)
    {
        // The preview only starts when at least one pair is enabled.
        List<SyncPair> pairs = ((List<SyncPair>)AppConfig.Settings.Pairs).FindAll(p => p.Enabled);
        if (pairs.Count == 0)
        {
            return;
        }

        BuildPreview(pairs);
    }

    private void BuildPreview(List<SyncPair> pairs)
    {
        // Pairs with online-only files are resolved first; when the user declines, the preview
        // does not start. A failure of the check itself is logged and the preview goes on.
        try
        {
            if (!OnlineFileResolver.Resolve(pairs, Window.GetWindow(this)))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            Internals.Log?.Error(nameof(OnlineFileResolver) + ".Resolve", ex);
        }

        // Stored before the engine starts, because Preview_Completed and the later Apply read the
        // same list.
        _pendingPairs = pairs;
        ShowPreview();

        Sync_Preview_Grid.Visibility = Visibility.Collapsed;
        Sync_Preview_NoChanges.Visibility = Visibility.Collapsed;
        Sync_Preview_Totals.Visibility = Visibility.Collapsed;
        Sync_Preview_Wait.Visibility = Visibility.Visible;
        // Apply stays disabled until Preview_Completed knows whether the plan has anything to do.
        Sync_Apply.IsEnabled = false;

        _previewEngine = new SyncEngine { IsPreview = true };
        _previewEngine.SetParameter(pairs);

        // The preview scan runs off the UI thread; RunWorkerCompleted comes back on the thread
        // that started the worker, so Preview_Completed may touch controls.
        _previewWorker = new BackgroundWorker();
        _previewWorker.DoWork += (_, _) => _previewEngine.RunSync();
        _previewWorker.RunWorkerCompleted += Preview_Completed;
        _previewWorker.RunWorkerAsync();
    }

    private void Preview_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
        Sync_Preview_Wait.Visibility = Visibility.Collapsed;

        SyncPlan plan = _previewEngine?.PreviewPlan;

        // Group actions by the source folder each affected file comes from, so the user can see at once
        // which folder is being changed (and by how much) before applying - actions that do not resolve to
        // a source land in a catch-all bucket.
        Sync_Preview_Grid.ItemsSource = BuildFolderSummaries(plan, _pendingPairs);

        bool hasItems = plan is not null && !plan.IsEmpty;
        Sync_Preview_Grid.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
        Sync_Preview_NoChanges.Visibility = hasItems ? Visibility.Collapsed : Visibility.Visible;

        // An empty plan is not proof that the pair matches - a source that could not be read
        // drops out of the plan, and the card says so instead of "nothing to sync".
        if (!hasItems)
        {
            ShowWhyThereIsNothingToDo();
        }

        Sync_Apply.IsEnabled = hasItems;
        // Stays disabled until a folder with at least one action is selected in the grid.
        Sync_ShowChanges.IsEnabled = false;

        Sync_Preview_Totals.Visibility = hasItems ? Visibility.Visible : Visibility.Collapsed;
        if (plan is not null)
        {
            Sync_Preview_Totals.Text = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.SyncPreview_Totals_Template,
                Converter.PrettyNumberConverter(plan.CountCopy),
                Converter.PrettyNumberConverter(plan.CountOverwrite),
                Converter.PrettyNumberConverter(plan.CountDelete),
                Converter.ConvertBytes(plan.BytesToCopy, 2));

            if (plan.HasDestructiveActions)
            {
                // The warning counts the destructive actions; its wording says "permanent" only
                // when every pending pair deletes permanently.
                Sync_Preview_Warning.Notification = string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    PendingPairsDeletePermanently()
                        ? Properties.Resources.SyncPreview_DeleteWarning_Permanent
                        : Properties.Resources.SyncPreview_DeleteWarning,
                    Converter.PrettyNumberConverter(plan.CountDestructive));
                Sync_Preview_Warning.Visibility = Visibility.Visible;
            }
            else
            {
                Sync_Preview_Warning.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Sets the "nothing to sync" card's text: plain "no changes", or which source (file or
    /// folder) could not be read.
    /// </summary>
    private void ShowWhyThereIsNothingToDo()
    {
        string unreadable = FirstUnreadableSource();
        if (unreadable is null)
        {
            Sync_Preview_NoChanges.Title = Properties.Resources.SyncPreview_NoChanges;
            Sync_Preview_NoChanges.Text = string.Empty;
            return;
        }

        // The unreadable source is reported as a file only when one of the pending pairs has
        // exactly that path as its single-file source.
        bool isFile = IsFileSourceOfAPendingPair(unreadable);
        Sync_Preview_NoChanges.Title = isFile
            ? Properties.Resources.Issue_SourceFileMissing_Title
            : Properties.Resources.Issue_SourceMissing_Title;
        Sync_Preview_NoChanges.Text = string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            Properties.Resources.Issue_SourceMissing_Detail, unreadable);
    }

    /// <summary>The first source the run could not read, or null when it managed to read every one.</summary>
    private string FirstUnreadableSource()
    {
        foreach (RunIssue issue in _previewEngine?.Issues.Items ?? [])
        {
            if (issue?.Reason == RunIssueReason.SourceUnavailable)
            {
                // Prefers the full path, falling back to the relative path when the issue carries
                // none.
                return string.IsNullOrEmpty(issue.FullPath) ? issue.RelativePath : issue.FullPath;
            }
        }
        return null;
    }

    /// <summary>Whether the missing source is one of the pairs' own single-file sources (not a source folder).</summary>
    private bool IsFileSourceOfAPendingPair(string path)
    {
        foreach (SyncPair pair in _pendingPairs ?? [])
        {
            if (pair is not null && pair.SourceIsFile(path))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Splits the plan's actions by the source folder each one comes from (a catch-all bucket
    /// is added only if any actions did not match a known source).
    /// </summary>
    private static List<SyncFolderSummaryViewModel> BuildFolderSummaries(SyncPlan plan, List<SyncPair> pairs)
    {
        // Source folders of every pending pair, deduplicated by trimmed path ignoring case, so
        // "C:\Docs" and "c:\docs\" share one bucket; the first spelling is kept for display.
        List<PairSource> sources = [];
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (SyncPair pair in pairs ?? [])
        {
            if (pair?.SourceFolders is null)
            {
                continue;
            }
            foreach (PairSource source in pair.SourceFolders)
            {
                if (source is not null && !string.IsNullOrWhiteSpace(source.Path) && seen.Add(NormPath(source.Path)))
                {
                    sources.Add(source);
                }
            }
        }

        var buckets = new Dictionary<string, List<SyncAction>>(StringComparer.OrdinalIgnoreCase);
        foreach (PairSource source in sources)
        {
            buckets[NormPath(source.Path)] = [];
        }

        List<SyncAction> unmatched = null;
        // Each action goes to the bucket MatchSourceKey names; actions that match no source are
        // collected in one list created only when needed.
        foreach (SyncAction action in plan?.Actions ?? [])
        {
            string key = MatchSourceKey(action, sources);
            if (key is not null && buckets.TryGetValue(key, out List<SyncAction> list))
            {
                list.Add(action);
            }
            else
            {
                unmatched ??= [];
                unmatched.Add(action);
            }
        }

        var result = new List<SyncFolderSummaryViewModel>();
        foreach (PairSource source in sources)
        {
            // Folders are listed in source order, including folders with no actions.
            result.Add(new SyncFolderSummaryViewModel(LeafName(source.Path), source.Path, buckets[NormPath(source.Path)]));
        }
        if (unmatched is not null && unmatched.Count > 0)
        {
            result.Add(new SyncFolderSummaryViewModel(Properties.Resources.SyncPreview_OtherFolder, "", unmatched));
        }
        return result;
    }

    private static string MatchSourceKey(SyncAction a, List<PairSource> sources)
    {
        // The action's own source path is tried first, then its fallback source, then its target.
        // Among the sources, the longest one the path equals or lies below wins: for
        // "C:\Docs\Work\a.txt" with sources "C:\Docs" and "C:\Docs\Work", the key is
        // "C:\Docs\Work"; the backslash check keeps "C:\Docs2\a.txt" out of "C:\Docs".
        string path = !string.IsNullOrEmpty(a.SourceFullPath) ? a.SourceFullPath
            : !string.IsNullOrEmpty(a.FallbackSourceFullPath) ? a.FallbackSourceFullPath
            : a.TargetFullPath;
        if (!string.IsNullOrEmpty(path))
        {
            string best = null;
            int bestLength = -1;
            foreach (PairSource s in sources)
            {
                string key = NormPath(s.Path);
                if (path.StartsWith(key + "\\", StringComparison.OrdinalIgnoreCase) || string.Equals(path, key, StringComparison.OrdinalIgnoreCase))
                {
                    if (key.Length > bestLength)
                    {
                        best = key;
                        bestLength = key.Length;
                    }
                }
            }
            if (best is not null)
            {
                return best;
            }
        }

        // Without a path match, the first segment of the relative path is compared with each
        // source's leaf name: "\Photos\2020\a.jpg" gives "Photos", which matches a source
        // "D:\Photos".
        string rel = FirstSegment(a.RelativePath);
        if (!string.IsNullOrEmpty(rel))
        {
            foreach (PairSource s in sources)
            {
                if (string.Equals(LeafName(s.Path), rel, StringComparison.OrdinalIgnoreCase))
                {
                    return NormPath(s.Path);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Trims trailing slashes only, so "C:\Docs\" becomes "C:\Docs"; a null path becomes empty.
    /// </summary>
    private static string NormPath(string p) => (p ?? "").TrimEnd('\\', '/');

    private static string LeafName(string p)
    {
        string trimmed = NormPath(p);
        // GetFileName yields an empty string for a bare drive such as "C:", and the trimmed path
        // is then used as the name.
        string leaf = System.IO.Path.GetFileName(trimmed);
        return string.IsNullOrEmpty(leaf) ? trimmed : leaf;
    }

    private static string FirstSegment(string rel)
    {
        if (string.IsNullOrEmpty(rel))
        {
            return "";
        }
        string trimmed = rel.TrimStart('\\', '/');
        int i = trimmed.IndexOfAny(new[] { '\\', '/' });
        return i < 0 ? trimmed : trimmed.Substring(0, i);
    }

    private void Sync_Preview_Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        Sync_ShowChanges.IsEnabled = (Sync_Preview_Grid.SelectedItem as SyncFolderSummaryViewModel)?.Actions.Count > 0;
    }

    private void Sync_Preview_Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        OpenAffectedFiles(Sync_Preview_Grid.SelectedItem as SyncFolderSummaryViewModel);
    }

    private void Sync_ShowChanges_Click(object sender, RoutedEventArgs e)
    {
        OpenAffectedFiles(Sync_Preview_Grid.SelectedItem as SyncFolderSummaryViewModel);
    }

    private void OpenAffectedFiles(SyncFolderSummaryViewModel folder)
    {
        if (folder is null || folder.Actions.Count == 0)
        {
            return;
        }

        AffectedFilesDialog dialog = new(folder.FolderName, folder.Actions)
        {
            Owner = Window.GetWindow(this)
        };
        dialog.ShowDialog();
    }

    private void Sync_Preview_Back_Click(object sender, RoutedEventArgs e)
    {
        ShowList();
    }

    private void Sync_Apply_Click(object sender, RoutedEventArgs e)
    {
        if (_pendingPairs is null || _pendingPairs.Count == 0)
        {
            return;
        }

        SyncPlan plan = _previewEngine?.PreviewPlan;
        if (plan is not null && plan.HasDestructiveActions)
        {
            // Asks when any pending pair wants deletions confirmed; a null entry counts as wanting
            // it.
            bool confirmDeletions = _pendingPairs.Exists(p => p is null || p.ConfirmDeletions);
            if (confirmDeletions)
            {
                MessageBoxResult confirm = MessageBoxEx.Show(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        PendingPairsDeletePermanently()
                            ? Properties.Resources.SyncPreview_ConfirmDelete_Permanent_Text
                            : Properties.Resources.SyncPreview_ConfirmDelete_Text,
                        plan.CountDestructive),
                    Properties.Resources.SyncPreview_ConfirmDelete_Title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (confirm != MessageBoxResult.Yes)
                {
                    return;
                }
            }
        }

        // The preview engine is handed over, so the run can go ahead with the plan that was just
        // shown.
        StartRun(_pendingPairs, _previewEngine);
    }

    /// <summary>
    /// True when every pair in the pending run deletes permanently; the wording of the preview
    /// warning and of the confirmation dialog follows that.
    /// </summary>
    private bool PendingPairsDeletePermanently()
    {
        // An empty or null list gives false, so the non-permanent wording is used.
        return _pendingPairs is not null
               && _pendingPairs.Count > 0
               && _pendingPairs.TrueForAll(p => p is not null
                   && p.DeletionDisposal == SyncPair.DeletionDisposalEnum.PermanentDelete);
    }

    /// <summary>
    /// True when every pair in the pending run is in backup mode; used to switch the run-progress
    /// view between "Backup files" and "Sync files".
    /// </summary>
    private bool IsBackupWording
    {
        get
        {
            return _pendingPairs is not null
                   && _pendingPairs.Count > 0
                   && _pendingPairs.TrueForAll(p => p.SyncMode == SyncPair.SyncModeEnum.Backup);
        }
    }

    /// <summary>
    /// Each check can end the run before anything changes: a conflicting run, a declined
    /// destination-volume check, or pair locks that cannot be taken. Locks from an earlier run are
    /// released first, and the new ones are held until Apply_Completed releases them.
    /// </summary>
    private void StartRun(List<SyncPair> pairs, SyncEngine preparedEngine, bool retryPendingOnly = false, bool resuming = false)
    {
        if (pairs is null || pairs.Count == 0)
        {
            return;
        }

        if (RunConflict.Blocks(resuming ? "StartRun (continuing an interrupted run)" : "StartRun"))
        {
            return;
        }

        if (!DestinationVolumeCheck.ConfirmBeforeRun(pairs))
        {
            return;
        }

        _pairLocks?.Dispose();
        _pairLocks = RunConflict.TryHoldPairs(pairs, manual: true);
        if (_pairLocks is null)
        {
            return;
        }

        _pendingPairs = pairs;
        Internals.Log?.Info(Properties.Resources.Log_RunSync);

        // A prepared engine keeps the parameters it got in the preview and is switched to a real
        // run; a new engine is given the pairs here.
        _applyEngine = preparedEngine ?? new SyncEngine();
        _applyEngine.IsPreview = false;
        _applyEngine.RetryPendingOnly = retryPendingOnly;
        if (preparedEngine is null)
        {
            _applyEngine.SetParameter(_pendingPairs);
        }
        _applyEngine.ReportIOErrorCallback = ReportIOErrorToUser;

        _applyWorker = new BackgroundWorker
        {
            WorkerSupportsCancellation = true,
            WorkerReportsProgress = true
        };

        // A new progress control replaces any earlier one, so each run starts with a clean
        // display; its finish callback is AfterSync.
        _syncProgressControl = new ProgressControl();
        Sync_Progress.Children.Clear();
        Sync_Progress.Children.Add(_syncProgressControl);
        _syncProgressControl.WorkerEngine = _applyEngine;
        _syncProgressControl.CallAfterFinishedFunction = AfterSync;
        _syncProgressControl.ShowLog = filename => new LogDialog(filename) { Owner = Window.GetWindow(this) }.ShowDialog();
        _syncProgressControl.Init(IsBackupWording ? ProgressControl.ViewType.Backup : ProgressControl.ViewType.Sync);
        _syncProgressControl.SetRunScope(_pendingPairs);

        _applyWorker.ProgressChanged += Apply_ProgressChanged;
        _applyWorker.RunWorkerCompleted += Apply_Completed;

        // Automatic runs stay off while this one runs; the run is registered with the shared
        // status so its progress page can be brought to the front from anywhere.
        BackupAgent.SuppressAutomatic = true;
        BackupStatus.Instance.BeginRun(
            IsBackupWording ? RunKind.Backup : RunKind.Sync,
            _pendingPairs.Count > 0 ? _pendingPairs[0] : null,
            () => CancelApplyRun(),
            background: false,
            pairs: _pendingPairs,
            reveal: RevealProgressPage);
        // The continuation captures this list, not the field, so a later preview or run that
        // changes _pendingPairs does not change what an interrupted run resumes with.
        List<SyncPair> toContinue = _pendingPairs;
        RunInterruptionWatch.Register(
            _applyEngine,
            () => StartRun(toContinue, preparedEngine: null, retryPendingOnly: true, resuming: true),
            toContinue);
        ShowProgress();
        // Everything above is wired before the run starts, so the first progress report already
        // finds the control and the shared status ready.
        _applyEngine.RunAsync(_applyWorker);
    }

    /// <summary>
    /// Brings the window's hosted page with this control to the front, then opens this page's
    /// own progress view.
    /// </summary>
    private void RevealProgressPage()
    {
        if (Window.GetWindow(this) is MainWindow mainWindow)
        {
            mainWindow.RevealHostedPage(this);
        }
        ShowProgress();
    }

    private void CancelApplyRun()
    {
        try
        {
            // Cancel requests are passed to the engine; an exception from it is swallowed so the
            // caller's cancel always returns.
            _applyEngine?.Cancel(true);
        }
        catch
        {
        }
    }

    private void Apply_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        // Only ProgressStatus objects are forwarded, to this page and to the shared status alike.
        if (e.UserState is ProgressStatus status)
        {
            _syncProgressControl.UpdateStatus(status);
            BackupStatus.Instance.ReportProgress(status);
        }
    }

    private void Apply_Completed(object sender, RunWorkerCompletedEventArgs e)
    {
        // Runs on the UI thread when the worker ends: the page is finished first, then the locks,
        // shared run state, automatic-run block and interruption watch are released in turn.
        _syncProgressControl.FinishRun(e.Cancelled);
        _pairLocks?.Dispose();
        _pairLocks = null;
        BackupStatus.Instance.EndRun(e.Cancelled);
        BackupAgent.SuppressAutomatic = false;
        if (_applyEngine is not null)
        {
            RunInterruptionWatch.Unregister(_applyEngine);
        }
    }

    private void AfterSync(bool wasRun, bool shutdownComputer, bool exitApplication)
    {
        // Each pair that was just synchronised drops its cached scan result, so its changes
        // are counted afresh.
        if (wasRun && _pendingPairs is not null)
        {
            // One timestamp for all pairs; a failure for one pair is swallowed and the rest are
            // still cleared.
            DateTime now = DateTime.Now;
            foreach (SyncPair pair in _pendingPairs)
            {
                try
                {
                    AppConfig.Settings.Statistics?.ClearScanResult(pair.ID, now);
                }
                catch
                {
                }
            }
        }

        // The list is rebuilt from the config before it is shown again, then the host's callback
        // runs.
        SyncPairListVM.Update();
        SyncPairListVM.RefreshAllStatus();
        UpdatePlaceholder();
        UpdateButtons();

        ShowList();
        CallAfterFinishedFunction?.Invoke(wasRun, shutdownComputer, exitApplication);
    }

    // Runs never ask the user about a missing drive; the engine is told to give up on it.
    private Engine.MissingDriveResult ReportIOErrorToUser(string path)
    {
        return Engine.MissingDriveResult.Cancel;
    }
}
