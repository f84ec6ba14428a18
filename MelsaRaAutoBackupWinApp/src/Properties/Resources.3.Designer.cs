namespace MelsaRa.AutoBackup.WinApp.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {

        public static string Detail_Volume_Connected {
            get {
                return ResourceManager.GetString("Detail_Volume_Connected", resourceCulture);
            }
        }
        
        public static string Detail_Volume_NotConnected {
            get {
                return ResourceManager.GetString("Detail_Volume_NotConnected", resourceCulture);
            }
        }
        
        public static string Detail_Volume_NotYetKnown {
            get {
                return ResourceManager.GetString("Detail_Volume_NotYetKnown", resourceCulture);
            }
        }
        
        public static string Detail_Volume_Wrong {
            get {
                return ResourceManager.GetString("Detail_Volume_Wrong", resourceCulture);
            }
        }
        
        public static string DriveDeviceControl_Fixed {
            get {
                return ResourceManager.GetString("DriveDeviceControl_Fixed", resourceCulture);
            }
        }
        
        public static string DriveDeviceControl_Network {
            get {
                return ResourceManager.GetString("DriveDeviceControl_Network", resourceCulture);
            }
        }
        
        public static string DriveDeviceControl_Removable {
            get {
                return ResourceManager.GetString("DriveDeviceControl_Removable", resourceCulture);
            }
        }
        
        public static string DriveDeviceControl_Unknown {
            get {
                return ResourceManager.GetString("DriveDeviceControl_Unknown", resourceCulture);
            }
        }
        
        public static string EULA_Accept_Text {
            get {
                return ResourceManager.GetString("EULA_Accept_Text", resourceCulture);
            }
        }
        
        public static string EULA_Button_Accept {
            get {
                return ResourceManager.GetString("EULA_Button_Accept", resourceCulture);
            }
        }
        
        public static string EULA_Button_Deny {
            get {
                return ResourceManager.GetString("EULA_Button_Deny", resourceCulture);
            }
        }
        
        public static string EULA_File {
            get {
                return ResourceManager.GetString("EULA_File", resourceCulture);
            }
        }
        
        public static string EULA_Info {
            get {
                return ResourceManager.GetString("EULA_Info", resourceCulture);
            }
        }
        
        public static string EULA_Title {
            get {
                return ResourceManager.GetString("EULA_Title", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_AddFolder_ToolTip {
            get {
                return ResourceManager.GetString("ExcludedFolders_AddFolder_ToolTip", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_AddPath {
            get {
                return ResourceManager.GetString("ExcludedFolders_AddPath", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_PathBox_ToolTip {
            get {
                return ResourceManager.GetString("ExcludedFolders_PathBox_ToolTip", resourceCulture);
            }
        }
        
        public static string Report_Outcome_WithWarnings {
            get {
                return ResourceManager.GetString("Report_Outcome_WithWarnings", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Backup_FinishedWithWarnings {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Backup_FinishedWithWarnings", resourceCulture);
            }
        }
        
        public static string ProgressDialog_Header_Sync_FinishedWithWarnings {
            get {
                return ResourceManager.GetString("ProgressDialog_Header_Sync_FinishedWithWarnings", resourceCulture);
            }
        }
        
        public static string Issue_SourceSkipped_Title {
            get {
                return ResourceManager.GetString("Issue_SourceSkipped_Title", resourceCulture);
            }
        }
        
        public static string Issue_SourceSkipped_Detail {
            get {
                return ResourceManager.GetString("Issue_SourceSkipped_Detail", resourceCulture);
            }
        }
        
        public static string Agent_Notify_SourceSkipped {
            get {
                return ResourceManager.GetString("Agent_Notify_SourceSkipped", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Edit_ToolTip {
            get {
                return ResourceManager.GetString("ExcludedFolders_Edit_ToolTip", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Info {
            get {
                return ResourceManager.GetString("ExcludedFolders_Info", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Remove_ToolTip {
            get {
                return ResourceManager.GetString("ExcludedFolders_Remove_ToolTip", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Reset {
            get {
                return ResourceManager.GetString("ExcludedFolders_Reset", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Reset_Msg {
            get {
                return ResourceManager.GetString("ExcludedFolders_Reset_Msg", resourceCulture);
            }
        }
        
        public static string ExcludedFolders_Reset_Title {
            get {
                return ResourceManager.GetString("ExcludedFolders_Reset_Title", resourceCulture);
            }
        }
        
        public static string ExcludedFoldersDataGrid_Header_Folder {
            get {
                return ResourceManager.GetString("ExcludedFoldersDataGrid_Header_Folder", resourceCulture);
            }
        }
        
        public static string Exit_Confirm_Message {
            get {
                return ResourceManager.GetString("Exit_Confirm_Message", resourceCulture);
            }
        }
        
        public static string Exit_RunInProgress_Confirm {
            get {
                return ResourceManager.GetString("Exit_RunInProgress_Confirm", resourceCulture);
            }
        }
        
        public static string Exit_RunInProgress_NotStopped {
            get {
                return ResourceManager.GetString("Exit_RunInProgress_NotStopped", resourceCulture);
            }
        }
        
        public static string Exit_Confirm_Title {
            get {
                return ResourceManager.GetString("Exit_Confirm_Title", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_AllFiles {
            get {
                return ResourceManager.GetString("FileGroup_Type_AllFiles", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_AllFiles_Summary {
            get {
                return ResourceManager.GetString("FileGroup_Type_AllFiles_Summary", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Music {
            get {
                return ResourceManager.GetString("FileGroup_Type_Music", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Music_Summary {
            get {
                return ResourceManager.GetString("FileGroup_Type_Music_Summary", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Office {
            get {
                return ResourceManager.GetString("FileGroup_Type_Office", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Office_Summary {
            get {
                return ResourceManager.GetString("FileGroup_Type_Office_Summary", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Photo {
            get {
                return ResourceManager.GetString("FileGroup_Type_Photo", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Photo_Summary {
            get {
                return ResourceManager.GetString("FileGroup_Type_Photo_Summary", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_PhotoRaw {
            get {
                return ResourceManager.GetString("FileGroup_Type_PhotoRaw", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Pictures {
            get {
                return ResourceManager.GetString("FileGroup_Type_Pictures", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Video {
            get {
                return ResourceManager.GetString("FileGroup_Type_Video", resourceCulture);
            }
        }
        
        public static string FileGroup_Type_Video_Summary {
            get {
                return ResourceManager.GetString("FileGroup_Type_Video_Summary", resourceCulture);
            }
        }
        
        public static string FileGroupDataGrid_Header_FileExtensions {
            get {
                return ResourceManager.GetString("FileGroupDataGrid_Header_FileExtensions", resourceCulture);
            }
        }
        
        public static string FileGroupDataGrid_Header_Filter {
            get {
                return ResourceManager.GetString("FileGroupDataGrid_Header_Filter", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_FileExtensions {
            get {
                return ResourceManager.GetString("FileGroupDialog_FileExtensions", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_FileExtensions_Desc {
            get {
                return ResourceManager.GetString("FileGroupDialog_FileExtensions_Desc", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_Name {
            get {
                return ResourceManager.GetString("FileGroupDialog_Name", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_Name_ReadOnly {
            get {
                return ResourceManager.GetString("FileGroupDialog_Name_ReadOnly", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_Title_Add {
            get {
                return ResourceManager.GetString("FileGroupDialog_Title_Add", resourceCulture);
            }
        }
        
        public static string FileGroupDialog_Title_Edit {
            get {
                return ResourceManager.GetString("FileGroupDialog_Title_Edit", resourceCulture);
            }
        }
        
        public static string FileGroups_Add_ToolTip {
            get {
                return ResourceManager.GetString("FileGroups_Add_ToolTip", resourceCulture);
            }
        }
        
        public static string FileGroups_Edit_ToolTip {
            get {
                return ResourceManager.GetString("FileGroups_Edit_ToolTip", resourceCulture);
            }
        }
        
        public static string FileGroups_Info {
            get {
                return ResourceManager.GetString("FileGroups_Info", resourceCulture);
            }
        }
        
        public static string FileGroups_Remove_ToolTip {
            get {
                return ResourceManager.GetString("FileGroups_Remove_ToolTip", resourceCulture);
            }
        }
        
        public static string FileGroups_Reset {
            get {
                return ResourceManager.GetString("FileGroups_Reset", resourceCulture);
            }
        }
        
        public static string FileGroups_Reset_Msg {
            get {
                return ResourceManager.GetString("FileGroups_Reset_Msg", resourceCulture);
            }
        }
        
        public static string FileGroups_Reset_Title {
            get {
                return ResourceManager.GetString("FileGroups_Reset_Title", resourceCulture);
            }
        }
        
        public static string FileGroupType_All {
            get {
                return ResourceManager.GetString("FileGroupType_All", resourceCulture);
            }
        }
        
        public static string FileGroupType_Selected {
            get {
                return ResourceManager.GetString("FileGroupType_Selected", resourceCulture);
            }
        }
        
        public static string FileTreeDialog_GoParentFolder {
            get {
                return ResourceManager.GetString("FileTreeDialog_GoParentFolder", resourceCulture);
            }
        }
        
        public static string FileType_Apps {
            get {
                return ResourceManager.GetString("FileType_Apps", resourceCulture);
            }
        }
        
        public static string FileType_Docs {
            get {
                return ResourceManager.GetString("FileType_Docs", resourceCulture);
            }
        }
        
        public static string FileType_MusicAndAudio {
            get {
                return ResourceManager.GetString("FileType_MusicAndAudio", resourceCulture);
            }
        }
        
        public static string FileType_Others {
            get {
                return ResourceManager.GetString("FileType_Others", resourceCulture);
            }
        }
        
        public static string FileType_PhotosAndVideos {
            get {
                return ResourceManager.GetString("FileType_PhotosAndVideos", resourceCulture);
            }
        }
        
        public static string FileType_System {
            get {
                return ResourceManager.GetString("FileType_System", resourceCulture);
            }
        }
        
        public static string FindBackups_MsgBox_NoBackupsFound {
            get {
                return ResourceManager.GetString("FindBackups_MsgBox_NoBackupsFound", resourceCulture);
            }
        }
        
        public static string FindBackups_MsgBox_NoBackupsFound_Title {
            get {
                return ResourceManager.GetString("FindBackups_MsgBox_NoBackupsFound_Title", resourceCulture);
            }
        }
        
        public static string General_Category {
            get {
                return ResourceManager.GetString("General_Category", resourceCulture);
            }
        }
        
        public static string General_Comment {
            get {
                return ResourceManager.GetString("General_Comment", resourceCulture);
            }
        }
        
        public static string General_Description {
            get {
                return ResourceManager.GetString("General_Description", resourceCulture);
            }
        }
        
        public static string General_Enabled {
            get {
                return ResourceManager.GetString("General_Enabled", resourceCulture);
            }
        }
        
        public static string General_FileGroupType {
            get {
                return ResourceManager.GetString("General_FileGroupType", resourceCulture);
            }
        }
        
        public static string General_LastModified {
            get {
                return ResourceManager.GetString("General_LastModified", resourceCulture);
            }
        }
        
        public static string General_LastRun {
            get {
                return ResourceManager.GetString("General_LastRun", resourceCulture);
            }
        }
        
        public static string General_Source {
            get {
                return ResourceManager.GetString("General_Source", resourceCulture);
            }
        }
        
        public static string General_Target {
            get {
                return ResourceManager.GetString("General_Target", resourceCulture);
            }
        }
        
        public static string General_TimeStamp {
            get {
                return ResourceManager.GetString("General_TimeStamp", resourceCulture);
            }
        }
        
        public static string Home_Action_BackUpAgain {
            get {
                return ResourceManager.GetString("Home_Action_BackUpAgain", resourceCulture);
            }
        }
        
        public static string Home_Action_CatchUp {
            get {
                return ResourceManager.GetString("Home_Action_CatchUp", resourceCulture);
            }
        }
        
        public static string Home_Action_Change {
            get {
                return ResourceManager.GetString("Home_Action_Change", resourceCulture);
            }
        }
        
        public static string Home_Action_CreateBackup {
            get {
                return ResourceManager.GetString("Home_Action_CreateBackup", resourceCulture);
            }
        }
        
        public static string Home_Action_CreateCustom {
            get {
                return ResourceManager.GetString("Home_Action_CreateCustom", resourceCulture);
            }
        }
        
        public static string Home_Action_CreateSync {
            get {
                return ResourceManager.GetString("Home_Action_CreateSync", resourceCulture);
            }
        }
        
        public static string Home_Action_Restore {
            get {
                return ResourceManager.GetString("Home_Action_Restore", resourceCulture);
            }
        }
        
        public static string Home_Action_SyncAgain {
            get {
                return ResourceManager.GetString("Home_Action_SyncAgain", resourceCulture);
            }
        }
        
        public static string Home_AllPairs_Title {
            get {
                return ResourceManager.GetString("Home_AllPairs_Title", resourceCulture);
            }
        }
        
        public static string Home_Attention {
            get {
                return ResourceManager.GetString("Home_Attention", resourceCulture);
            }
        }
        
        public static string Home_AutoProtection {
            get {
                return ResourceManager.GetString("Home_AutoProtection", resourceCulture);
            }
        }
        
        public static string Home_Background_ChangeAction {
            get {
                return ResourceManager.GetString("Home_Background_ChangeAction", resourceCulture);
            }
        }
        
        public static string Home_Backup_Check1 {
            get {
                return ResourceManager.GetString("Home_Backup_Check1", resourceCulture);
            }
        }
        
        public static string Home_Backup_Check2 {
            get {
                return ResourceManager.GetString("Home_Backup_Check2", resourceCulture);
            }
        }
        
        public static string Home_Backup_Check3 {
            get {
                return ResourceManager.GetString("Home_Backup_Check3", resourceCulture);
            }
        }
        
        public static string Home_BackUpAll {
            get {
                return ResourceManager.GetString("Home_BackUpAll", resourceCulture);
            }
        }
        
        public static string Home_Card_NothingToProtect {
            get {
                return ResourceManager.GetString("Home_Card_NothingToProtect", resourceCulture);
            }
        }
        
        public static string Home_Card_ToProtect {
            get {
                return ResourceManager.GetString("Home_Card_ToProtect", resourceCulture);
            }
        }
        
        public static string Home_CloudBackup_Check1 {
            get {
                return ResourceManager.GetString("Home_CloudBackup_Check1", resourceCulture);
            }
        }
        
        public static string Home_CloudBackup_Check2 {
            get {
                return ResourceManager.GetString("Home_CloudBackup_Check2", resourceCulture);
            }
        }
        
        public static string Home_CloudBackup_Check3 {
            get {
                return ResourceManager.GetString("Home_CloudBackup_Check3", resourceCulture);
            }
        }
        
        public static string Home_CreateBackup_Desc {
            get {
                return ResourceManager.GetString("Home_CreateBackup_Desc", resourceCulture);
            }
        }
        
        public static string Home_CreateBackup_Title {
            get {
                return ResourceManager.GetString("Home_CreateBackup_Title", resourceCulture);
            }
        }
        
        public static string Home_CreateCustom_Desc {
            get {
                return ResourceManager.GetString("Home_CreateCustom_Desc", resourceCulture);
            }
        }
        
        public static string Home_CreateSync_Desc {
            get {
                return ResourceManager.GetString("Home_CreateSync_Desc", resourceCulture);
            }
        }
        
        public static string Home_CreateSync_Title {
            get {
                return ResourceManager.GetString("Home_CreateSync_Title", resourceCulture);
            }
        }
        
        public static string Home_CustomBackup_Desc {
            get {
                return ResourceManager.GetString("Home_CustomBackup_Desc", resourceCulture);
            }
        }
        
        public static string Home_CustomBackup_Title {
            get {
                return ResourceManager.GetString("Home_CustomBackup_Title", resourceCulture);
            }
        }
        
        public static string Home_CustomSync_Desc {
            get {
                return ResourceManager.GetString("Home_CustomSync_Desc", resourceCulture);
            }
        }
        
        public static string Home_CustomSync_Title {
            get {
                return ResourceManager.GetString("Home_CustomSync_Title", resourceCulture);
            }
        }
        
        public static string Home_GetStarted {
            get {
                return ResourceManager.GetString("Home_GetStarted", resourceCulture);
            }
        }
        
        public static string Home_Headline {
            get {
                return ResourceManager.GetString("Home_Headline", resourceCulture);
            }
        }
        
        public static string Home_Intro {
            get {
                return ResourceManager.GetString("Home_Intro", resourceCulture);
            }
        }
        
        public static string Home_Intro_Protected {
            get {
                return ResourceManager.GetString("Home_Intro_Protected", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Autostart_NoTray {
            get {
                return ResourceManager.GetString("Home_MyFiles_Autostart_NoTray", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Autostart_Off {
            get {
                return ResourceManager.GetString("Home_MyFiles_Autostart_Off", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Check1 {
            get {
                return ResourceManager.GetString("Home_MyFiles_Check1", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Check2 {
            get {
                return ResourceManager.GetString("Home_MyFiles_Check2", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Check3 {
            get {
                return ResourceManager.GetString("Home_MyFiles_Check3", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Delete {
            get {
                return ResourceManager.GetString("Home_MyFiles_Delete", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Delete_Confirm {
            get {
                return ResourceManager.GetString("Home_MyFiles_Delete_Confirm", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Delete_Title {
            get {
                return ResourceManager.GetString("Home_MyFiles_Delete_Title", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Desc {
            get {
                return ResourceManager.GetString("Home_MyFiles_Desc", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_LastBackup {
            get {
                return ResourceManager.GetString("Home_MyFiles_LastBackup", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_NotRunYet {
            get {
                return ResourceManager.GetString("Home_MyFiles_NotRunYet", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_ProgramLocation_Volatile {
            get {
                return ResourceManager.GetString("Home_MyFiles_ProgramLocation_Volatile", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Protected {
            get {
                return ResourceManager.GetString("Home_MyFiles_Protected", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Ready {
            get {
                return ResourceManager.GetString("Home_MyFiles_Ready", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_SetName {
            get {
                return ResourceManager.GetString("Home_MyFiles_SetName", resourceCulture);
            }
        }
        
        public static string Home_MyFiles_Title {
            get {
                return ResourceManager.GetString("Home_MyFiles_Title", resourceCulture);
            }
        }
        
        public static string Home_OpenExisting_Short {
            get {
                return ResourceManager.GetString("Home_OpenExisting_Short", resourceCulture);
            }
        }
        
        public static string Home_RestoreExisting {
            get {
                return ResourceManager.GetString("Home_RestoreExisting", resourceCulture);
            }
        }
        
        public static string Home_RestoreExisting_Desc {
            get {
                return ResourceManager.GetString("Home_RestoreExisting_Desc", resourceCulture);
            }
        }
        
        public static string Home_RestoreExisting_Tooltip {
            get {
                return ResourceManager.GetString("Home_RestoreExisting_Tooltip", resourceCulture);
            }
        }
        
        public static string Home_Sum_Backups {
            get {
                return ResourceManager.GetString("Home_Sum_Backups", resourceCulture);
            }
        }
        
        public static string Home_Sum_Files {
            get {
                return ResourceManager.GetString("Home_Sum_Files", resourceCulture);
            }
        }
        
        public static string Home_Sum_LastLabel {
            get {
                return ResourceManager.GetString("Home_Sum_LastLabel", resourceCulture);
            }
        }
        
        public static string Home_Sum_NextLabel {
            get {
                return ResourceManager.GetString("Home_Sum_NextLabel", resourceCulture);
            }
        }
        
        public static string Home_Sum_Syncs {
            get {
                return ResourceManager.GetString("Home_Sum_Syncs", resourceCulture);
            }
        }
        
        public static string Home_Sync_Check1 {
            get {
                return ResourceManager.GetString("Home_Sync_Check1", resourceCulture);
            }
        }
        
        public static string Home_Sync_Check2 {
            get {
                return ResourceManager.GetString("Home_Sync_Check2", resourceCulture);
            }
        }
        
        public static string Home_Workflows_Heading {
            get {
                return ResourceManager.GetString("Home_Workflows_Heading", resourceCulture);
            }
        }
        
        public static string Hub_Delete_Sub {
            get {
                return ResourceManager.GetString("Hub_Delete_Sub", resourceCulture);
            }
        }
        
        public static string Hub_Delete_Title {
            get {
                return ResourceManager.GetString("Hub_Delete_Title", resourceCulture);
            }
        }
        
        public static string Hub_Edit_Sub {
            get {
                return ResourceManager.GetString("Hub_Edit_Sub", resourceCulture);
            }
        }
        
        public static string Hub_Edit_Title {
            get {
                return ResourceManager.GetString("Hub_Edit_Title", resourceCulture);
            }
        }
        
        public static string Hub_Restore_Sub {
            get {
                return ResourceManager.GetString("Hub_Restore_Sub", resourceCulture);
            }
        }
        
        public static string Hub_Restore_Title {
            get {
                return ResourceManager.GetString("Hub_Restore_Title", resourceCulture);
            }
        }
        
        public static string Hub_Schedule_Sub {
            get {
                return ResourceManager.GetString("Hub_Schedule_Sub", resourceCulture);
            }
        }
        
        public static string Hub_Schedule_Title {
            get {
                return ResourceManager.GetString("Hub_Schedule_Title", resourceCulture);
            }
        }
        
        public static string Hub_Synchronize_Sub {
            get {
                return ResourceManager.GetString("Hub_Synchronize_Sub", resourceCulture);
            }
        }
        
        public static string Hub_Synchronize_Title {
            get {
                return ResourceManager.GetString("Hub_Synchronize_Title", resourceCulture);
            }
        }
        
        public static string Hub_Toggle_Sub {
            get {
                return ResourceManager.GetString("Hub_Toggle_Sub", resourceCulture);
            }
        }
        
        public static string Hub_ToggleDisable_Title {
            get {
                return ResourceManager.GetString("Hub_ToggleDisable_Title", resourceCulture);
            }
        }
        
        public static string Hub_ToggleEnable_Title {
            get {
                return ResourceManager.GetString("Hub_ToggleEnable_Title", resourceCulture);
            }
        }
        
        public static string Interrupted_Battery_Detail {
            get {
                return ResourceManager.GetString("Interrupted_Battery_Detail", resourceCulture);
            }
        }
        
        public static string Interrupted_Battery_Headline {
            get {
                return ResourceManager.GetString("Interrupted_Battery_Headline", resourceCulture);
            }
        }
        
        public static string Interrupted_Battery_Hint {
            get {
                return ResourceManager.GetString("Interrupted_Battery_Hint", resourceCulture);
            }
        }
        
        public static string Interrupted_Continue {
            get {
                return ResourceManager.GetString("Interrupted_Continue", resourceCulture);
            }
        }
        
        public static string Interrupted_ContinueAnyway {
            get {
                return ResourceManager.GetString("Interrupted_ContinueAnyway", resourceCulture);
            }
        }
        
        public static string Interrupted_Drive_Detail {
            get {
                return ResourceManager.GetString("Interrupted_Drive_Detail", resourceCulture);
            }
        }
        
        public static string Interrupted_Drive_Headline {
            get {
                return ResourceManager.GetString("Interrupted_Drive_Headline", resourceCulture);
            }
        }
        
        public static string Interrupted_Drive_Hint {
            get {
                return ResourceManager.GetString("Interrupted_Drive_Hint", resourceCulture);
            }
        }
        
        public static string Interrupted_Drive_Waiting {
            get {
                return ResourceManager.GetString("Interrupted_Drive_Waiting", resourceCulture);
            }
        }
        
        public static string Interrupted_Metered_Detail {
            get {
                return ResourceManager.GetString("Interrupted_Metered_Detail", resourceCulture);
            }
        }
        
        public static string Interrupted_Metered_Headline {
            get {
                return ResourceManager.GetString("Interrupted_Metered_Headline", resourceCulture);
            }
        }
        
        public static string Interrupted_Metered_Hint {
            get {
                return ResourceManager.GetString("Interrupted_Metered_Hint", resourceCulture);
            }
        }
    }
}
