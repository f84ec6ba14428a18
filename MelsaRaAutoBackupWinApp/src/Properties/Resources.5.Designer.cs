namespace MelsaRa.AutoBackup.WinApp.Properties {
    public partial class Resources {
        
        public static string MelsaRaLogo_Tooltip {
            get {
                return ResourceManager.GetString("MelsaRaLogo_Tooltip", resourceCulture);
            }
        }
        
        public static string Overview_AddAnother_Desc {
            get {
                return ResourceManager.GetString("Overview_AddAnother_Desc", resourceCulture);
            }
        }
        
        public static string Overview_AddAnother_Title {
            get {
                return ResourceManager.GetString("Overview_AddAnother_Title", resourceCulture);
            }
        }
        
        public static string Overview_AddBackupPair {
            get {
                return ResourceManager.GetString("Overview_AddBackupPair", resourceCulture);
            }
        }
        
        public static string Overview_AddPair {
            get {
                return ResourceManager.GetString("Overview_AddPair", resourceCulture);
            }
        }
        
        public static string Overview_AddPairCard_Button {
            get {
                return ResourceManager.GetString("Overview_AddPairCard_Button", resourceCulture);
            }
        }
        
        public static string Overview_AddPairCard_Check1 {
            get {
                return ResourceManager.GetString("Overview_AddPairCard_Check1", resourceCulture);
            }
        }
        
        public static string Overview_AddPairCard_Check2 {
            get {
                return ResourceManager.GetString("Overview_AddPairCard_Check2", resourceCulture);
            }
        }
        
        public static string Overview_AddPairCard_Check3 {
            get {
                return ResourceManager.GetString("Overview_AddPairCard_Check3", resourceCulture);
            }
        }
        
        public static string Overview_AddPairCard_Desc {
            get {
                return ResourceManager.GetString("Overview_AddPairCard_Desc", resourceCulture);
            }
        }
        
        public static string Overview_CreateBackup_Card {
            get {
                return ResourceManager.GetString("Overview_CreateBackup_Card", resourceCulture);
            }
        }
        
        public static string Overview_Empty_Text {
            get {
                return ResourceManager.GetString("Overview_Empty_Text", resourceCulture);
            }
        }
        
        public static string Overview_Empty_Title {
            get {
                return ResourceManager.GetString("Overview_Empty_Title", resourceCulture);
            }
        }
        
        public static string Overview_NewPair {
            get {
                return ResourceManager.GetString("Overview_NewPair", resourceCulture);
            }
        }
        
        public static string Overview_Pairs_Title {
            get {
                return ResourceManager.GetString("Overview_Pairs_Title", resourceCulture);
            }
        }
        
        public static string Overview_SyncAllCard_Button {
            get {
                return ResourceManager.GetString("Overview_SyncAllCard_Button", resourceCulture);
            }
        }
        
        public static string Overview_SyncAllCard_Check1 {
            get {
                return ResourceManager.GetString("Overview_SyncAllCard_Check1", resourceCulture);
            }
        }
        
        public static string Overview_SyncAllCard_Check2 {
            get {
                return ResourceManager.GetString("Overview_SyncAllCard_Check2", resourceCulture);
            }
        }
        
        public static string Overview_SyncAllCard_Check3 {
            get {
                return ResourceManager.GetString("Overview_SyncAllCard_Check3", resourceCulture);
            }
        }
        
        public static string Overview_SyncAllCard_Desc {
            get {
                return ResourceManager.GetString("Overview_SyncAllCard_Desc", resourceCulture);
            }
        }
        
        public static string Overview_SyncFolders_Card {
            get {
                return ResourceManager.GetString("Overview_SyncFolders_Card", resourceCulture);
            }
        }
        
        public static string Overview_Title {
            get {
                return ResourceManager.GetString("Overview_Title", resourceCulture);
            }
        }
        
        public static string Pair_ModeHeading {
            get {
                return ResourceManager.GetString("Pair_ModeHeading", resourceCulture);
            }
        }
        
        public static string Pair_MultiSourceName {
            get {
                return ResourceManager.GetString("Pair_MultiSourceName", resourceCulture);
            }
        }
        
        public static string Pair_SourceCount {
            get {
                return ResourceManager.GetString("Pair_SourceCount", resourceCulture);
            }
        }
        
        public static string Pair_SourceCount_One {
            get {
                return ResourceManager.GetString("Pair_SourceCount_One", resourceCulture);
            }
        }
        
        public static string Pair_StatusLabel {
            get {
                return ResourceManager.GetString("Pair_StatusLabel", resourceCulture);
            }
        }
        
        public static string PairPage_BackUpNow {
            get {
                return ResourceManager.GetString("PairPage_BackUpNow", resourceCulture);
            }
        }
        
        public static string PairPage_Delete {
            get {
                return ResourceManager.GetString("PairPage_Delete", resourceCulture);
            }
        }
        
        public static string PairPage_DeleteConfirm {
            get {
                return ResourceManager.GetString("PairPage_DeleteConfirm", resourceCulture);
            }
        }
        
        public static string PairPage_DeleteConfirm_Title {
            get {
                return ResourceManager.GetString("PairPage_DeleteConfirm_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Edit {
            get {
                return ResourceManager.GetString("PairPage_Edit", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Disabled_Sub {
            get {
                return ResourceManager.GetString("PairPage_Hero_Disabled_Sub", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Disabled_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Disabled_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Error_Sub {
            get {
                return ResourceManager.GetString("PairPage_Hero_Error_Sub", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Error_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Error_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Never_Sub {
            get {
                return ResourceManager.GetString("PairPage_Hero_Never_Sub", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Never_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Never_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Overdue_Sub {
            get {
                return ResourceManager.GetString("PairPage_Hero_Overdue_Sub", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Overdue_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Overdue_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Protected_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Protected_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Running_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Running_Title", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Synced_Sub {
            get {
                return ResourceManager.GetString("PairPage_Hero_Synced_Sub", resourceCulture);
            }
        }
        
        public static string PairPage_Hero_Synced_Title {
            get {
                return ResourceManager.GetString("PairPage_Hero_Synced_Title", resourceCulture);
            }
        }
        
        public static string PairPage_History {
            get {
                return ResourceManager.GetString("PairPage_History", resourceCulture);
            }
        }
        
        public static string PairPage_Restore {
            get {
                return ResourceManager.GetString("PairPage_Restore", resourceCulture);
            }
        }
        
        public static string PairPage_SyncNow {
            get {
                return ResourceManager.GetString("PairPage_SyncNow", resourceCulture);
            }
        }
        
        public static string Pending_BackupStartsShortly {
            get {
                return ResourceManager.GetString("Pending_BackupStartsShortly", resourceCulture);
            }
        }
        
        public static string Pending_Card_Label {
            get {
                return ResourceManager.GetString("Pending_Card_Label", resourceCulture);
            }
        }
        
        public static string Pending_Dismiss {
            get {
                return ResourceManager.GetString("Pending_Dismiss", resourceCulture);
            }
        }
        
        public static string Pending_Notification_Hint {
            get {
                return ResourceManager.GetString("Pending_Notification_Hint", resourceCulture);
            }
        }
        
        public static string Pending_Notification_Title {
            get {
                return ResourceManager.GetString("Pending_Notification_Title", resourceCulture);
            }
        }
        
        public static string Pending_PairCount {
            get {
                return ResourceManager.GetString("Pending_PairCount", resourceCulture);
            }
        }
        
        public static string Pending_RunNow {
            get {
                return ResourceManager.GetString("Pending_RunNow", resourceCulture);
            }
        }
        
        public static string Pending_Skip {
            get {
                return ResourceManager.GetString("Pending_Skip", resourceCulture);
            }
        }
        
        public static string Pending_Skipped_Format {
            get {
                return ResourceManager.GetString("Pending_Skipped_Format", resourceCulture);
            }
        }
        
        public static string Pending_SkippedShort {
            get {
                return ResourceManager.GetString("Pending_SkippedShort", resourceCulture);
            }
        }
        
        public static string Pending_SyncStartsShortly {
            get {
                return ResourceManager.GetString("Pending_SyncStartsShortly", resourceCulture);
            }
        }
        
        public static string Picker_AppData_Title {
            get {
                return ResourceManager.GetString("Picker_AppData_Title", resourceCulture);
            }
        }
        
        public static string Picker_MovedFolders_Title {
            get {
                return ResourceManager.GetString("Picker_MovedFolders_Title", resourceCulture);
            }
        }
        
        public static string Picker_OneDrive_ExclusiveHint {
            get {
                return ResourceManager.GetString("Picker_OneDrive_ExclusiveHint", resourceCulture);
            }
        }
        
        public static string Picker_ProfileFiles_Title {
            get {
                return ResourceManager.GetString("Picker_ProfileFiles_Title", resourceCulture);
            }
        }
        
        public static string ProgramLocation_Relocate_AlreadyThere {
            get {
                return ResourceManager.GetString("ProgramLocation_Relocate_AlreadyThere", resourceCulture);
            }
        }
        
        public static string ProgramLocation_Relocate_Failed {
            get {
                return ResourceManager.GetString("ProgramLocation_Relocate_Failed", resourceCulture);
            }
        }
        
        public static string ProgramLocation_Relocated_Text {
            get {
                return ResourceManager.GetString("ProgramLocation_Relocated_Text", resourceCulture);
            }
        }
        
        public static string ProgramLocation_Relocated_Title {
            get {
                return ResourceManager.GetString("ProgramLocation_Relocated_Title", resourceCulture);
            }
        }
        
        public static string Progress_Continuation_BackedUp {
            get {
                return ResourceManager.GetString("Progress_Continuation_BackedUp", resourceCulture);
            }
        }
        
        public static string Progress_Continuation_Restored {
            get {
                return ResourceManager.GetString("Progress_Continuation_Restored", resourceCulture);
            }
        }
        
        public static string Progress_Continuation_Synced {
            get {
                return ResourceManager.GetString("Progress_Continuation_Synced", resourceCulture);
            }
        }
        
        public static string Progress_Paused {
            get {
                return ResourceManager.GetString("Progress_Paused", resourceCulture);
            }
        }
        
        public static string Progress_CleaningUp {
            get {
                return ResourceManager.GetString("Progress_CleaningUp", resourceCulture);
            }
        }
        
        public static string Progress_Pausing {
            get {
                return ResourceManager.GetString("Progress_Pausing", resourceCulture);
            }
        }
        
        public static string ProgressDialog_AlreadyExistingFiles_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_AlreadyExistingFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_AlreadyExistingOrMissingFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_Cancel_AreYouSure {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_Cancel_AreYouSure", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_Cancel_AreYouSure_Title {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_Cancel_AreYouSure_Title", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_Failed_Summary_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_Failed_Summary_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_HintForLog {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_HintForLog", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_ItemsRemaining_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_ItemsRemaining_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_SourceFile_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_SourceFile_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_SourcePath_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_SourcePath_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_TimeRemaining_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_TimeRemaining_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_Total_NoFilesChanged {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_Total_NoFilesChanged", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Backup_Total_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Backup_Total_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Backup {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Backup", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Backup_Cancelled {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Backup_Cancelled", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Backup_Finished {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Backup_Finished", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Backup_FinishedWithErrors {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Backup_FinishedWithErrors", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Destination_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Destination_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_DoNotRemove {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_DoNotRemove", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Restore {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Restore", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Restore_Cancelled {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Restore_Cancelled", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Restore_Finished {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Restore_Finished", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Restore_FinishedWithErrors {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Restore_FinishedWithErrors", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Scan {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Scan", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Scan_Cancelled {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Scan_Cancelled", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Scan_Finished {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Scan_Finished", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Source_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Source_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Sync {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Sync", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Sync_Cancelled {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Sync_Cancelled", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Sync_Finished {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Sync_Finished", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Sync_FinishedWithErrors {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Sync_FinishedWithErrors", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Target_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Target_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_LockedFiles_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_LockedFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_MissingFiles_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_MissingFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Path {
            get {
                return ResourceManager.GetString("ProgressDialog_Path", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_Cancel_AreYouSure {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_Cancel_AreYouSure", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_Cancel_AreYouSure_Title {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_Cancel_AreYouSure_Title", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_Failed_Summary_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_Failed_Summary_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_HintForLog {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_HintForLog", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_Total_NoFilesRestored {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_Total_NoFilesRestored", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Restore_Total_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Restore_Total_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Scan_Total_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Scan_Total_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Scanning {
            get {
                return ResourceManager.GetString("ProgressDialog_Scanning", resourceCulture);
            }
        }
        
        public static string ProgressDialog_SkippedFiles_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_SkippedFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_SourceFileName {
            get {
                return ResourceManager.GetString("ProgressDialog_SourceFileName", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Sync_Cancel_AreYouSure {
            get {
                return ResourceManager.GetString("ProgressDialog_Sync_Cancel_AreYouSure", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Sync_Cancel_AreYouSure_Title {
            get {
                return ResourceManager.GetString("ProgressDialog_Sync_Cancel_AreYouSure_Title", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Sync_Failed_Summary_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Sync_Failed_Summary_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Sync_Total_NoFilesChanged {
            get {
                return ResourceManager.GetString("ProgressDialog_Sync_Total_NoFilesChanged", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Sync_Total_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Sync_Total_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Throughput_ReadOnly_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Throughput_ReadOnly_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Throughput_Single_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Throughput_Single_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Throughput_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Throughput_Template", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Throughput_WriteOnly_Template {
            get {
                return ResourceManager.GetString("ProgressDialog_Throughput_WriteOnly_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_ChangeDetection_Content {
            get {
                return ResourceManager.GetString("ProgressPage_ChangeDetection_Content", resourceCulture);
            }
        }
        
        public static string ProgressPage_ChangeDetection_Metadata {
            get {
                return ResourceManager.GetString("ProgressPage_ChangeDetection_Metadata", resourceCulture);
            }
        }
        
        public static string ProgressPage_Complete {
            get {
                return ResourceManager.GetString("ProgressPage_Complete", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_BackupFrom {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_BackupFrom", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_ChangeDetection {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_ChangeDetection", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_Destination {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_Destination", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_Disposal {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_Disposal", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_LogFile {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_LogFile", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_Source {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_Source", resourceCulture);
            }
        }
        
        public static string ProgressPage_Detail_StartedAt {
            get {
                return ResourceManager.GetString("ProgressPage_Detail_StartedAt", resourceCulture);
            }
        }
        
        public static string ProgressPage_Disposal_Permanent {
            get {
                return ResourceManager.GetString("ProgressPage_Disposal_Permanent", resourceCulture);
            }
        }
        
        public static string ProgressPage_Disposal_RecycleBin {
            get {
                return ResourceManager.GetString("ProgressPage_Disposal_RecycleBin", resourceCulture);
            }
        }
        
        public static string ProgressPage_Disposal_Versions {
            get {
                return ResourceManager.GetString("ProgressPage_Disposal_Versions", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_FilesFailed_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Error_FilesFailed_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_Reason_DestinationFull {
            get {
                return ResourceManager.GetString("ProgressPage_Error_Reason_DestinationFull", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_Reason_DownloadFailed {
            get {
                return ResourceManager.GetString("ProgressPage_Error_Reason_DownloadFailed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_Reason_Failed {
            get {
                return ResourceManager.GetString("ProgressPage_Error_Reason_Failed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_Reason_NoSpaceToDownload {
            get {
                return ResourceManager.GetString("ProgressPage_Error_Reason_NoSpaceToDownload", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_ShowReport {
            get {
                return ResourceManager.GetString("ProgressPage_Error_ShowReport", resourceCulture);
            }
        }
        
        public static string ProgressPage_Error_SystemMessage_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Error_SystemMessage_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_ErrorInformation {
            get {
                return ResourceManager.GetString("ProgressPage_ErrorInformation", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_CurrentFile {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_CurrentFile", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_Elapsed {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_Elapsed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_FinishedAt {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_FinishedAt", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_Speed {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_Speed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_TimeRemaining {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_TimeRemaining", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_TotalDuration {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_TotalDuration", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_Transferred {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_Transferred", resourceCulture);
            }
        }
        
        public static string ProgressPage_Metric_TransferredFiles_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Metric_TransferredFiles_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_MultiplePairs_Template {
            get {
                return ResourceManager.GetString("ProgressPage_MultiplePairs_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Percent_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Percent_Template", resourceCulture);
            }
        }
    }
}
