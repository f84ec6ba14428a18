namespace MelsaRa.AutoBackup.WinApp.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string SyncPreview_Action_Delete {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Delete", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Move {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Move", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Overwrite {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Overwrite", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Skip {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Skip", resourceCulture);
            }
        }
        
        public static string SyncPreview_Action_Version {
            get {
                return ResourceManager.GetString("SyncPreview_Action_Version", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Action {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Action", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Changed {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Changed", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Moved {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Moved", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_New {
            get {
                return ResourceManager.GetString("SyncPreview_Col_New", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Path {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Path", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Removed {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Removed", resourceCulture);
            }
        }
        
        public static string SyncPreview_Col_Size {
            get {
                return ResourceManager.GetString("SyncPreview_Col_Size", resourceCulture);
            }
        }
        
        public static string SyncPreview_ConfirmDelete_Text {
            get {
                return ResourceManager.GetString("SyncPreview_ConfirmDelete_Text", resourceCulture);
            }
        }
        
        public static string SyncPreview_ConfirmDelete_Title {
            get {
                return ResourceManager.GetString("SyncPreview_ConfirmDelete_Title", resourceCulture);
            }
        }
        
        public static string SyncPreview_DeleteWarning {
            get {
                return ResourceManager.GetString("SyncPreview_DeleteWarning", resourceCulture);
            }
        }
        
        public static string SyncPreview_Header {
            get {
                return ResourceManager.GetString("SyncPreview_Header", resourceCulture);
            }
        }
        
        public static string SyncPreview_NoChanges {
            get {
                return ResourceManager.GetString("SyncPreview_NoChanges", resourceCulture);
            }
        }
        
        public static string SyncPreview_OtherFolder {
            get {
                return ResourceManager.GetString("SyncPreview_OtherFolder", resourceCulture);
            }
        }
        
        public static string SyncPreview_ShowChanges {
            get {
                return ResourceManager.GetString("SyncPreview_ShowChanges", resourceCulture);
            }
        }
        
        public static string SyncPreview_Totals_Template {
            get {
                return ResourceManager.GetString("SyncPreview_Totals_Template", resourceCulture);
            }
        }
        
        public static string SyncStatus_Attention {
            get {
                return ResourceManager.GetString("SyncStatus_Attention", resourceCulture);
            }
        }
        
        public static string SyncStatus_Button_SyncAll {
            get {
                return ResourceManager.GetString("SyncStatus_Button_SyncAll", resourceCulture);
            }
        }
        
        public static string SyncStatus_Cancelled {
            get {
                return ResourceManager.GetString("SyncStatus_Cancelled", resourceCulture);
            }
        }
        
        public static string SyncStatus_Disabled {
            get {
                return ResourceManager.GetString("SyncStatus_Disabled", resourceCulture);
            }
        }
        
        public static string SyncStatus_DueNow {
            get {
                return ResourceManager.GetString("SyncStatus_DueNow", resourceCulture);
            }
        }
        
        public static string SyncStatus_Failed {
            get {
                return ResourceManager.GetString("SyncStatus_Failed", resourceCulture);
            }
        }
        
        public static string SyncStatus_FilesSkipped {
            get {
                return ResourceManager.GetString("SyncStatus_FilesSkipped", resourceCulture);
            }
        }
        
        public static string SyncStatus_Headline_Attention {
            get {
                return ResourceManager.GetString("SyncStatus_Headline_Attention", resourceCulture);
            }
        }
        
        public static string SyncStatus_Headline_Changes {
            get {
                return ResourceManager.GetString("SyncStatus_Headline_Changes", resourceCulture);
            }
        }
        
        public static string SyncStatus_Headline_InSync {
            get {
                return ResourceManager.GetString("SyncStatus_Headline_InSync", resourceCulture);
            }
        }
        
        public static string SyncStatus_Headline_NoPairs {
            get {
                return ResourceManager.GetString("SyncStatus_Headline_NoPairs", resourceCulture);
            }
        }
        
        public static string SyncStatus_LastSynced {
            get {
                return ResourceManager.GetString("SyncStatus_LastSynced", resourceCulture);
            }
        }
        
        public static string SyncStatus_Metric_LastCheck {
            get {
                return ResourceManager.GetString("SyncStatus_Metric_LastCheck", resourceCulture);
            }
        }
        
        public static string SyncStatus_Metric_LastSync {
            get {
                return ResourceManager.GetString("SyncStatus_Metric_LastSync", resourceCulture);
            }
        }
        
        public static string SyncStatus_Metric_NextScheduled {
            get {
                return ResourceManager.GetString("SyncStatus_Metric_NextScheduled", resourceCulture);
            }
        }
        
        public static string SyncStatus_Metric_Pairs {
            get {
                return ResourceManager.GetString("SyncStatus_Metric_Pairs", resourceCulture);
            }
        }
        
        public static string SyncStatus_Metric_Pending {
            get {
                return ResourceManager.GetString("SyncStatus_Metric_Pending", resourceCulture);
            }
        }
        
        public static string SyncStatus_Monitoring {
            get {
                return ResourceManager.GetString("SyncStatus_Monitoring", resourceCulture);
            }
        }
        
        public static string SyncStatus_Never {
            get {
                return ResourceManager.GetString("SyncStatus_Never", resourceCulture);
            }
        }
        
        public static string SyncStatus_NeverSynced {
            get {
                return ResourceManager.GetString("SyncStatus_NeverSynced", resourceCulture);
            }
        }
        
        public static string SyncStatus_NotScheduled {
            get {
                return ResourceManager.GetString("SyncStatus_NotScheduled", resourceCulture);
            }
        }
        
        public static string SyncStatus_Overdue {
            get {
                return ResourceManager.GetString("SyncStatus_Overdue", resourceCulture);
            }
        }
        
        public static string SyncStatus_Running {
            get {
                return ResourceManager.GetString("SyncStatus_Running", resourceCulture);
            }
        }
        
        public static string SyncStatus_SectionTitle {
            get {
                return ResourceManager.GetString("SyncStatus_SectionTitle", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_Cancelled {
            get {
                return ResourceManager.GetString("SyncStatus_Short_Cancelled", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_Disabled {
            get {
                return ResourceManager.GetString("SyncStatus_Short_Disabled", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_Failed {
            get {
                return ResourceManager.GetString("SyncStatus_Short_Failed", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_FilesSkipped {
            get {
                return ResourceManager.GetString("SyncStatus_Short_FilesSkipped", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_InSync {
            get {
                return ResourceManager.GetString("SyncStatus_Short_InSync", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_Overdue {
            get {
                return ResourceManager.GetString("SyncStatus_Short_Overdue", resourceCulture);
            }
        }
        
        public static string SyncStatus_Short_Protected {
            get {
                return ResourceManager.GetString("SyncStatus_Short_Protected", resourceCulture);
            }
        }
        
        public static string SyncStatus_Sub_Attention {
            get {
                return ResourceManager.GetString("SyncStatus_Sub_Attention", resourceCulture);
            }
        }
        
        public static string SyncStatus_Sub_Changes {
            get {
                return ResourceManager.GetString("SyncStatus_Sub_Changes", resourceCulture);
            }
        }
        
        public static string SyncStatus_Sub_InSync {
            get {
                return ResourceManager.GetString("SyncStatus_Sub_InSync", resourceCulture);
            }
        }
        
        public static string SyncStatus_Sub_NoPairs {
            get {
                return ResourceManager.GetString("SyncStatus_Sub_NoPairs", resourceCulture);
            }
        }
        
        public static string SysInfo_WindowsVersion {
            get {
                return ResourceManager.GetString("SysInfo_WindowsVersion", resourceCulture);
            }
        }
        
        public static string SysInfo_WindowsVersion_Codename {
            get {
                return ResourceManager.GetString("SysInfo_WindowsVersion_Codename", resourceCulture);
            }
        }
        
        public static string SystemInfo_OS_32bit {
            get {
                return ResourceManager.GetString("SystemInfo_OS_32bit", resourceCulture);
            }
        }
        
        public static string SystemInfo_OS_64bit {
            get {
                return ResourceManager.GetString("SystemInfo_OS_64bit", resourceCulture);
            }
        }
        
        public static string SystemInfo_PROC_x64 {
            get {
                return ResourceManager.GetString("SystemInfo_PROC_x64", resourceCulture);
            }
        }
        
        public static string SystemInfo_PROC_x86 {
            get {
                return ResourceManager.GetString("SystemInfo_PROC_x86", resourceCulture);
            }
        }
        
        public static string Tab_Main_Backup {
            get {
                return ResourceManager.GetString("Tab_Main_Backup", resourceCulture);
            }
        }
        
        public static string Tab_Main_Overview {
            get {
                return ResourceManager.GetString("Tab_Main_Overview", resourceCulture);
            }
        }
        
        public static string Tab_Main_Sync {
            get {
                return ResourceManager.GetString("Tab_Main_Sync", resourceCulture);
            }
        }
        
        public static string Tab_Main_Welcome {
            get {
                return ResourceManager.GetString("Tab_Main_Welcome", resourceCulture);
            }
        }
        
        public static string TargetPathControl_BackupToInfo_SelectFolder {
            get {
                return ResourceManager.GetString("TargetPathControl_BackupToInfo_SelectFolder", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_AutoHint {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_AutoHint", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_DriveNotConnected {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_DriveNotConnected", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_InvalidAddress {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_InvalidAddress", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_Label {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_Label", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_LeavesDestination {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_LeavesDestination", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_None {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_None", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_RemoteWillBeCreated {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_RemoteWillBeCreated", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_VolumeRoot {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_VolumeRoot", resourceCulture);
            }
        }
        
        public static string TargetPathControl_DestinationPath_VolumeRoot_Sync {
            get {
                return ResourceManager.GetString("TargetPathControl_DestinationPath_VolumeRoot_Sync", resourceCulture);
            }
        }
        
        public static string TargetPathControl_RestoreFromInfo_SelectFolder {
            get {
                return ResourceManager.GetString("TargetPathControl_RestoreFromInfo_SelectFolder", resourceCulture);
            }
        }
        
        public static string TargetPathControl_RestoreToInfo_SelectFolder {
            get {
                return ResourceManager.GetString("TargetPathControl_RestoreToInfo_SelectFolder", resourceCulture);
            }
        }
        
        public static string TargetPathControl_SyncToInfo_SelectFolder {
            get {
                return ResourceManager.GetString("TargetPathControl_SyncToInfo_SelectFolder", resourceCulture);
            }
        }
        
        public static string TaskScheduler_Description {
            get {
                return ResourceManager.GetString("TaskScheduler_Description", resourceCulture);
            }
        }
        
        public static string Toolbar_ToolTip_About {
            get {
                return ResourceManager.GetString("Toolbar_ToolTip_About", resourceCulture);
            }
        }
        
        public static string Toolbar_Tooltip_Help {
            get {
                return ResourceManager.GetString("Toolbar_Tooltip_Help", resourceCulture);
            }
        }
        
        public static string Toolbar_Tooltip_Home {
            get {
                return ResourceManager.GetString("Toolbar_Tooltip_Home", resourceCulture);
            }
        }
        
        public static string Toolbar_Tooltip_Refresh {
            get {
                return ResourceManager.GetString("Toolbar_Tooltip_Refresh", resourceCulture);
            }
        }
        
        public static string Toolbar_Tooltip_Scheduling {
            get {
                return ResourceManager.GetString("Toolbar_Tooltip_Scheduling", resourceCulture);
            }
        }
        
        public static string Toolbar_Tooltip_Settings {
            get {
                return ResourceManager.GetString("Toolbar_Tooltip_Settings", resourceCulture);
            }
        }
        
        public static string Tray_Backup_NoPairs {
            get {
                return ResourceManager.GetString("Tray_Backup_NoPairs", resourceCulture);
            }
        }
        
        public static string Tray_Status_BackingUp {
            get {
                return ResourceManager.GetString("Tray_Status_BackingUp", resourceCulture);
            }
        }
        
        public static string Tray_Status_CopiedFormat {
            get {
                return ResourceManager.GetString("Tray_Status_CopiedFormat", resourceCulture);
            }
        }
        
        public static string Tray_Status_LastBackup {
            get {
                return ResourceManager.GetString("Tray_Status_LastBackup", resourceCulture);
            }
        }
        
        public static string Tray_Status_NoBackups {
            get {
                return ResourceManager.GetString("Tray_Status_NoBackups", resourceCulture);
            }
        }
        
        public static string Tray_Status_OnTarget {
            get {
                return ResourceManager.GetString("Tray_Status_OnTarget", resourceCulture);
            }
        }
        
        public static string Tray_Status_Preparing {
            get {
                return ResourceManager.GetString("Tray_Status_Preparing", resourceCulture);
            }
        }
        
        public static string Tray_Status_Restoring {
            get {
                return ResourceManager.GetString("Tray_Status_Restoring", resourceCulture);
            }
        }
        
        public static string Tray_Status_Syncing {
            get {
                return ResourceManager.GetString("Tray_Status_Syncing", resourceCulture);
            }
        }
        
        public static string Tray_Status_TodayAt {
            get {
                return ResourceManager.GetString("Tray_Status_TodayAt", resourceCulture);
            }
        }
        
        public static string Tray_Status_YesterdayAt {
            get {
                return ResourceManager.GetString("Tray_Status_YesterdayAt", resourceCulture);
            }
        }
        
        public static string Tray_Tip_Failed {
            get {
                return ResourceManager.GetString("Tray_Tip_Failed", resourceCulture);
            }
        }
        
        public static string Tray_Tip_Problems {
            get {
                return ResourceManager.GetString("Tray_Tip_Problems", resourceCulture);
            }
        }
        
        public static string Tray_Tip_Scheduled {
            get {
                return ResourceManager.GetString("Tray_Tip_Scheduled", resourceCulture);
            }
        }
        
        public static string Tray_Tip_Starting {
            get {
                return ResourceManager.GetString("Tray_Tip_Starting", resourceCulture);
            }
        }
        
        public static string Tray_Tip_Unprotected {
            get {
                return ResourceManager.GetString("Tray_Tip_Unprotected", resourceCulture);
            }
        }
        
        public static string Tray_Tip_UpToDate {
            get {
                return ResourceManager.GetString("Tray_Tip_UpToDate", resourceCulture);
            }
        }
        
        public static string Uninstall_BackupsAreKept {
            get {
                return ResourceManager.GetString("Uninstall_BackupsAreKept", resourceCulture);
            }
        }
        
        public static string Uninstall_Button_Confirm {
            get {
                return ResourceManager.GetString("Uninstall_Button_Confirm", resourceCulture);
            }
        }
        
        public static string Uninstall_Done {
            get {
                return ResourceManager.GetString("Uninstall_Done", resourceCulture);
            }
        }
        
        public static string Uninstall_Done_AfterClose {
            get {
                return ResourceManager.GetString("Uninstall_Done_AfterClose", resourceCulture);
            }
        }
        
        public static string Uninstall_Done_RestartPending {
            get {
                return ResourceManager.GetString("Uninstall_Done_RestartPending", resourceCulture);
            }
        }
        
        public static string Uninstall_Heading {
            get {
                return ResourceManager.GetString("Uninstall_Heading", resourceCulture);
            }
        }
        
        public static string Uninstall_RemoveSettings {
            get {
                return ResourceManager.GetString("Uninstall_RemoveSettings", resourceCulture);
            }
        }
        
        public static string Uninstall_RemoveSettings_Info {
            get {
                return ResourceManager.GetString("Uninstall_RemoveSettings_Info", resourceCulture);
            }
        }
        
        public static string Uninstall_Text {
            get {
                return ResourceManager.GetString("Uninstall_Text", resourceCulture);
            }
        }
        
        public static string Uninstall_Title {
            get {
                return ResourceManager.GetString("Uninstall_Title", resourceCulture);
            }
        }
        
        public static string Vault_Pair_CopyApp {
            get {
                return ResourceManager.GetString("Vault_Pair_CopyApp", resourceCulture);
            }
        }
        
        public static string Vault_Pair_CopyApp_Encrypted {
            get {
                return ResourceManager.GetString("Vault_Pair_CopyApp_Encrypted", resourceCulture);
            }
        }
        
        public static string Vault_Pair_CopyApp_Sub {
            get {
                return ResourceManager.GetString("Vault_Pair_CopyApp_Sub", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt_AlreadyOn {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt_AlreadyOn", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt_LockedOff {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt_LockedOff", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt_LockedOn {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt_LockedOn", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt_Sub {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt_Sub", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Encrypt_SyncHint {
            get {
                return ResourceManager.GetString("Vault_Pair_Encrypt_SyncHint", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Obfuscate {
            get {
                return ResourceManager.GetString("Vault_Pair_Obfuscate", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Obfuscate_Cost {
            get {
                return ResourceManager.GetString("Vault_Pair_Obfuscate_Cost", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Obfuscate_On {
            get {
                return ResourceManager.GetString("Vault_Pair_Obfuscate_On", resourceCulture);
            }
        }
        
        public static string Vault_Pair_Obfuscate_Sub {
            get {
                return ResourceManager.GetString("Vault_Pair_Obfuscate_Sub", resourceCulture);
            }
        }
        
        public static string Vault_Password {
            get {
                return ResourceManager.GetString("Vault_Password", resourceCulture);
            }
        }
        
        public static string Vault_Password_Repeat {
            get {
                return ResourceManager.GetString("Vault_Password_Repeat", resourceCulture);
            }
        }
        
        public static string Vault_Readme_Encrypted {
            get {
                return ResourceManager.GetString("Vault_Readme_Encrypted", resourceCulture);
            }
        }
        
        public static string Vault_Readme_Names {
            get {
                return ResourceManager.GetString("Vault_Readme_Names", resourceCulture);
            }
        }
        
        public static string Vault_Readme_ObfuscatedNames {
            get {
                return ResourceManager.GetString("Vault_Readme_ObfuscatedNames", resourceCulture);
            }
        }
        
        public static string Vault_Readme_Template {
            get {
                return ResourceManager.GetString("Vault_Readme_Template", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Confirm {
            get {
                return ResourceManager.GetString("Vault_Recovery_Confirm", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Copy {
            get {
                return ResourceManager.GetString("Vault_Recovery_Copy", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Header {
            get {
                return ResourceManager.GetString("Vault_Recovery_Header", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Intro {
            get {
                return ResourceManager.GetString("Vault_Recovery_Intro", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Print {
            get {
                return ResourceManager.GetString("Vault_Recovery_Print", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_Save {
            get {
                return ResourceManager.GetString("Vault_Recovery_Save", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_SaveFailed {
            get {
                return ResourceManager.GetString("Vault_Recovery_SaveFailed", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_SheetCreated {
            get {
                return ResourceManager.GetString("Vault_Recovery_SheetCreated", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_SheetDestination {
            get {
                return ResourceManager.GetString("Vault_Recovery_SheetDestination", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_SheetExplanation {
            get {
                return ResourceManager.GetString("Vault_Recovery_SheetExplanation", resourceCulture);
            }
        }
        
        public static string Vault_Recovery_SheetVaultId {
            get {
                return ResourceManager.GetString("Vault_Recovery_SheetVaultId", resourceCulture);
            }
        }
        
        public static string Vault_RecoveryKey_Hint {
            get {
                return ResourceManager.GetString("Vault_RecoveryKey_Hint", resourceCulture);
            }
        }
        
        public static string Vault_Remember {
            get {
                return ResourceManager.GetString("Vault_Remember", resourceCulture);
            }
        }
        
        public static string Vault_Remember_Sub {
            get {
                return ResourceManager.GetString("Vault_Remember_Sub", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Button {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Button", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Confirm {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Confirm", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Done {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Done", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_DoneWithSkipped {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_DoneWithSkipped", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Empty {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Empty", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Failed {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Failed", resourceCulture);
            }
        }
        
        public static string Vault_RepairIndex_Working {
            get {
                return ResourceManager.GetString("Vault_RepairIndex_Working", resourceCulture);
            }
        }
        
        public static string Vault_Restore_Locked {
            get {
                return ResourceManager.GetString("Vault_Restore_Locked", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Failed {
            get {
                return ResourceManager.GetString("Vault_Setup_Failed", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Header {
            get {
                return ResourceManager.GetString("Vault_Setup_Header", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Intro {
            get {
                return ResourceManager.GetString("Vault_Setup_Intro", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Mismatch {
            get {
                return ResourceManager.GetString("Vault_Setup_Mismatch", resourceCulture);
            }
        }
        
        public static string Vault_Setup_NoBackdoor {
            get {
                return ResourceManager.GetString("Vault_Setup_NoBackdoor", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Rules {
            get {
                return ResourceManager.GetString("Vault_Setup_Rules", resourceCulture);
            }
        }
        
        public static string Vault_Setup_Title {
            get {
                return ResourceManager.GetString("Vault_Setup_Title", resourceCulture);
            }
        }
        
        public static string Vault_Setup_TooShort {
            get {
                return ResourceManager.GetString("Vault_Setup_TooShort", resourceCulture);
            }
        }
        
        public static string Vault_Strength_Caption {
            get {
                return ResourceManager.GetString("Vault_Strength_Caption", resourceCulture);
            }
        }
    }
}
