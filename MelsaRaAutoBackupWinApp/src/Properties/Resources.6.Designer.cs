namespace MelsaRa.AutoBackup.WinApp.Properties {
    public partial class Resources {
        
        public static string ProgressPage_Progress_Checked {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Checked", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Cleanup {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Cleanup", resourceCulture);
            }
        }
        
        public static string ProgressPage_Cleanup_Freed_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Cleanup_Freed_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Cleanup_Removed_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Cleanup_Removed_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_CloudData {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_CloudData", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_CloudFiles {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_CloudFiles", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Continuation {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Continuation", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_CurrentFile {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_CurrentFile", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_CurrentFolder {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_CurrentFolder", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Data {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Data", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_ElapsedTime {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_ElapsedTime", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Errors {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Errors", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_EstimatedFinish {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_EstimatedFinish", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_EstimatedTimeLeft {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_EstimatedTimeLeft", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Files {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Files", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_ReadSpeed {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_ReadSpeed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_ScanFolder {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_ScanFolder", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Skipped {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Skipped", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_Throughput {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_Throughput", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_UpToDate {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_UpToDate", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_UpToDate_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_UpToDate_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Progress_WriteSpeed {
            get {
                return ResourceManager.GetString("ProgressPage_Progress_WriteSpeed", resourceCulture);
            }
        }
        
        public static string ProgressPage_Scan_Checked_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Scan_Checked_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Section_OperationDetails {
            get {
                return ResourceManager.GetString("ProgressPage_Section_OperationDetails", resourceCulture);
            }
        }
        
        public static string ProgressPage_Section_ProgressInformation {
            get {
                return ResourceManager.GetString("ProgressPage_Section_ProgressInformation", resourceCulture);
            }
        }
        
        public static string ProgressPage_Speed_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Speed_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Subtitle_Template {
            get {
                return ResourceManager.GetString("ProgressPage_Subtitle_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_TimeRemaining_Approximate_Template {
            get {
                return ResourceManager.GetString("ProgressPage_TimeRemaining_Approximate_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_TimeRemaining_Calculating {
            get {
                return ResourceManager.GetString("ProgressPage_TimeRemaining_Calculating", resourceCulture);
            }
        }
        
        public static string ProgressPage_TimeRemaining_Waiting {
            get {
                return ResourceManager.GetString("ProgressPage_TimeRemaining_Waiting", resourceCulture);
            }
        }
        
        public static string ProgressPage_ValueOfValue_Template {
            get {
                return ResourceManager.GetString("ProgressPage_ValueOfValue_Template", resourceCulture);
            }
        }
        
        public static string ProgressPage_Warning_MissingDrive_Text {
            get {
                return ResourceManager.GetString("ProgressPage_Warning_MissingDrive_Text", resourceCulture);
            }
        }
        
        public static string ProgressPage_Warning_MissingDrive_Title {
            get {
                return ResourceManager.GetString("ProgressPage_Warning_MissingDrive_Title", resourceCulture);
            }
        }
        
        public static string Recover_Button {
            get {
                return ResourceManager.GetString("Recover_Button", resourceCulture);
            }
        }
        
        public static string Recover_Col_File {
            get {
                return ResourceManager.GetString("Recover_Col_File", resourceCulture);
            }
        }
        
        public static string Recover_Col_Folder {
            get {
                return ResourceManager.GetString("Recover_Col_Folder", resourceCulture);
            }
        }
        
        public static string Recover_Col_Side {
            get {
                return ResourceManager.GetString("Recover_Col_Side", resourceCulture);
            }
        }
        
        public static string Recover_Col_Size {
            get {
                return ResourceManager.GetString("Recover_Col_Size", resourceCulture);
            }
        }
        
        public static string Recover_Col_Status {
            get {
                return ResourceManager.GetString("Recover_Col_Status", resourceCulture);
            }
        }
        
        public static string Recover_Col_When {
            get {
                return ResourceManager.GetString("Recover_Col_When", resourceCulture);
            }
        }
        
        public static string Recover_ConfirmOverwrite_Text {
            get {
                return ResourceManager.GetString("Recover_ConfirmOverwrite_Text", resourceCulture);
            }
        }
        
        public static string Recover_ConfirmOverwrite_Title {
            get {
                return ResourceManager.GetString("Recover_ConfirmOverwrite_Title", resourceCulture);
            }
        }
        
        public static string Recover_Empty {
            get {
                return ResourceManager.GetString("Recover_Empty", resourceCulture);
            }
        }
        
        public static string Recover_Loading {
            get {
                return ResourceManager.GetString("Recover_Loading", resourceCulture);
            }
        }
        
        public static string Recover_PermanentDeleteInfo {
            get {
                return ResourceManager.GetString("Recover_PermanentDeleteInfo", resourceCulture);
            }
        }
        
        public static string Recover_RecycleBinInfo {
            get {
                return ResourceManager.GetString("Recover_RecycleBinInfo", resourceCulture);
            }
        }
        
        public static string Recover_RecycleBinLink {
            get {
                return ResourceManager.GetString("Recover_RecycleBinLink", resourceCulture);
            }
        }
        
        public static string Recover_Restore {
            get {
                return ResourceManager.GetString("Recover_Restore", resourceCulture);
            }
        }
        
        public static string Recover_Restored_Text {
            get {
                return ResourceManager.GetString("Recover_Restored_Text", resourceCulture);
            }
        }
        
        public static string Recover_SaveAs {
            get {
                return ResourceManager.GetString("Recover_SaveAs", resourceCulture);
            }
        }
        
        public static string Recover_Side_Left {
            get {
                return ResourceManager.GetString("Recover_Side_Left", resourceCulture);
            }
        }
        
        public static string Recover_Side_Right {
            get {
                return ResourceManager.GetString("Recover_Side_Right", resourceCulture);
            }
        }
        
        public static string Recover_Status_Deleted {
            get {
                return ResourceManager.GetString("Recover_Status_Deleted", resourceCulture);
            }
        }
        
        public static string Recover_Status_Replaced {
            get {
                return ResourceManager.GetString("Recover_Status_Replaced", resourceCulture);
            }
        }
        
        public static string Recover_Title {
            get {
                return ResourceManager.GetString("Recover_Title", resourceCulture);
            }
        }
        
        public static string Recovery_ShortcutDescription {
            get {
                return ResourceManager.GetString("Recovery_ShortcutDescription", resourceCulture);
            }
        }
        
        public static string Recovery_ShortcutName {
            get {
                return ResourceManager.GetString("Recovery_ShortcutName", resourceCulture);
            }
        }
        
        public static string Recovery_WindowTitle {
            get {
                return ResourceManager.GetString("Recovery_WindowTitle", resourceCulture);
            }
        }
        
        public static string Remove_1Item_Msg {
            get {
                return ResourceManager.GetString("Remove_1Item_Msg", resourceCulture);
            }
        }
        
        public static string Remove_Items_Title {
            get {
                return ResourceManager.GetString("Remove_Items_Title", resourceCulture);
            }
        }
        
        public static string Remove_nItems_Msg {
            get {
                return ResourceManager.GetString("Remove_nItems_Msg", resourceCulture);
            }
        }
        
        public static string Report_Kind_Backup {
            get {
                return ResourceManager.GetString("Report_Kind_Backup", resourceCulture);
            }
        }
        
        public static string Report_Kind_Restore {
            get {
                return ResourceManager.GetString("Report_Kind_Restore", resourceCulture);
            }
        }
        
        public static string Report_Kind_Sync {
            get {
                return ResourceManager.GetString("Report_Kind_Sync", resourceCulture);
            }
        }
        
        public static string Report_LockedApps_Advice {
            get {
                return ResourceManager.GetString("Report_LockedApps_Advice", resourceCulture);
            }
        }
        
        public static string Report_LockedBy_Template {
            get {
                return ResourceManager.GetString("Report_LockedBy_Template", resourceCulture);
            }
        }
        
        public static string Report_NoIssues {
            get {
                return ResourceManager.GetString("Report_NoIssues", resourceCulture);
            }
        }
        
        public static string Report_OpenTooltip {
            get {
                return ResourceManager.GetString("Report_OpenTooltip", resourceCulture);
            }
        }
        
        public static string Report_Outcome_Cancelled {
            get {
                return ResourceManager.GetString("Report_Outcome_Cancelled", resourceCulture);
            }
        }
        
        public static string Report_Outcome_Failed {
            get {
                return ResourceManager.GetString("Report_Outcome_Failed", resourceCulture);
            }
        }
        
        public static string Report_Outcome_Success {
            get {
                return ResourceManager.GetString("Report_Outcome_Success", resourceCulture);
            }
        }
        
        public static string Report_Outcome_WithErrors {
            get {
                return ResourceManager.GetString("Report_Outcome_WithErrors", resourceCulture);
            }
        }
        
        public static string Report_Outcome_WithSkipped {
            get {
                return ResourceManager.GetString("Report_Outcome_WithSkipped", resourceCulture);
            }
        }
        
        public static string Report_Row_Result {
            get {
                return ResourceManager.GetString("Report_Row_Result", resourceCulture);
            }
        }
        
        public static string Report_Section_Errors {
            get {
                return ResourceManager.GetString("Report_Section_Errors", resourceCulture);
            }
        }
        
        public static string Report_Section_Locked {
            get {
                return ResourceManager.GetString("Report_Section_Locked", resourceCulture);
            }
        }
        
        public static string Report_Section_Skipped {
            get {
                return ResourceManager.GetString("Report_Section_Skipped", resourceCulture);
            }
        }
        
        public static string Report_Section_Vanished {
            get {
                return ResourceManager.GetString("Report_Section_Vanished", resourceCulture);
            }
        }
        
        public static string Report_Truncated_Note {
            get {
                return ResourceManager.GetString("Report_Truncated_Note", resourceCulture);
            }
        }
        
        public static string ReportDialog_Title {
            get {
                return ResourceManager.GetString("ReportDialog_Title", resourceCulture);
            }
        }
        
        public static string Restore_ArchiveEmpty_Detail {
            get {
                return ResourceManager.GetString("Restore_ArchiveEmpty_Detail", resourceCulture);
            }
        }
        
        public static string Restore_ArchiveEmpty_Title {
            get {
                return ResourceManager.GetString("Restore_ArchiveEmpty_Title", resourceCulture);
            }
        }
        
        public static string Restore_ArchiveUnavailable_Detail {
            get {
                return ResourceManager.GetString("Restore_ArchiveUnavailable_Detail", resourceCulture);
            }
        }
        
        public static string Restore_ArchiveUnavailable_Title {
            get {
                return ResourceManager.GetString("Restore_ArchiveUnavailable_Title", resourceCulture);
            }
        }
        
        public static string Restore_BackupFolder {
            get {
                return ResourceManager.GetString("Restore_BackupFolder", resourceCulture);
            }
        }
        
        public static string Restore_MissingDrive_Msg_Text {
            get {
                return ResourceManager.GetString("Restore_MissingDrive_Msg_Text", resourceCulture);
            }
        }
        
        public static string Restore_MissingDrive_Msg_Title {
            get {
                return ResourceManager.GetString("Restore_MissingDrive_Msg_Title", resourceCulture);
            }
        }
        
        public static string Restore_ModeEntire_Desc {
            get {
                return ResourceManager.GetString("Restore_ModeEntire_Desc", resourceCulture);
            }
        }
        
        public static string Restore_ModeEntire_Title {
            get {
                return ResourceManager.GetString("Restore_ModeEntire_Title", resourceCulture);
            }
        }
        
        public static string Restore_ModeSelected_Desc {
            get {
                return ResourceManager.GetString("Restore_ModeSelected_Desc", resourceCulture);
            }
        }
        
        public static string Restore_ModeSelected_Title {
            get {
                return ResourceManager.GetString("Restore_ModeSelected_Title", resourceCulture);
            }
        }
        
        public static string Restore_OpenLog_ToolTip {
            get {
                return ResourceManager.GetString("Restore_OpenLog_ToolTip", resourceCulture);
            }
        }
        
        public static string Restore_ReadingArchive {
            get {
                return ResourceManager.GetString("Restore_ReadingArchive", resourceCulture);
            }
        }
        
        public static string Restore_ReadingArchive_Counter {
            get {
                return ResourceManager.GetString("Restore_ReadingArchive_Counter", resourceCulture);
            }
        }
        
        public static string Restore_ReadingArchive_Failed {
            get {
                return ResourceManager.GetString("Restore_ReadingArchive_Failed", resourceCulture);
            }
        }
        
        public static string Restore_ReadingArchive_SlowTarget {
            get {
                return ResourceManager.GetString("Restore_ReadingArchive_SlowTarget", resourceCulture);
            }
        }
        
        public static string Restore_RemoveBackupSet_ToolTip {
            get {
                return ResourceManager.GetString("Restore_RemoveBackupSet_ToolTip", resourceCulture);
            }
        }
        
        public static string Restore_SelectionLabel {
            get {
                return ResourceManager.GetString("Restore_SelectionLabel", resourceCulture);
            }
        }
        
        public static string Restore_ShowFiles_ToolTip {
            get {
                return ResourceManager.GetString("Restore_ShowFiles_ToolTip", resourceCulture);
            }
        }
        
        public static string Restore_ShutdownAfterFinished {
            get {
                return ResourceManager.GetString("Restore_ShutdownAfterFinished", resourceCulture);
            }
        }
        
        public static string Restore_TabAllFiles {
            get {
                return ResourceManager.GetString("Restore_TabAllFiles", resourceCulture);
            }
        }
        
        public static string Restore_TabTreeView {
            get {
                return ResourceManager.GetString("Restore_TabTreeView", resourceCulture);
            }
        }
        
        public static string Restore_Target_SelectedFiles_Template {
            get {
                return ResourceManager.GetString("Restore_Target_SelectedFiles_Template", resourceCulture);
            }
        }
        
        public static string Restore_TargetFolder_Header {
            get {
                return ResourceManager.GetString("Restore_TargetFolder_Header", resourceCulture);
            }
        }
        
        public static string RestoreControl_Home {
            get {
                return ResourceManager.GetString("RestoreControl_Home", resourceCulture);
            }
        }
        
        public static string RestoreControl_Home_Info {
            get {
                return ResourceManager.GetString("RestoreControl_Home_Info", resourceCulture);
            }
        }
        
        public static string RestoreControl_RootDescription_1Folder_Template {
            get {
                return ResourceManager.GetString("RestoreControl_RootDescription_1Folder_Template", resourceCulture);
            }
        }
        
        public static string RestoreControl_RootDescription_nFolders_Template {
            get {
                return ResourceManager.GetString("RestoreControl_RootDescription_nFolders_Template", resourceCulture);
            }
        }
        
        public static string RestoreControl_RootDescription_Template {
            get {
                return ResourceManager.GetString("RestoreControl_RootDescription_Template", resourceCulture);
            }
        }
        
        public static string RestoreDataGrid_Header_BackupCount {
            get {
                return ResourceManager.GetString("RestoreDataGrid_Header_BackupCount", resourceCulture);
            }
        }
        
        public static string RestoreDataGrid_Header_FileCountTotal {
            get {
                return ResourceManager.GetString("RestoreDataGrid_Header_FileCountTotal", resourceCulture);
            }
        }
        
        public static string RestoreDataGrid_Header_FileLengthTotal {
            get {
                return ResourceManager.GetString("RestoreDataGrid_Header_FileLengthTotal", resourceCulture);
            }
        }
        
        public static string RestoreDataGrid_Header_MachineName {
            get {
                return ResourceManager.GetString("RestoreDataGrid_Header_MachineName", resourceCulture);
            }
        }
        
        public static string RestoreDataGrid_Header_UserName {
            get {
                return ResourceManager.GetString("RestoreDataGrid_Header_UserName", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Explanation_Folder {
            get {
                return ResourceManager.GetString("RestoreDialog_Explanation_Folder", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Button {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Button", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Header {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Header", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_NotEnoughDiskSpace {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_NotEnoughDiskSpace", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_NotEnoughDiskSpace_Title {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_NotEnoughDiskSpace_Title", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Status_All {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Status_All", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Status_FoldersOnly {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Status_FoldersOnly", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Status_None {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Status_None", resourceCulture);
            }
        }
        
        public static string RestoreDialog_SelectFiles_Status_Selected {
            get {
                return ResourceManager.GetString("RestoreDialog_SelectFiles_Status_Selected", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_CreationDate {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_CreationDate", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Explanation {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Explanation", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Explanation1 {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Explanation1", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Explanation2 {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Explanation2", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Header {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Header", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_SelectedFiles {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_SelectedFiles", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_SelectedFiles_Template {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_SelectedFiles_Template", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Source {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Source", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Source_Template {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Source_Template", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Summary_Target {
            get {
                return ResourceManager.GetString("RestoreDialog_Summary_Target", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Target_BrowseForFolder {
            get {
                return ResourceManager.GetString("RestoreDialog_Target_BrowseForFolder", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Target_DriveInfo_Template {
            get {
                return ResourceManager.GetString("RestoreDialog_Target_DriveInfo_Template", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Target_FolderWillBeCreated {
            get {
                return ResourceManager.GetString("RestoreDialog_Target_FolderWillBeCreated", resourceCulture);
            }
        }
        
        public static string RestoreDialog_Title {
            get {
                return ResourceManager.GetString("RestoreDialog_Title", resourceCulture);
            }
        }
        
        public static string Resume_Continuing {
            get {
                return ResourceManager.GetString("Resume_Continuing", resourceCulture);
            }
        }
        
        public static string Resume_NotOnMeteredConnection {
            get {
                return ResourceManager.GetString("Resume_NotOnMeteredConnection", resourceCulture);
            }
        }
        
        public static string Resume_PausedOnBattery {
            get {
                return ResourceManager.GetString("Resume_PausedOnBattery", resourceCulture);
            }
        }
        
        public static string Retention_Days {
            get {
                return ResourceManager.GetString("Retention_Days", resourceCulture);
            }
        }
        
        public static string Retention_KeepAll {
            get {
                return ResourceManager.GetString("Retention_KeepAll", resourceCulture);
            }
        }
        
        public static string Retention_StorageLimited {
            get {
                return ResourceManager.GetString("Retention_StorageLimited", resourceCulture);
            }
        }
        
        public static string Run_WrongVolume_Msg {
            get {
                return ResourceManager.GetString("Run_WrongVolume_Msg", resourceCulture);
            }
        }
        
        public static string Run_WrongVolume_Title {
            get {
                return ResourceManager.GetString("Run_WrongVolume_Title", resourceCulture);
            }
        }
        
        public static string RunConflict_AlreadyRunning {
            get {
                return ResourceManager.GetString("RunConflict_AlreadyRunning", resourceCulture);
            }
        }
        
        public static string SaveOnly_Schedule_Text_Backup {
            get {
                return ResourceManager.GetString("SaveOnly_Schedule_Text_Backup", resourceCulture);
            }
        }
        
        public static string SaveOnly_Schedule_Text_Sync {
            get {
                return ResourceManager.GetString("SaveOnly_Schedule_Text_Sync", resourceCulture);
            }
        }
        
        public static string SaveOnly_Schedule_Title {
            get {
                return ResourceManager.GetString("SaveOnly_Schedule_Title", resourceCulture);
            }
        }
        
        public static string Schedule_Card_Off {
            get {
                return ResourceManager.GetString("Schedule_Card_Off", resourceCulture);
            }
        }
        
        public static string Schedule_Card_On {
            get {
                return ResourceManager.GetString("Schedule_Card_On", resourceCulture);
            }
        }
        
        public static string Schedule_Card_OnNext {
            get {
                return ResourceManager.GetString("Schedule_Card_OnNext", resourceCulture);
            }
        }
        
        public static string Scheduling_MissingTargetFolder_Log {
            get {
                return ResourceManager.GetString("Scheduling_MissingTargetFolder_Log", resourceCulture);
            }
        }
        
        public static string Scheduling_MissingTargetFolder_Text {
            get {
                return ResourceManager.GetString("Scheduling_MissingTargetFolder_Text", resourceCulture);
            }
        }
        
        public static string Scheduling_MissingTargetFolder_Title {
            get {
                return ResourceManager.GetString("Scheduling_MissingTargetFolder_Title", resourceCulture);
            }
        }
        
        public static string SchedulingDialog_Title {
            get {
                return ResourceManager.GetString("SchedulingDialog_Title", resourceCulture);
            }
        }
        
        public static string SchedulingDialog_Title_Sync {
            get {
                return ResourceManager.GetString("SchedulingDialog_Title_Sync", resourceCulture);
            }
        }
        
        public static string SearchFiles_InformationalText {
            get {
                return ResourceManager.GetString("SearchFiles_InformationalText", resourceCulture);
            }
        }
        
        public static string SearchResults_Close {
            get {
                return ResourceManager.GetString("SearchResults_Close", resourceCulture);
            }
        }
        
        public static string SearchResults_Header_Folder {
            get {
                return ResourceManager.GetString("SearchResults_Header_Folder", resourceCulture);
            }
        }
        
        public static string SearchResults_Header_Modified {
            get {
                return ResourceManager.GetString("SearchResults_Header_Modified", resourceCulture);
            }
        }
    }
}
