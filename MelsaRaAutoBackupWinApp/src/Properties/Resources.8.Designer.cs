namespace MelsaRa.AutoBackup.WinApp.Properties {
    using MelsaRa.Shared.Lib.Base.Localization;
    
    
    public partial class Resources {
        
        public static string Settings_Schedule_Run_Monthly {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Monthly", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_Run_Weekly {
            get {
                return ResourceManager.GetString("Settings_Schedule_Run_Weekly", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_15Minutes {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_15Minutes", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_1Day {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_1Day", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_1Hour {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_1Hour", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_1Week {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_1Week", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_2Days {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_2Days", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_4Hours {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_4Hours", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_4Weeks {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_4Weeks", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_MonthDay_Combo_Text {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_MonthDay_Combo_Text", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_RunEvery_WeekDay_Combo_Text {
            get {
                return ResourceManager.GetString("Settings_Schedule_RunEvery_WeekDay_Combo_Text", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_TimeOfDay {
            get {
                return ResourceManager.GetString("Settings_Schedule_TimeOfDay", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Friday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Friday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Monday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Monday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Saturday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Saturday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Sunday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Sunday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Thursday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Thursday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Tuesday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Tuesday", resourceCulture);
            }
        }
        
        public static string Settings_Schedule_WeekDay_Wednesday {
            get {
                return ResourceManager.GetString("Settings_Schedule_WeekDay_Wednesday", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_AutoStart_Text {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_AutoStart_Text", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_AutoStart_Title {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_AutoStart_Title", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_Info {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_Info", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_SchedulingActive_Text {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_SchedulingActive_Text", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_SchedulingActive_Title {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_SchedulingActive_Title", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleBackups_Short {
            get {
                return ResourceManager.GetString("Settings_ScheduleBackups_Short", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleSync {
            get {
                return ResourceManager.GetString("Settings_ScheduleSync", resourceCulture);
            }
        }
        
        public static string Settings_ScheduleSync_Short {
            get {
                return ResourceManager.GetString("Settings_ScheduleSync_Short", resourceCulture);
            }
        }
        
        public static string Settings_Scheduling_NotInstalledLocally_Text {
            get {
                return ResourceManager.GetString("Settings_Scheduling_NotInstalledLocally_Text", resourceCulture);
            }
        }
        
        public static string Settings_Scheduling_NotInstalledLocally_Title {
            get {
                return ResourceManager.GetString("Settings_Scheduling_NotInstalledLocally_Title", resourceCulture);
            }
        }
        
        public static string Settings_Show {
            get {
                return ResourceManager.GetString("Settings_Show", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Add {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Add", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Add_Info {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Add_Info", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Backup {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Backup", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Cleaned {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Cleaned", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Disabled {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Disabled", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Example {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Example", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Example_None {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Example_None", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Info {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Info", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Placeholders {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Placeholders", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Restore {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Restore", resourceCulture);
            }
        }
        
        public static string Settings_TargetFolders_Sync {
            get {
                return ResourceManager.GetString("Settings_TargetFolders_Sync", resourceCulture);
            }
        }
        
        public static string Settings_UseRecordedDestinationState {
            get {
                return ResourceManager.GetString("Settings_UseRecordedDestinationState", resourceCulture);
            }
        }
        
        public static string Settings_UseRecordedDestinationState_Hint {
            get {
                return ResourceManager.GetString("Settings_UseRecordedDestinationState_Hint", resourceCulture);
            }
        }
        
        public static string Settings_UseRecordedDestinationState_Info {
            get {
                return ResourceManager.GetString("Settings_UseRecordedDestinationState_Info", resourceCulture);
            }
        }
        
        public static string SettingsDialog_Title {
            get {
                return ResourceManager.GetString("SettingsDialog_Title", resourceCulture);
            }
        }
        
        public static string Setup_Button_Accept {
            get {
                return ResourceManager.GetString("Setup_Button_Accept", resourceCulture);
            }
        }
        
        public static string Setup_Button_Decline {
            get {
                return ResourceManager.GetString("Setup_Button_Decline", resourceCulture);
            }
        }
        
        public static string Setup_Option_Autostart {
            get {
                return ResourceManager.GetString("Setup_Option_Autostart", resourceCulture);
            }
        }
        
        public static string Setup_Option_Desktop {
            get {
                return ResourceManager.GetString("Setup_Option_Desktop", resourceCulture);
            }
        }
        
        public static string Setup_Option_Move {
            get {
                return ResourceManager.GetString("Setup_Option_Move", resourceCulture);
            }
        }
        
        public static string Setup_Option_StartMenu {
            get {
                return ResourceManager.GetString("Setup_Option_StartMenu", resourceCulture);
            }
        }
        
        public static string Setup_Question_Heading {
            get {
                return ResourceManager.GetString("Setup_Question_Heading", resourceCulture);
            }
        }
        
        public static string Setup_Question_Text_Downloads {
            get {
                return ResourceManager.GetString("Setup_Question_Text_Downloads", resourceCulture);
            }
        }
        
        public static string Setup_Question_Text_LocationIsFine {
            get {
                return ResourceManager.GetString("Setup_Question_Text_LocationIsFine", resourceCulture);
            }
        }
        
        public static string Setup_Question_Text_Network {
            get {
                return ResourceManager.GetString("Setup_Question_Text_Network", resourceCulture);
            }
        }
        
        public static string Setup_Question_Text_Removable {
            get {
                return ResourceManager.GetString("Setup_Question_Text_Removable", resourceCulture);
            }
        }
        
        public static string Setup_Question_Text_Temporary {
            get {
                return ResourceManager.GetString("Setup_Question_Text_Temporary", resourceCulture);
            }
        }
        
        public static string Setup_Question_Title {
            get {
                return ResourceManager.GetString("Setup_Question_Title", resourceCulture);
            }
        }
        
        public static string Shortcut_Description {
            get {
                return ResourceManager.GetString("Shortcut_Description", resourceCulture);
            }
        }
        
        public static string Sources_IncludeCloudFolders {
            get {
                return ResourceManager.GetString("Sources_IncludeCloudFolders", resourceCulture);
            }
        }
        
        public static string Sources_IncludeCloudFolders_Info {
            get {
                return ResourceManager.GetString("Sources_IncludeCloudFolders_Info", resourceCulture);
            }
        }
        
        public static string Sync_Add {
            get {
                return ResourceManager.GetString("Sync_Add", resourceCulture);
            }
        }
        
        public static string Sync_ApplyButton {
            get {
                return ResourceManager.GetString("Sync_ApplyButton", resourceCulture);
            }
        }
        
        public static string Sync_Edit {
            get {
                return ResourceManager.GetString("Sync_Edit", resourceCulture);
            }
        }
        
        public static string Sync_Jobs_NoFilesToSync {
            get {
                return ResourceManager.GetString("Sync_Jobs_NoFilesToSync", resourceCulture);
            }
        }
        
        public static string Sync_Jobs_RefreshScan {
            get {
                return ResourceManager.GetString("Sync_Jobs_RefreshScan", resourceCulture);
            }
        }
        
        public static string Sync_Jobs_SelectAtLeastOne {
            get {
                return ResourceManager.GetString("Sync_Jobs_SelectAtLeastOne", resourceCulture);
            }
        }
        
        public static string Sync_OpenLeft {
            get {
                return ResourceManager.GetString("Sync_OpenLeft", resourceCulture);
            }
        }
        
        public static string Sync_PreviewButton {
            get {
                return ResourceManager.GetString("Sync_PreviewButton", resourceCulture);
            }
        }
        
        public static string Sync_Remove {
            get {
                return ResourceManager.GetString("Sync_Remove", resourceCulture);
            }
        }
        
        public static string Sync_RunAllActive {
            get {
                return ResourceManager.GetString("Sync_RunAllActive", resourceCulture);
            }
        }
        
        public static string Sync_RunSelected {
            get {
                return ResourceManager.GetString("Sync_RunSelected", resourceCulture);
            }
        }
        
        public static string Sync_ShutdownAfterFinished {
            get {
                return ResourceManager.GetString("Sync_ShutdownAfterFinished", resourceCulture);
            }
        }
        
        public static string Sync_Source_Empty_Text {
            get {
                return ResourceManager.GetString("Sync_Source_Empty_Text", resourceCulture);
            }
        }
        
        public static string Sync_Source_Empty_Title {
            get {
                return ResourceManager.GetString("Sync_Source_Empty_Title", resourceCulture);
            }
        }
        
        public static string Sync_Source_Heading {
            get {
                return ResourceManager.GetString("Sync_Source_Heading", resourceCulture);
            }
        }
        
        public static string Sync_Source_SelectionHint {
            get {
                return ResourceManager.GetString("Sync_Source_SelectionHint", resourceCulture);
            }
        }
        
        public static string Sync_Source_StepTitle {
            get {
                return ResourceManager.GetString("Sync_Source_StepTitle", resourceCulture);
            }
        }
        
        public static string Sync_Source_Sub {
            get {
                return ResourceManager.GetString("Sync_Source_Sub", resourceCulture);
            }
        }
        
        public static string Sync_Summary_Explanation2 {
            get {
                return ResourceManager.GetString("Sync_Summary_Explanation2", resourceCulture);
            }
        }
        
        public static string Sync_Summary_Header {
            get {
                return ResourceManager.GetString("Sync_Summary_Header", resourceCulture);
            }
        }
        
        public static string Sync_Summary_Scheduling {
            get {
                return ResourceManager.GetString("Sync_Summary_Scheduling", resourceCulture);
            }
        }
        
        public static string Sync_Summary_Scheduling_CheckBox {
            get {
                return ResourceManager.GetString("Sync_Summary_Scheduling_CheckBox", resourceCulture);
            }
        }
        
        public static string Sync_Target_StepTitle {
            get {
                return ResourceManager.GetString("Sync_Target_StepTitle", resourceCulture);
            }
        }
        
        public static string SyncDialog_Cancel {
            get {
                return ResourceManager.GetString("SyncDialog_Cancel", resourceCulture);
            }
        }
        
        public static string SyncDialog_OK {
            get {
                return ResourceManager.GetString("SyncDialog_OK", resourceCulture);
            }
        }
        
        public static string SyncFacts_BothWays {
            get {
                return ResourceManager.GetString("SyncFacts_BothWays", resourceCulture);
            }
        }
        
        public static string SyncFacts_DelBothSides {
            get {
                return ResourceManager.GetString("SyncFacts_DelBothSides", resourceCulture);
            }
        }
        
        public static string SyncFacts_Deletions {
            get {
                return ResourceManager.GetString("SyncFacts_Deletions", resourceCulture);
            }
        }
        
        public static string SyncFacts_DelKeptReplaced {
            get {
                return ResourceManager.GetString("SyncFacts_DelKeptReplaced", resourceCulture);
            }
        }
        
        public static string SyncFacts_DelNever {
            get {
                return ResourceManager.GetString("SyncFacts_DelNever", resourceCulture);
            }
        }
        
        public static string SyncFacts_DelPropagated {
            get {
                return ResourceManager.GetString("SyncFacts_DelPropagated", resourceCulture);
            }
        }
        
        public static string SyncFacts_Direction {
            get {
                return ResourceManager.GetString("SyncFacts_Direction", resourceCulture);
            }
        }
        
        public static string SyncFacts_Fast {
            get {
                return ResourceManager.GetString("SyncFacts_Fast", resourceCulture);
            }
        }
        
        public static string SyncFacts_History {
            get {
                return ResourceManager.GetString("SyncFacts_History", resourceCulture);
            }
        }
        
        public static string SyncFacts_HistoryFull {
            get {
                return ResourceManager.GetString("SyncFacts_HistoryFull", resourceCulture);
            }
        }
        
        public static string SyncFacts_HistoryNone {
            get {
                return ResourceManager.GetString("SyncFacts_HistoryNone", resourceCulture);
            }
        }
        
        public static string SyncFacts_Moderate {
            get {
                return ResourceManager.GetString("SyncFacts_Moderate", resourceCulture);
            }
        }
        
        public static string SyncFacts_OneWay {
            get {
                return ResourceManager.GetString("SyncFacts_OneWay", resourceCulture);
            }
        }
        
        public static string SyncFacts_Speed {
            get {
                return ResourceManager.GetString("SyncFacts_Speed", resourceCulture);
            }
        }
        
        public static string SyncFlow_Changes {
            get {
                return ResourceManager.GetString("SyncFlow_Changes", resourceCulture);
            }
        }
        
        public static string SyncFlow_Deletions {
            get {
                return ResourceManager.GetString("SyncFlow_Deletions", resourceCulture);
            }
        }
        
        public static string SyncFlow_Destination {
            get {
                return ResourceManager.GetString("SyncFlow_Destination", resourceCulture);
            }
        }
        
        public static string SyncFlow_Source {
            get {
                return ResourceManager.GetString("SyncFlow_Source", resourceCulture);
            }
        }
        
        public static string SyncList_Empty_Text {
            get {
                return ResourceManager.GetString("SyncList_Empty_Text", resourceCulture);
            }
        }
        
        public static string SyncList_Empty_Title {
            get {
                return ResourceManager.GetString("SyncList_Empty_Title", resourceCulture);
            }
        }
        
        public static string SyncMode_Backup_BestFor {
            get {
                return ResourceManager.GetString("SyncMode_Backup_BestFor", resourceCulture);
            }
        }
        
        public static string SyncMode_Backup_Name {
            get {
                return ResourceManager.GetString("SyncMode_Backup_Name", resourceCulture);
            }
        }
        
        public static string SyncMode_Backup_Short {
            get {
                return ResourceManager.GetString("SyncMode_Backup_Short", resourceCulture);
            }
        }
        
        public static string SyncMode_Backup_Text {
            get {
                return ResourceManager.GetString("SyncMode_Backup_Text", resourceCulture);
            }
        }
        
        public static string SyncMode_Backup_Title {
            get {
                return ResourceManager.GetString("SyncMode_Backup_Title", resourceCulture);
            }
        }
        
        public static string SyncMode_Contribute_Text {
            get {
                return ResourceManager.GetString("SyncMode_Contribute_Text", resourceCulture);
            }
        }
        
        public static string SyncMode_Contribute_Title {
            get {
                return ResourceManager.GetString("SyncMode_Contribute_Title", resourceCulture);
            }
        }
        
        public static string SyncMode_Copy_BestFor {
            get {
                return ResourceManager.GetString("SyncMode_Copy_BestFor", resourceCulture);
            }
        }
        
        public static string SyncMode_Copy_Name {
            get {
                return ResourceManager.GetString("SyncMode_Copy_Name", resourceCulture);
            }
        }
        
        public static string SyncMode_Copy_Short {
            get {
                return ResourceManager.GetString("SyncMode_Copy_Short", resourceCulture);
            }
        }
        
        public static string SyncMode_Echo_Text {
            get {
                return ResourceManager.GetString("SyncMode_Echo_Text", resourceCulture);
            }
        }
        
        public static string SyncMode_Echo_Title {
            get {
                return ResourceManager.GetString("SyncMode_Echo_Title", resourceCulture);
            }
        }
        
        public static string SyncMode_Merge_BestFor {
            get {
                return ResourceManager.GetString("SyncMode_Merge_BestFor", resourceCulture);
            }
        }
        
        public static string SyncMode_Merge_Name {
            get {
                return ResourceManager.GetString("SyncMode_Merge_Name", resourceCulture);
            }
        }
        
        public static string SyncMode_Merge_Short {
            get {
                return ResourceManager.GetString("SyncMode_Merge_Short", resourceCulture);
            }
        }
        
        public static string SyncMode_Merge_Text {
            get {
                return ResourceManager.GetString("SyncMode_Merge_Text", resourceCulture);
            }
        }
        
        public static string SyncMode_Merge_Title {
            get {
                return ResourceManager.GetString("SyncMode_Merge_Title", resourceCulture);
            }
        }
        
        public static string SyncMode_Mirror_BestFor {
            get {
                return ResourceManager.GetString("SyncMode_Mirror_BestFor", resourceCulture);
            }
        }
        
        public static string SyncMode_Mirror_Name {
            get {
                return ResourceManager.GetString("SyncMode_Mirror_Name", resourceCulture);
            }
        }
        
        public static string SyncMode_Mirror_Short {
            get {
                return ResourceManager.GetString("SyncMode_Mirror_Short", resourceCulture);
            }
        }
        
        public static string SyncMode_Sync_BestFor {
            get {
                return ResourceManager.GetString("SyncMode_Sync_BestFor", resourceCulture);
            }
        }
        
        public static string SyncMode_Sync_Name {
            get {
                return ResourceManager.GetString("SyncMode_Sync_Name", resourceCulture);
            }
        }
        
        public static string SyncMode_Sync_Short {
            get {
                return ResourceManager.GetString("SyncMode_Sync_Short", resourceCulture);
            }
        }
        
        public static string SyncMode_Sync_Text {
            get {
                return ResourceManager.GetString("SyncMode_Sync_Text", resourceCulture);
            }
        }
        
        public static string SyncMode_Sync_Title {
            get {
                return ResourceManager.GetString("SyncMode_Sync_Title", resourceCulture);
            }
        }
        
        public static string SyncPair_Browse {
            get {
                return ResourceManager.GetString("SyncPair_Browse", resourceCulture);
            }
        }
        
        public static string SyncPair_Conflict_KeepBoth {
            get {
                return ResourceManager.GetString("SyncPair_Conflict_KeepBoth", resourceCulture);
            }
        }
        
        public static string SyncPair_Conflict_LeftWins {
            get {
                return ResourceManager.GetString("SyncPair_Conflict_LeftWins", resourceCulture);
            }
        }
        
        public static string SyncPair_Conflict_NewestWins {
            get {
                return ResourceManager.GetString("SyncPair_Conflict_NewestWins", resourceCulture);
            }
        }
        
        public static string SyncPair_Conflict_RightWins {
            get {
                return ResourceManager.GetString("SyncPair_Conflict_RightWins", resourceCulture);
            }
        }
        
        public static string SyncPair_Conflict_Skip {
            get {
                return ResourceManager.GetString("SyncPair_Conflict_Skip", resourceCulture);
            }
        }
        
        public static string SyncPair_ConflictPolicy {
            get {
                return ResourceManager.GetString("SyncPair_ConflictPolicy", resourceCulture);
            }
        }
        
        public static string SyncPair_ConfirmDeletions {
            get {
                return ResourceManager.GetString("SyncPair_ConfirmDeletions", resourceCulture);
            }
        }
        
        public static string SyncPair_ConfirmDeletions_Info {
            get {
                return ResourceManager.GetString("SyncPair_ConfirmDeletions_Info", resourceCulture);
            }
        }
        
        public static string SyncPair_DetectRenames {
            get {
                return ResourceManager.GetString("SyncPair_DetectRenames", resourceCulture);
            }
        }
        
        public static string SyncPair_FreeOnTarget {
            get {
                return ResourceManager.GetString("SyncPair_FreeOnTarget", resourceCulture);
            }
        }
        
        public static string SyncPair_IncludeSubfolders {
            get {
                return ResourceManager.GetString("SyncPair_IncludeSubfolders", resourceCulture);
            }
        }
        
        public static string SyncPair_LeftFolder {
            get {
                return ResourceManager.GetString("SyncPair_LeftFolder", resourceCulture);
            }
        }
        
        public static string SyncPair_ManagedRetention {
            get {
                return ResourceManager.GetString("SyncPair_ManagedRetention", resourceCulture);
            }
        }
        
        public static string SyncPair_MaxVersionAge {
            get {
                return ResourceManager.GetString("SyncPair_MaxVersionAge", resourceCulture);
            }
        }
        
        public static string SyncPair_MaxVersions {
            get {
                return ResourceManager.GetString("SyncPair_MaxVersions", resourceCulture);
            }
        }
        
        public static string SyncPair_Mode {
            get {
                return ResourceManager.GetString("SyncPair_Mode", resourceCulture);
            }
        }
        
        public static string SyncPair_Name {
            get {
                return ResourceManager.GetString("SyncPair_Name", resourceCulture);
            }
        }
        
        public static string SyncPair_RightFolder {
            get {
                return ResourceManager.GetString("SyncPair_RightFolder", resourceCulture);
            }
        }
        
        public static string SyncPair_SelectBothFolders {
            get {
                return ResourceManager.GetString("SyncPair_SelectBothFolders", resourceCulture);
            }
        }
        
        public static string SyncPair_SkipHidden {
            get {
                return ResourceManager.GetString("SyncPair_SkipHidden", resourceCulture);
            }
        }
        
        public static string SyncPair_SkipReadOnly {
            get {
                return ResourceManager.GetString("SyncPair_SkipReadOnly", resourceCulture);
            }
        }
        
        public static string SyncPair_SkipSystem {
            get {
                return ResourceManager.GetString("SyncPair_SkipSystem", resourceCulture);
            }
        }
        
        public static string SyncPair_UseHash {
            get {
                return ResourceManager.GetString("SyncPair_UseHash", resourceCulture);
            }
        }
        
        public static string SyncPairDialog_Tab_Advanced {
            get {
                return ResourceManager.GetString("SyncPairDialog_Tab_Advanced", resourceCulture);
            }
        }
        
        public static string SyncPairDialog_Tab_General {
            get {
                return ResourceManager.GetString("SyncPairDialog_Tab_General", resourceCulture);
            }
        }
        
        public static string SyncPairDialog_Title_Add {
            get {
                return ResourceManager.GetString("SyncPairDialog_Title_Add", resourceCulture);
            }
        }
        
        public static string SyncPairDialog_Title_Edit {
            get {
                return ResourceManager.GetString("SyncPairDialog_Title_Edit", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Conflict {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Conflict", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Create {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Create", resourceCulture);
            }
        }
    }
}
