#pragma warning disable 1591

namespace MelsaRa.AutoBackup.WinApp.Properties {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Von der StronglyTypedResourceBuilder-Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    public partial class Resources {
        public static string SearchResults_Header_Name {
            get {
                return ResourceManager.GetString("SearchResults_Header_Name", resourceCulture);
            }
        }
        public static string SearchResults_Header_Pair {
            get {
                return ResourceManager.GetString("SearchResults_Header_Pair", resourceCulture);
            }
        }
        public static string SearchResults_Header_Size {
            get {
                return ResourceManager.GetString("SearchResults_Header_Size", resourceCulture);
            }
        }
        public static string SearchResults_Hint {
            get {
                return ResourceManager.GetString("SearchResults_Hint", resourceCulture);
            }
        }
        public static string SearchResults_LimitReached {
            get {
                return ResourceManager.GetString("SearchResults_LimitReached", resourceCulture);
            }
        }
        public static string SearchResults_OpenFile {
            get {
                return ResourceManager.GetString("SearchResults_OpenFile", resourceCulture);
            }
        }
        public static string SearchResults_OpenFile_Error {
            get {
                return ResourceManager.GetString("SearchResults_OpenFile_Error", resourceCulture);
            }
        }
        public static string SearchResults_OpenFolder {
            get {
                return ResourceManager.GetString("SearchResults_OpenFolder", resourceCulture);
            }
        }
        public static string SearchResults_SaveCopy {
            get {
                return ResourceManager.GetString("SearchResults_SaveCopy", resourceCulture);
            }
        }
        public static string SearchResults_SaveCopy_Error {
            get {
                return ResourceManager.GetString("SearchResults_SaveCopy_Error", resourceCulture);
            }
        }
        public static string SearchResults_Searching {
            get {
                return ResourceManager.GetString("SearchResults_Searching", resourceCulture);
            }
        }
        public static string SearchResults_Skipped_Locked {
            get {
                return ResourceManager.GetString("SearchResults_Skipped_Locked", resourceCulture);
            }
        }
        public static string SearchResults_Skipped_Offline {
            get {
                return ResourceManager.GetString("SearchResults_Skipped_Offline", resourceCulture);
            }
        }
        public static string SearchResults_Skipped_Unreachable {
            get {
                return ResourceManager.GetString("SearchResults_Skipped_Unreachable", resourceCulture);
            }
        }
        public static string SearchResults_Summary_Many {
            get {
                return ResourceManager.GetString("SearchResults_Summary_Many", resourceCulture);
            }
        }
        public static string SearchResults_Summary_None {
            get {
                return ResourceManager.GetString("SearchResults_Summary_None", resourceCulture);
            }
        }
        public static string SearchResults_Summary_NoneSearched {
            get {
                return ResourceManager.GetString("SearchResults_Summary_NoneSearched", resourceCulture);
            }
        }
        public static string SearchResults_Summary_One {
            get {
                return ResourceManager.GetString("SearchResults_Summary_One", resourceCulture);
            }
        }
        public static string SearchResults_Title {
            get {
                return ResourceManager.GetString("SearchResults_Title", resourceCulture);
            }
        }
        public static string SearchResults_Unlock {
            get {
                return ResourceManager.GetString("SearchResults_Unlock", resourceCulture);
            }
        }
        public static string SearchResults_VaultNoLongerOpen {
            get {
                return ResourceManager.GetString("SearchResults_VaultNoLongerOpen", resourceCulture);
            }
        }
        public static string SelectDrive_PathToAddToDevice_Backup {
            get {
                return ResourceManager.GetString("SelectDrive_PathToAddToDevice_Backup", resourceCulture);
            }
        }
        public static string SelectDrive_PathToAddToDevice_Restore {
            get {
                return ResourceManager.GetString("SelectDrive_PathToAddToDevice_Restore", resourceCulture);
            }
        }
        public static string SelectDrive_PathToAddToDevice_Sync {
            get {
                return ResourceManager.GetString("SelectDrive_PathToAddToDevice_Sync", resourceCulture);
            }
        }
        public static string SelectDriveDevice_ShowFittingDrives_Backup {
            get {
                return ResourceManager.GetString("SelectDriveDevice_ShowFittingDrives_Backup", resourceCulture);
            }
        }
        public static string SelectDriveDevice_ShowFittingDrives_Restore {
            get {
                return ResourceManager.GetString("SelectDriveDevice_ShowFittingDrives_Restore", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_EnoughSpace_Heading {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_EnoughSpace_Heading", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Header_AvailableFreeSpace {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Header_AvailableFreeSpace", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Header_DriveType {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Header_DriveType", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Header_Name {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Header_Name", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Header_Recommendation {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Header_Recommendation", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Header_VolumeLabel {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Header_VolumeLabel", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_Heading {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_Heading", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_NoSuitableDrive {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_NoSuitableDrive", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_RecommendationType_NotEnoughFreeSpace {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_RecommendationType_NotEnoughFreeSpace", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_RecommendationType_SamePartition {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_RecommendationType_SamePartition", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_RecommendationType_Suitable {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_RecommendationType_Suitable", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_RecommendationType_SuitableAndRecommended {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_RecommendationType_SuitableAndRecommended", resourceCulture);
            }
        }
        public static string SelectDriveDeviceControl_ShowRecommendedOnly {
            get {
                return ResourceManager.GetString("SelectDriveDeviceControl_ShowRecommendedOnly", resourceCulture);
            }
        }
        public static string SelectFiles_AllFiles {
            get {
                return ResourceManager.GetString("SelectFiles_AllFiles", resourceCulture);
            }
        }
        public static string SelectFiles_OnlySelectedFiles {
            get {
                return ResourceManager.GetString("SelectFiles_OnlySelectedFiles", resourceCulture);
            }
        }
        public static string SelectFiles_Status {
            get {
                return ResourceManager.GetString("SelectFiles_Status", resourceCulture);
            }
        }
        public static string SelectFilesControl_Header_FileCountTotal {
            get {
                return ResourceManager.GetString("SelectFilesControl_Header_FileCountTotal", resourceCulture);
            }
        }
        public static string SelectFilesControl_Source_GeneralHeader {
            get {
                return ResourceManager.GetString("SelectFilesControl_Source_GeneralHeader", resourceCulture);
            }
        }
        public static string Settings_Autostart_AdminRequired {
            get {
                return ResourceManager.GetString("Settings_Autostart_AdminRequired", resourceCulture);
            }
        }
        public static string Settings_Autostart_AllUsersNeedsProgramFiles {
            get {
                return ResourceManager.GetString("Settings_Autostart_AllUsersNeedsProgramFiles", resourceCulture);
            }
        }
        public static string Settings_Autostart_AnnounceStartupRun {
            get {
                return ResourceManager.GetString("Settings_Autostart_AnnounceStartupRun", resourceCulture);
            }
        }
        public static string Settings_Autostart_AnnounceStartupRun_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_AnnounceStartupRun_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_ApplyFailed {
            get {
                return ResourceManager.GetString("Settings_Autostart_ApplyFailed", resourceCulture);
            }
        }
        public static string Settings_Autostart_IdleThreshold {
            get {
                return ResourceManager.GetString("Settings_Autostart_IdleThreshold", resourceCulture);
            }
        }
        public static string Settings_Autostart_IdleThreshold_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_IdleThreshold_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_Minutes_Format {
            get {
                return ResourceManager.GetString("Settings_Autostart_Minutes_Format", resourceCulture);
            }
        }
        public static string Settings_Autostart_Mode {
            get {
                return ResourceManager.GetString("Settings_Autostart_Mode", resourceCulture);
            }
        }
        public static string Settings_Autostart_Mode_AllUsers {
            get {
                return ResourceManager.GetString("Settings_Autostart_Mode_AllUsers", resourceCulture);
            }
        }
        public static string Settings_Autostart_Mode_CurrentUser {
            get {
                return ResourceManager.GetString("Settings_Autostart_Mode_CurrentUser", resourceCulture);
            }
        }
        public static string Settings_Autostart_Mode_Disabled {
            get {
                return ResourceManager.GetString("Settings_Autostart_Mode_Disabled", resourceCulture);
            }
        }
        public static string Settings_Autostart_Mode_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_Mode_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_OneMinute {
            get {
                return ResourceManager.GetString("Settings_Autostart_OneMinute", resourceCulture);
            }
        }
        public static string Settings_Autostart_PreventSleep {
            get {
                return ResourceManager.GetString("Settings_Autostart_PreventSleep", resourceCulture);
            }
        }
        public static string Settings_Autostart_PreventSleep_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_PreventSleep_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_RestartAsAdmin {
            get {
                return ResourceManager.GetString("Settings_Autostart_RestartAsAdmin", resourceCulture);
            }
        }
        public static string Settings_Autostart_RunOnBattery {
            get {
                return ResourceManager.GetString("Settings_Autostart_RunOnBattery", resourceCulture);
            }
        }
        public static string Settings_Autostart_RunOnBattery_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_RunOnBattery_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_RunOnlyWhenIdle {
            get {
                return ResourceManager.GetString("Settings_Autostart_RunOnlyWhenIdle", resourceCulture);
            }
        }
        public static string Settings_Autostart_RunOnlyWhenIdle_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_RunOnlyWhenIdle_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_StartupDelay {
            get {
                return ResourceManager.GetString("Settings_Autostart_StartupDelay", resourceCulture);
            }
        }
        public static string Settings_Autostart_StartupDelay_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_StartupDelay_Info", resourceCulture);
            }
        }
        public static string Settings_Autostart_StartupDelay_None {
            get {
                return ResourceManager.GetString("Settings_Autostart_StartupDelay_None", resourceCulture);
            }
        }
        public static string Settings_Autostart_Status_NoAutostart {
            get {
                return ResourceManager.GetString("Settings_Autostart_Status_NoAutostart", resourceCulture);
            }
        }
        public static string Settings_Autostart_Status_NoSchedule {
            get {
                return ResourceManager.GetString("Settings_Autostart_Status_NoSchedule", resourceCulture);
            }
        }
        public static string Settings_Autostart_Status_NoTray {
            get {
                return ResourceManager.GetString("Settings_Autostart_Status_NoTray", resourceCulture);
            }
        }
        public static string Settings_Autostart_Status_Protected {
            get {
                return ResourceManager.GetString("Settings_Autostart_Status_Protected", resourceCulture);
            }
        }
        public static string Settings_Autostart_StayInTray {
            get {
                return ResourceManager.GetString("Settings_Autostart_StayInTray", resourceCulture);
            }
        }
        public static string Settings_Autostart_StayInTray_Info {
            get {
                return ResourceManager.GetString("Settings_Autostart_StayInTray_Info", resourceCulture);
            }
        }
        public static string Settings_AutostartWithWindows {
            get {
                return ResourceManager.GetString("Settings_AutostartWithWindows", resourceCulture);
            }
        }
        public static string Settings_CopyHiddenFiles {
            get {
                return ResourceManager.GetString("Settings_CopyHiddenFiles", resourceCulture);
            }
        }
        public static string Settings_CopyHiddenFiles_Info {
            get {
                return ResourceManager.GetString("Settings_CopyHiddenFiles_Info", resourceCulture);
            }
        }
        public static string Settings_CopySystemFiles {
            get {
                return ResourceManager.GetString("Settings_CopySystemFiles", resourceCulture);
            }
        }
        public static string Settings_CopySystemFiles_Info {
            get {
                return ResourceManager.GetString("Settings_CopySystemFiles_Info", resourceCulture);
            }
        }
        public static string Settings_CreateEmptyBackups {
            get {
                return ResourceManager.GetString("Settings_CreateEmptyBackups", resourceCulture);
            }
        }
        public static string Settings_CreateEmptyBackups_Info {
            get {
                return ResourceManager.GetString("Settings_CreateEmptyBackups_Info", resourceCulture);
            }
        }
        public static string Settings_CreateEmptyFolders {
            get {
                return ResourceManager.GetString("Settings_CreateEmptyFolders", resourceCulture);
            }
        }
        public static string Settings_CreateEmptyFolders_Info {
            get {
                return ResourceManager.GetString("Settings_CreateEmptyFolders_Info", resourceCulture);
            }
        }
        public static string Settings_CreateSubfolderForEachBackup {
            get {
                return ResourceManager.GetString("Settings_CreateSubfolderForEachBackup", resourceCulture);
            }
        }
        public static string Settings_CreateSubfolderForEachBackup_Info {
            get {
                return ResourceManager.GetString("Settings_CreateSubfolderForEachBackup_Info", resourceCulture);
            }
        }
        public static string Settings_EnableOneDriveCloudFolders {
            get {
                return ResourceManager.GetString("Settings_EnableOneDriveCloudFolders", resourceCulture);
            }
        }
        public static string Settings_EnableOneDriveCloudFolders_Info {
            get {
                return ResourceManager.GetString("Settings_EnableOneDriveCloudFolders_Info", resourceCulture);
            }
        }
        public static string Settings_EnableScheduling {
            get {
                return ResourceManager.GetString("Settings_EnableScheduling", resourceCulture);
            }
        }
        public static string Settings_FileSize_NotDefined {
            get {
                return ResourceManager.GetString("Settings_FileSize_NotDefined", resourceCulture);
            }
        }
        public static string Settings_Hide {
            get {
                return ResourceManager.GetString("Settings_Hide", resourceCulture);
            }
        }
        public static string Settings_IgnoreFreeSpaceOnTarget {
            get {
                return ResourceManager.GetString("Settings_IgnoreFreeSpaceOnTarget", resourceCulture);
            }
        }
        public static string Settings_IgnoreFreeSpaceOnTarget_Info {
            get {
                return ResourceManager.GetString("Settings_IgnoreFreeSpaceOnTarget_Info", resourceCulture);
            }
        }
        public static string Settings_Language_DisabledDuringRun {
            get {
                return ResourceManager.GetString("Settings_Language_DisabledDuringRun", resourceCulture);
            }
        }
        public static string Settings_Language_RestartPostponed {
            get {
                return ResourceManager.GetString("Settings_Language_RestartPostponed", resourceCulture);
            }
        }
        public static string Settings_LastRun_Never {
            get {
                return ResourceManager.GetString("Settings_LastRun_Never", resourceCulture);
            }
        }
        public static string Settings_LastRun_Template {
            get {
                return ResourceManager.GetString("Settings_LastRun_Template", resourceCulture);
            }
        }
        public static string Settings_Log_Clear {
            get {
                return ResourceManager.GetString("Settings_Log_Clear", resourceCulture);
            }
        }
        public static string Settings_Log_Clear_Message {
            get {
                return ResourceManager.GetString("Settings_Log_Clear_Message", resourceCulture);
            }
        }
        public static string Settings_Log_Clear_Title {
            get {
                return ResourceManager.GetString("Settings_Log_Clear_Title", resourceCulture);
            }
        }
        public static string Settings_MaxFileSize {
            get {
                return ResourceManager.GetString("Settings_MaxFileSize", resourceCulture);
            }
        }
        public static string Settings_MaxFileSizeCombo_Info {
            get {
                return ResourceManager.GetString("Settings_MaxFileSizeCombo_Info", resourceCulture);
            }
        }
        public static string Settings_MinFileSize {
            get {
                return ResourceManager.GetString("Settings_MinFileSize", resourceCulture);
            }
        }
        public static string Settings_MinFileSizeCombo_Info {
            get {
                return ResourceManager.GetString("Settings_MinFileSizeCombo_Info", resourceCulture);
            }
        }
        public static string Settings_NextRun_Monitoring {
            get {
                return ResourceManager.GetString("Settings_NextRun_Monitoring", resourceCulture);
            }
        }
        public static string Settings_NextRun_NotPlanned {
            get {
                return ResourceManager.GetString("Settings_NextRun_NotPlanned", resourceCulture);
            }
        }
        public static string Settings_NextRun_Template {
            get {
                return ResourceManager.GetString("Settings_NextRun_Template", resourceCulture);
            }
        }
        public static string Settings_Notifications_Always {
            get {
                return ResourceManager.GetString("Settings_Notifications_Always", resourceCulture);
            }
        }
        public static string Settings_Notifications_Announce {
            get {
                return ResourceManager.GetString("Settings_Notifications_Announce", resourceCulture);
            }
        }
        public static string Settings_Notifications_Announce_Info {
            get {
                return ResourceManager.GetString("Settings_Notifications_Announce_Info", resourceCulture);
            }
        }
        public static string Settings_Notifications_Info {
            get {
                return ResourceManager.GetString("Settings_Notifications_Info", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level_Everything {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level_Everything", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level_Info {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level_Info", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level_Nothing {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level_Nothing", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level_ProblemsOnly {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level_ProblemsOnly", resourceCulture);
            }
        }
        public static string Settings_Notifications_Level_RunsAndProblems {
            get {
                return ResourceManager.GetString("Settings_Notifications_Level_RunsAndProblems", resourceCulture);
            }
        }
        public static string Settings_OverwriteExistingFile {
            get {
                return ResourceManager.GetString("Settings_OverwriteExistingFile", resourceCulture);
            }
        }
        public static string Settings_OverwriteExistingFile_Info {
            get {
                return ResourceManager.GetString("Settings_OverwriteExistingFile_Info", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Current {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Current", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Desktop {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Desktop", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Desktop_Info {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Desktop_Info", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Info {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Info", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Move {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Move", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Move_Scheduled {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Move_Scheduled", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_StartMenu {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_StartMenu", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_StartMenu_Info {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_StartMenu_Info", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Status_Fine {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Status_Fine", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Status_Pending {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Status_Pending", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Status_Volatile {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Status_Volatile", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Uninstall {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Uninstall", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Uninstall_Button {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Uninstall_Button", resourceCulture);
            }
        }
        public static string Settings_ProgramLocation_Uninstall_Info {
            get {
                return ResourceManager.GetString("Settings_ProgramLocation_Uninstall_Info", resourceCulture);
            }
        }
        public static string Settings_RelocateTargetDevice {
            get {
                return ResourceManager.GetString("Settings_RelocateTargetDevice", resourceCulture);
            }
        }
        public static string Settings_RelocateTargetDevice_Info {
            get {
                return ResourceManager.GetString("Settings_RelocateTargetDevice_Info", resourceCulture);
            }
        }
        public static string Settings_Retention_Heading {
            get {
                return ResourceManager.GetString("Settings_Retention_Heading", resourceCulture);
            }
        }
        public static string Settings_Retention_Info {
            get {
                return ResourceManager.GetString("Settings_Retention_Info", resourceCulture);
            }
        }
        public static string Settings_Retention_Limits_Heading {
            get {
                return ResourceManager.GetString("Settings_Retention_Limits_Heading", resourceCulture);
            }
        }
        public static string Settings_Retention_LowSpace {
            get {
                return ResourceManager.GetString("Settings_Retention_LowSpace", resourceCulture);
            }
        }
        public static string Settings_Retention_Tier_Daily {
            get {
                return ResourceManager.GetString("Settings_Retention_Tier_Daily", resourceCulture);
            }
        }
        public static string Settings_Retention_Tier_Hourly {
            get {
                return ResourceManager.GetString("Settings_Retention_Tier_Hourly", resourceCulture);
            }
        }
        public static string Settings_Retention_Tier_Weekly {
            get {
                return ResourceManager.GetString("Settings_Retention_Tier_Weekly", resourceCulture);
            }
        }
        public static string Settings_Schedule_Continuous_Info {
            get {
                return ResourceManager.GetString("Settings_Schedule_Continuous_Info", resourceCulture);
            }
        }
        public static string Settings_Schedule_Continuous_Info_Sync {
            get {
                return ResourceManager.GetString("Settings_Schedule_Continuous_Info_Sync", resourceCulture);
            }
        }
        public static string Settings_Schedule_DebounceSeconds_Label {
            get {
                return ResourceManager.GetString("Settings_Schedule_DebounceSeconds_Label", resourceCulture);
            }
        }
        public static string Settings_Schedule_HowOften {
            get {
                return ResourceManager.GetString("Settings_Schedule_HowOften", resourceCulture);
            }
        }
        public static string Settings_Schedule_HowOften_Sub {
            get {
                return ResourceManager.GetString("Settings_Schedule_HowOften_Sub", resourceCulture);
            }
        }
        public static string Settings_Schedule_Interval_Info {
            get {
                return ResourceManager.GetString("Settings_Schedule_Interval_Info", resourceCulture);
            }
        }
        public static string Settings_Schedule_MaxDeferrals_Label {
            get {
                return ResourceManager.GetString("Settings_Schedule_MaxDeferrals_Label", resourceCulture);
            }
        }
        public static string Settings_Schedule_MinCount {
            get {
                return ResourceManager.GetString("Settings_Schedule_MinCount", resourceCulture);
            }
        }
        public static string Settings_Schedule_Run_Continuous {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Continuous", resourceCulture);
            }
        }
        public static string Settings_Schedule_Run_Daily {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Daily", resourceCulture);
            }
        }
        public static string Settings_Schedule_Run_Every15 {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Every15", resourceCulture);
            }
        }
        public static string Settings_Schedule_Run_Hourly {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Hourly", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
