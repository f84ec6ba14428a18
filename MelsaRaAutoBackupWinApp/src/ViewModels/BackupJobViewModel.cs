/*
 * Wraps one BackupJob for WPF binding. Most properties read and write straight through to the job
 * and raise change notifications, while counts, totals and display texts are worked out from the
 * job on each read. A scan for changed files runs on a BackgroundWorker created by each
 * ScanForChangedFiles call. While it runs, progress events feed private running counters, and
 * ChangedFilesCount and ChangedFilesLength show those counters in place of the job's stored
 * values. When the worker completes, every derived property is announced again so bindings read
 * the job's final results, and enabling or disabling the job also starts or cancels a scan.
 */
using MelsaRa.AutoBackup.LibEngine.BusinessLogic;
using MelsaRa.AutoBackup.LibEngine.Configuration;
using MelsaRa.AutoBackup.LibEngine.DataStructures;
using MelsaRa.Shared.Lib.Base.Logging;
using MelsaRa.Shared.Lib.Base.Support;
using MelsaRa.Shared.Lib.UI.Controls;
using MelsaRa.Shared.Lib.UI.Converter;
using MelsaRa.Shared.Lib.UI.MVVM;
using MelsaRa.Shared.Lib.UI.Support.Icons;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Media;

namespace MelsaRa.AutoBackup.WinApp.ViewModels;

public class BackupJobViewModel : ObservableObject, ICloneable
{
    #region Private Fields

    /// <summary>
    /// Running totals shown while a scan is in progress; they are reset to 0 at the start of each
    /// scan and increased once per reported file.
    /// </summary>
    private long? ScanRunning_ChangedFilesCount;
    private long? ScanRunning_ChangedFilesLength;
    private bool _IsScanRunning;
    /// <summary>
    /// Worker of the most recent ScanForChangedFiles call; each call replaces it, so CancelScan
    /// reaches only the latest worker.
    /// </summary>
    private BackgroundWorker ScanForChangedItems_Worker;

    #endregion

    #region ctor

    public BackupJobViewModel(BackupJob backupJob)
    {
        BackupJob = backupJob;
    }

    /// <summary>
    /// Wraps a new, empty BackupJob.
    /// </summary>
    public BackupJobViewModel()
    {
        BackupJob = new BackupJob();
    }

    #endregion

    #region Properties

    public BackupJob BackupJob { get; set; }
    public string Comment
    {
        get => BackupJob.Comment;

        set
        {
            if (value != BackupJob.Comment)
            {
                BackupJob.Comment = value;
                RaisePropertyChanged("Comment");
            }
        }
    }

    public string CommentTruncated => BackupJob.Comment.Truncate(80);

    public bool IsEnabled
    {
        get => BackupJob.Enabled;

        set
        {
            if (BackupJob.Enabled != value)
            {
                // Enabled is stored before the save below, so the saved configuration holds the
                // new value.
                BackupJob.Enabled = value;

                RaisePropertyChanged("IsEnabled");

                //
                // Save the changes to the config file
                //
                AppConfig.Save(true);

                //
                // If Disabled and a ScanJob is running, cancel it!
                //
                if ((BackupJob.Enabled == false) && (IsScanRunning == true))
                {
                    // Disabling only requests cancellation of the running worker; its completion
                    // handler still announces the counts again.
                    CancelScan();
                }
                else
                {
                    // Enabling starts a scan only when the job has no completed scan, so
                    // re-enabling a job whose scan has completed does not rescan it.
                    if ((BackupJob.Enabled == true) && (IsScanMissing == true))
                    {
                        //
                        // Repeat the Scan if already run or get the results from database [if this is the first time]
                        //
                        ResetChangedFiles();
                        ScanForChangedFiles();
                    }
                }
            }
        }
    }

    public bool IncludeSubfolders
    {
        get => BackupJob.IncludeSubfolders;

        set
        {
            if (BackupJob.IncludeSubfolders != value)
            {
                BackupJob.IncludeSubfolders = value;

                RaisePropertyChanged("IncludeSubfolders");
            }
        }
    }

    public string SourcePath
    {
        get => BackupJob.Source;

        set
        {
            if (value != BackupJob.Source)
            {
                BackupJob.Source = value;

                RaisePropertyChanged("SourcePath");
            }
        }
    }

    public string SourcePathForSorting => BackupJob.SourcePathForSorting;

    public string DisplayPath
    {
        get
        {
            // Without file-group filters the job's own display path is shown; otherwise the
            // FileGroupType summary is appended after it in square brackets.
            if (IsFilterSet == false)
            {
                return BackupJob.DisplayPath;
            }

            //
            // Display the types of Files being backed up appended next to the SourcePath
            //
            return string.Format("{0} [{1}]", BackupJob.DisplayPath, this.FileGroupType);
        }
    }

    public ImageSource IconPath
    {
        // The icon is looked up again on every read of this property.
        get => IconHelper.FindIconForFolder(SourcePath, IconReader.IconSize.Small);
    }

    public string TargetPath
    {
        get => BackupJob.TargetPath;

        set
        {
            if (value != BackupJob.TargetPath)
            {
                // The target is replaced by a new DrivePath built from the text; its DiskDrive is
                // what the IsTarget properties read.
                BackupJob.Target = new DrivePath(value);

                RaisePropertyChanged("TargetPath");
            }
        }
    }

    public bool IsTargetFixed
    {
        // If Target or its DiskDrive is null the comparison is false, so all three IsTarget
        // properties are false together.
        get => BackupJob.Target?.DiskDrive?.DriveType == DriveType.Fixed;
    }

    public bool IsTargetNetwork
    {
        get => BackupJob.Target?.DiskDrive?.DriveType == DriveType.Network;
    }

    public bool IsTargetRemovable
    {
        get => BackupJob.Target?.DiskDrive?.DriveType == DriveType.Removable;
    }

    public BackupJob.Type SourceType
    {
        get => BackupJob.SourceType;
    }

    public List<Guid> FileGroupIDs
    {
        get => BackupJob.FileGroupIDs;
    }

    public bool IsFile
    {
        get => BackupJob.IsFile;
    }

    public bool IsFolder
    {
        get => BackupJob.IsFolder;
    }

    public long? ChangedFilesCount
    {
        // While a scan runs this returns the running counter fed by progress events; otherwise it
        // returns the job's stored result, which can be null.
        get => (IsScanRunning == false) ? BackupJob.ChangedFilesCount : ScanRunning_ChangedFilesCount;
    }

    public long? ChangedFilesLength
    {
        get => (IsScanRunning == false) ? BackupJob.ChangedFilesLength : ScanRunning_ChangedFilesLength;
    }

    /// <summary>
    /// A missing job counts as zero online-only files.
    /// </summary>
    public long OnlineOnlyCount => BackupJob?.OnlineOnlyFilesCount ?? 0;

    public long OnlineOnlyLength => BackupJob?.OnlineOnlyFilesLength ?? 0;

    public bool HasOnlineOnly => OnlineOnlyCount > 0;

    public long? TotalFilesCount
    {
        get
        {
            // Null means nothing is known yet: there is no changed-file result and there are no
            // online-only files. Otherwise a missing count is taken as zero, e.g. null and 3 give
            // 3, and 5 and 3 give 8.
            if (ChangedFilesCount == null && OnlineOnlyCount == 0)
            {
                return null;
            }

            return (ChangedFilesCount ?? 0) + OnlineOnlyCount;
        }
    }

    public long? TotalFilesLength
    {
        get
        {
            // Same rule as TotalFilesCount, applied to byte lengths.
            if (ChangedFilesLength == null && OnlineOnlyLength == 0)
            {
                return null;
            }

            return (ChangedFilesLength ?? 0) + OnlineOnlyLength;
        }
    }

    public string OnlineOnlyCountText
    {
        get
        {
            // With no online-only files the text is empty, so nothing is appended in the view.
            if (HasOnlineOnly == false)
            {
                return string.Empty;
            }

            // The count gets group separators in the current culture (1234 becomes "1,234" in
            // en-US) and is placed into the shared online-only suffix format.
            return string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.BackupJobItems_OnlineOnly_Suffix,
                OnlineOnlyCount.ToString("N0", CultureInfo.CurrentCulture));
        }
    }

    public string OnlineOnlyLengthText
    {
        get
        {
            if (HasOnlineOnly == false)
            {
                return string.Empty;
            }

            // Uses the same suffix format as the count, filled with the length as converted by
            // Converter.ConvertBytes.
            return string.Format(CultureInfo.CurrentCulture,
                Properties.Resources.BackupJobItems_OnlineOnly_Suffix,
                Converter.ConvertBytes(OnlineOnlyLength));
        }
    }

    public bool IsCloud => BackupJob?.IsCloudLocation ?? false;

    public string LocationText
    {
        get
        {
            if (IsCloud)
            {
                return Properties.Resources.Backup_Location_Cloud;
            }

            return Properties.Resources.Backup_Location_Local;
        }
    }

    public bool IsScanRunning
    {
        get => _IsScanRunning;

        set
        {
            // Notification is raised only on an actual change; BackupJobViewModelCollection
            // listens for it to run its scan-running callback.
            if (_IsScanRunning != value)
            {
                _IsScanRunning = value;
                RaisePropertyChanged("IsScanRunning");
            }
        }
    }

    /// <summary>
    /// True when there is no job or its scan for changed items has not completed; the IsEnabled
    /// setter uses this to decide whether to start a scan.
    /// </summary>
    public bool IsScanMissing => BackupJob == null || BackupJob.IsScanForChangedItemsCompleted == false;
    #endregion

    #region Reset Changed files

    public void ResetChangedFiles()
    {
        // Clears the job's results and the running flag, so ChangedFilesCount and
        // ChangedFilesLength fall back to the job's values; every property derived from them is
        // then announced again.
        BackupJob.ResetChangedFiles();

        IsScanRunning = false;

        RaisePropertyChanged("ChangedFilesLength");
        RaisePropertyChanged("ChangedFilesCount");
        RaisePropertyChanged("OnlineOnlyCount");
        RaisePropertyChanged("OnlineOnlyLength");
        RaisePropertyChanged("HasOnlineOnly");
        RaisePropertyChanged("TotalFilesCount");
        RaisePropertyChanged("TotalFilesLength");
        RaisePropertyChanged("OnlineOnlyCountText");
        RaisePropertyChanged("OnlineOnlyLengthText");
    }

    #endregion

    #region Scan Logic

    public void ScanForChangedFiles()
    {
        // A fresh worker is made for each scan and stored in the field, replacing any earlier one.
        ScanForChangedItems_Worker = new BackgroundWorker();
        ScanForChangedItems_Worker.DoWork += ScanForChangedItems_DoWork;
        ScanForChangedItems_Worker.RunWorkerCompleted += ScanForChangedItems_RunWorkerCompleted;

        // Progress reporting and cancellation must be enabled before RunWorkerAsync, or
        // ReportProgress and CancelAsync on this worker throw InvalidOperationException.
        ScanForChangedItems_Worker.WorkerReportsProgress = true;
        ScanForChangedItems_Worker.ProgressChanged += ScanForChangedItems_ReportProgress;

        ScanForChangedItems_Worker.WorkerSupportsCancellation = true;

        ScanForChangedItems_Worker.RunWorkerAsync();
    }

    public void CancelScan()
    {
        // Does nothing if no scan has been started yet; otherwise it only requests cancellation of
        // the latest worker.
        ScanForChangedItems_Worker?.CancelAsync();
    }

    private void ScanForChangedItems_DoWork(object sender, DoWorkEventArgs e)
    {
        // The counters are zeroed before the flag is set, so the first read during the scan shows
        // 0 rather than a previous scan's values.
        ScanRunning_ChangedFilesCount = 0;
        ScanRunning_ChangedFilesLength = 0;

        IsScanRunning = true;

        try
        {
            // The job receives this worker before scanning; the ProgressChanged events handled
            // below come from it.
            BackupJob.Worker = ScanForChangedItems_Worker;

            BackupJob.ScanForChangedItems();
        }
        catch
        {

        }

        // Reached even if the scan threw, because the exception is caught above; from here on the
        // counts are read from the job again.
        IsScanRunning = false;
    }

    /// <summary>
    /// Runs after DoWork returns, when IsScanRunning is already false, so these notifications make
    /// bindings read the job's final results rather than the running counters.
    /// </summary>
    private void ScanForChangedItems_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        //
        // need to update the number of changed items count and length
        //
        RaisePropertyChanged("ChangedFilesLength");
        RaisePropertyChanged("ChangedFilesCount");
        RaisePropertyChanged("OnlineOnlyCount");
        RaisePropertyChanged("OnlineOnlyLength");
        RaisePropertyChanged("HasOnlineOnly");
        RaisePropertyChanged("TotalFilesCount");
        RaisePropertyChanged("TotalFilesLength");
        RaisePropertyChanged("OnlineOnlyCountText");
        RaisePropertyChanged("OnlineOnlyLengthText");
        RaisePropertyChanged("IsCloud");
        RaisePropertyChanged("LocationText");
    }

    /// <summary>
    /// Time of the last notification sent from progress events; used to throttle them.
    /// </summary>
    private DateTime lastReportProgress = DateTime.UtcNow;

    private void ScanForChangedItems_ReportProgress(object sender, ProgressChangedEventArgs e)
    {
        // Each progress event that carries a FileObject counts as one changed file; events without
        // one are ignored.
        FileObject fileObject = (FileObject)e.UserState;

        if (fileObject == null)
        {
            return;
        }

        ScanRunning_ChangedFilesCount++;
        ScanRunning_ChangedFilesLength += fileObject.Length;

        //
        // Throttle UI updates every 100ms
        //
        if ((DateTime.UtcNow - lastReportProgress).TotalMilliseconds > 100)
        {
            // The counters grow on every event, but notifications go out only when more than 100
            // ms have passed since the last ones; e.g. 500 files reported within 50 ms raise at
            // most one round. The completion handler then announces the final values.
            lastReportProgress = DateTime.UtcNow;

            RaisePropertyChanged("ChangedFilesLength");
            RaisePropertyChanged("ChangedFilesCount");
            RaisePropertyChanged("TotalFilesCount");
            RaisePropertyChanged("TotalFilesLength");
        }
    }


    #endregion

    #region Additional Properties

    public DateTime DateCreated => BackupJob.DateCreated;
    public DateTime DateLastModified => BackupJob.DateLastModified;
    public DateTime? DateLastRun => BackupJob.DateLastRun;

    public string FileGroupType
    {
        get
        {
            // Without filters the all-files summary text is returned.
            if (IsFilterSet == false)
            {
                return Properties.Resources.FileGroup_Type_AllFiles_Summary;
            }

            //
            // Goal: GET the File Group(s)' FileTypes AND convert them to the summary text for each
            //
            List<string> FileTypes = new();

            foreach (Guid id in BackupJob.FileGroupIDs)
            {
                // Each ID is looked up in the configured file groups and IDs with no matching
                // group are skipped; if none match, the result is an empty string.
                FileGroup filegroup = AppConfig.Settings.FileGroupObjects.Find(p => p.ID == id);

                if (filegroup != null)
                {
                    //
                    // Get the summary text for the FileType
                    //
                    string type = FileGroupViewModel.GetSummaryTextFromType(filegroup.FileType);

                    //
                    // Make it a unique list
                    //
                    if (FileTypes.Contains(type) == false)
                    {
                        // Keeps first-seen order while dropping repeated summary texts, since
                        // several groups can share a FileType.
                        FileTypes.Add(type);
                    }
                }
            }

            return string.Join(", ", FileTypes);
        }
    }

    private bool IsFilterSet
    {
        // A null list and an empty list both mean no filter.
        get => BackupJob.FileGroupIDs is not null && BackupJob.FileGroupIDs.Count > 0;
    }

    /// <summary>
    /// Matches by a case-insensitive substring test on SourcePath in the current culture, e.g.
    /// filter "docs" matches "C:\Users\Docs"; a null or empty filter matches every job.
    /// </summary>
    public bool FilterMatch(string Filter)
    {
        //
        // If SourcePath doesn't match the Filter
        //
        if ((string.IsNullOrEmpty(Filter) == false) &&
            (SourcePath.IndexOf(Filter, StringComparison.CurrentCultureIgnoreCase) < 0)
           )
        {
            return false;
        }

        return true;
    }

    #endregion

    #region ICloneable
    public object Clone()
    {
        // MemberwiseClone copies every field, including the worker reference and the running
        // counters; only BackupJob is swapped for the object returned by BackupJob.Clone, so the
        // copy does not wrap this job.
        BackupJobViewModel viewModel = (BackupJobViewModel)this.MemberwiseClone();
        viewModel.BackupJob = (BackupJob)this.BackupJob.Clone();

        return viewModel;
    }

    #endregion
}
