/*
 * A drive picker lists every ready disk drive in a grid and re-polls the drives once a second
 * while the control is loaded. Each poll rebuilds the list only when the set of ready drives has
 * changed. The host supplies callbacks for the required free space and the backup drives, which
 * are handed to each row's view model so it can compute a recommendation. The host is told
 * whenever the list is rebuilt and whenever the user selects a row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.AutoBackup.WinApp.UI.MainControls;
using MelsaRa.AutoBackup.WinApp.ViewModels;
using MelsaRa.Shared.Lib.UI.Converter;

using DefTargetPath = MelsaRa.AutoBackup.WinApp.UI.MainControls.TargetPathControl;

namespace MelsaRa.AutoBackup.WinApp.UI.Controls;

/// <summary>
/// Interaction logic for SelectDriveDeviceControl.xaml
/// </summary>
public partial class SelectDriveDeviceControl
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof (string), typeof (SelectDriveDeviceControl));

    public string Title { 
        get => (string)GetValue(TitleProperty); 
        set => SetValue(TitleProperty, value); 
    }

 
    // Dependency props for CheckboxText and Mode
    public static readonly DependencyProperty CheckboxTextProperty =
        DependencyProperty.Register("CheckboxText", typeof (string), typeof (SelectDriveDeviceControl));

    public string CheckboxText { 
        get => (string)GetValue(CheckboxTextProperty); 
        set => SetValue(CheckboxTextProperty, value); 
    }

    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register("Mode", typeof (DefTargetPath.ModeType), typeof (SelectDriveDeviceControl));

    /// <summary>
    /// Setting Mode through this property also re-lays out the grid columns. UpdateDataGrid runs
    /// again on Loaded, so the layout is applied even if Mode was set before the template existed.
    /// </summary>
    public DefTargetPath.ModeType Mode { 
        get => (DefTargetPath.ModeType)GetValue(ModeProperty); 
        set { SetValue(ModeProperty, value); UpdateDataGrid(); } 
    }
    public Action<string>? DriveSelectedCallback { get; set; }
    public Action? DrivesUpdatedCallback { get; set; }
    // Callbacks from hosting dialog for the required free space and the backup drives
    public Func<long>? GetRequiredFreeDiskSpaceCallback { get; set; }
    public Func<List<string>>? GetListOfBackupDrivesCallback { get; set; }

    /// <summary>
    /// This is the snapshot of ready drives from the last rebuild, and InitDriveDevices diffs
    /// against it to detect changes. Clearing it forces the next poll to rebuild.
    /// </summary>
    private List<DiskDrive> LastValidDrives = [];
    private readonly ObservableCollection<DiskDriveVM> DiskDriveListVM = [];
    /// <summary>
    /// The list and snapshot are only touched inside this lock, so a manual Update and a timer tick
    /// never rebuild at the same time.
    /// </summary>
    private readonly object InitDriveDevicesLock = new();
      
    private readonly DispatcherTimer DispatcherTimer = new();      

    public SelectDriveDeviceControl() {
        InitializeComponent();
    }

    /// <summary>
    /// Emptying the snapshot makes the rebuild run even when no drive changed, for example after
    /// the filter checkbox toggles. If no drives are ready, the diff is still empty and nothing is
    /// redrawn.
    /// </summary>
    public void Update() {
        LastValidDrives.Clear();
        InitDriveDevices();
    }

    public bool SelectRecommendedDrive() {
        if (DiskDriveDataGrid == null) {
            return false;
        }

        // Only a row marked SuitableAndRecommended is picked, and the first such row wins. Setting
        // SelectedItem raises SelectionChanged, which reports the drive name to the host.
        DiskDriveVM? vm = DiskDriveListVM.FirstOrDefault(d => d.Recommendation == RecommendationType.SuitableAndRecommended);
        if (vm == null) {
            return false;
        }

        DiskDriveDataGrid.SelectedItem = vm;
        return true;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        InitDriveDevices();
        InitTimer();
        UpdateDataGrid();
    }

    private void UpdateDataGrid() {
        if (Mode == DefTargetPath.ModeType.RestoreFrom) {
            SelectDriveDeviceControl_Recommendation.Visibility = Visibility.Hidden;
            // In restore mode the recommendation column is hidden and shrunk to its minimum width,
            // and the volume label column takes the remaining space with a star width. Backup
            // modes swap these widths.
            SelectDriveDeviceControl_Recommendation.Width = new DataGridLength(SelectDriveDeviceControl_Recommendation.MinWidth);
            SelectDriveDeviceControl_VolumeLabel.Width = new DataGridLength(SelectDriveDeviceControl_VolumeLabel.MinWidth, DataGridLengthUnitType.Star);
        } else  {
            SelectDriveDeviceControl_Recommendation.Visibility = Visibility.Visible;
            SelectDriveDeviceControl_Recommendation.Width = new DataGridLength(SelectDriveDeviceControl_Recommendation.MinWidth, DataGridLengthUnitType.Star);
            SelectDriveDeviceControl_VolumeLabel.Width = new DataGridLength(SelectDriveDeviceControl_VolumeLabel.MinWidth);
        }

        // Show recommendation checkbox only in BackupTo mode
        if (ShowRecommendedOnly != null) {
            ShowRecommendedOnly.Visibility = Mode == DefTargetPath.ModeType.BackupTo ? Visibility.Visible : Visibility.Hidden;
        }
    }

    private void ShowRecommendedOnly_Changed(object sender, RoutedEventArgs e) {
        // Force UI refresh when user toggles filter
        Update();
    }

    private void InitDriveDevices() {
        lock (InitDriveDevicesLock) {
            if (DiskDriveDataGrid == null) {
                return;
            }

            List<DiskDrive> validDrives = GetListOfValidDrives();
            // Comparing in both directions catches inserted and removed drives. A poll with
            // neither returns early, keeping the current rows and selection intact.
            List<DiskDrive> addDrives = [.. validDrives.Except(LastValidDrives)];
            List<DiskDrive> removeDrives = [.. LastValidDrives.Except(validDrives)];
            if (!addDrives.Any() && !removeDrives.Any()) {
                return;
            }

            DiskDriveListVM.Clear();

            // Filter by recommendation if requested
            bool filtered = (ShowRecommendedOnly?.IsChecked ?? false) && GetRequiredFreeDiskSpaceCallback != null;
            AddDrives(validDrives, filtered);

            // Fallback: if filtering yields nothing, show all valid drives
            if (filtered && DiskDriveListVM.Count == 0 && validDrives.Count > 0) {
                // For example, with three ready drives of which none is suitable, the filtered
                // pass adds nothing. This second pass then lists all three rather than showing an
                // empty grid.
                AddDrives(validDrives, false);
            }

            // Show the in-list "no suitable drive" banner whenever no connected volume qualifies. The
            // checkbox only changes whether unsuitable drives are listed above; the banner reflects the
            // actual situation so it never appears while suitable drives are present.
            bool canFilter = GetRequiredFreeDiskSpaceCallback != null;
            bool noneSuitable = DiskDriveListVM.Any(vm => vm.Recommendation == RecommendationType.Suitable ||
                                                          vm.Recommendation == RecommendationType.SuitableAndRecommended);
            // The banner shows only when the space callback exists, at least one drive is ready,
            // and no listed row is Suitable or SuitableAndRecommended. Because the fallback
            // refills the list with every drive, this check covers all ready drives.
            UpdateNoSuitableBanner(canFilter && validDrives.Count > 0 && !noneSuitable);

            // The snapshot is stored only after a successful rebuild, so the next tick diffs
            // against what is actually displayed.
            LastValidDrives = validDrives;

            // Set title visibility: show only with at least one drive
            SelectDriveDeviceControlTitle.Text = Title;
            SelectDriveDeviceControlTitle.Visibility = DiskDriveListVM.Count > 0 ? Visibility.Visible : Visibility.Hidden;

            // Notify host to refresh selectability (Select vs Select another)
            DrivesUpdatedCallback?.Invoke();

            // The same collection instance is reassigned each time, and because it is observable,
            // the Clear and Add calls above already update the grid.
            DiskDriveDataGrid.ItemsSource = DiskDriveListVM;  
        }
    }

    private void UpdateNoSuitableBanner(bool show) {
        if (NoSuitableDriveBanner == null) {
            return;
        }
        if (show) {
            long required = 0;
            // An exception from the host callback is treated as zero required bytes. A negative
            // result is clamped to zero before the cast to ulong.
            try { required = GetRequiredFreeDiskSpaceCallback?.Invoke() ?? 0L; } catch { /* ignore */ }
            string requiredText = Converter.ConvertBytes((ulong) Math.Max(0L, required), defDecimalDigitsCount: 2, addSpaceBeforeLabel: true);
            NoSuitableDriveText.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.SelectDriveDeviceControl_NoSuitableDrive, requiredText);
            NoSuitableDriveBanner.Visibility = Visibility.Visible;
        } else {
            NoSuitableDriveBanner.Visibility = Visibility.Hidden;
        }
    }

    private void AddDrives(List<DiskDrive> validDrives, bool filterToRecommended) {
        foreach (DiskDrive diskDrive in validDrives) {
            // Each row receives the host callbacks so it can work out its own Recommendation. That
            // value is read right away to decide whether the row passes the filter.
            DiskDriveVM vm = new(diskDrive) { GetRequiredFreeDiskSpaceCallback = GetRequiredFreeDiskSpaceCallback, GetListOfBackupDrivesCallback = GetListOfBackupDrivesCallback };
            if (filterToRecommended && (vm.Recommendation != RecommendationType.Suitable && vm.Recommendation != RecommendationType.SuitableAndRecommended)) {
                continue;
            }
            DiskDriveListVM.Add(vm);
        }
    }

    private List<DiskDrive> GetListOfValidDrives() {             
        // Refresh localized backup-drive status so the "contains the backup" label and the
        // recommendation reflect drives that may have just been inserted/changed.
        GetListOfBackupDrivesCallback?.Invoke();
        List<DiskDrive> listOfValidDrives = [];
        foreach (DiskDrive diskDrive in DiskDrive.GetAllDiskDrives()) {
            // Drives that are not ready, such as empty card readers, are left out of both the list
            // and the change snapshot.
            if (diskDrive.IsReady) {
                listOfValidDrives.Add(diskDrive);
            }
        }

        return listOfValidDrives;
    }

    private void InitTimer() {
        DispatcherTimer.Tick += DispatcherTimer_Tick;
        // One-second polling means a newly inserted drive appears within about a second, and it is
        // handled on the UI thread via the dispatcher.
        DispatcherTimer.Interval = new TimeSpan(0, 0, 1);
        DispatcherTimer.Start();
    }

    private void DispatcherTimer_Tick(object? sender, EventArgs e) {
        InitDriveDevices();
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
        // Stopping the timer on unload halts polling while the control is off-screen.
        DispatcherTimer.Stop();
    }

    private void DiskDriveDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        // A cleared selection or a non-row item sends nothing to the host.
        if (DiskDriveDataGrid.SelectedItem is DiskDriveVM driveVM) {
            DriveSelectedCallback?.Invoke(driveVM.Name);
        }
    }
}
