namespace MelsaRa.AutoBackup.WinApp.Properties {
    public partial class Resources {
        
        public static string Interrupted_Notification_Title {
            get {
                return ResourceManager.GetString("Interrupted_Notification_Title", resourceCulture);
            }
        }

        public static string Interrupted_Postpone {
            get {
                return ResourceManager.GetString("Interrupted_Postpone", resourceCulture);
            }
        }

        public static string Interrupted_Postpone_Hint {
            get {
                return ResourceManager.GetString("Interrupted_Postpone_Hint", resourceCulture);
            }
        }

        public static string Issue_Action_ChooseDestination {
            get {
                return ResourceManager.GetString("Issue_Action_ChooseDestination", resourceCulture);
            }
        }

        public static string Issue_Action_EditSources {
            get {
                return ResourceManager.GetString("Issue_Action_EditSources", resourceCulture);
            }
        }

        public static string Issue_DestinationUnreachable_Detail {
            get {
                return ResourceManager.GetString("Issue_DestinationUnreachable_Detail", resourceCulture);
            }
        }

        public static string Issue_DestinationUnreachable_Title {
            get {
                return ResourceManager.GetString("Issue_DestinationUnreachable_Title", resourceCulture);
            }
        }

        public static string Issue_Example_Clause {
            get {
                return ResourceManager.GetString("Issue_Example_Clause", resourceCulture);
            }
        }

        public static string Issue_FilesGone_Detail {
            get {
                return ResourceManager.GetString("Issue_FilesGone_Detail", resourceCulture);
            }
        }

        public static string Issue_FilesGone_Detail_One {
            get {
                return ResourceManager.GetString("Issue_FilesGone_Detail_One", resourceCulture);
            }
        }

        public static string Issue_FilesGone_Title {
            get {
                return ResourceManager.GetString("Issue_FilesGone_Title", resourceCulture);
            }
        }

        public static string Issue_FilesGone_Title_One {
            get {
                return ResourceManager.GetString("Issue_FilesGone_Title_One", resourceCulture);
            }
        }

        public static string Issue_FilesInUse_Detail {
            get {
                return ResourceManager.GetString("Issue_FilesInUse_Detail", resourceCulture);
            }
        }

        public static string Issue_FilesInUse_Detail_One {
            get {
                return ResourceManager.GetString("Issue_FilesInUse_Detail_One", resourceCulture);
            }
        }

        public static string Issue_FilesInUse_Title {
            get {
                return ResourceManager.GetString("Issue_FilesInUse_Title", resourceCulture);
            }
        }

        public static string Issue_FilesInUse_Title_One {
            get {
                return ResourceManager.GetString("Issue_FilesInUse_Title_One", resourceCulture);
            }
        }

        public static string Issue_FilesInUseAndGone_Title {
            get {
                return ResourceManager.GetString("Issue_FilesInUseAndGone_Title", resourceCulture);
            }
        }

        public static string Issue_HadErrors_Detail {
            get {
                return ResourceManager.GetString("Issue_HadErrors_Detail", resourceCulture);
            }
        }

        public static string Issue_HadErrors_Detail_One {
            get {
                return ResourceManager.GetString("Issue_HadErrors_Detail_One", resourceCulture);
            }
        }

        public static string Issue_HadErrors_Detail_Unknown {
            get {
                return ResourceManager.GetString("Issue_HadErrors_Detail_Unknown", resourceCulture);
            }
        }

        public static string Issue_HadErrors_Title {
            get {
                return ResourceManager.GetString("Issue_HadErrors_Title", resourceCulture);
            }
        }

        public static string Issue_PausedBatterySaver_Detail {
            get {
                return ResourceManager.GetString("Issue_PausedBatterySaver_Detail", resourceCulture);
            }
        }

        public static string Issue_PausedOnBattery_Detail {
            get {
                return ResourceManager.GetString("Issue_PausedOnBattery_Detail", resourceCulture);
            }
        }

        public static string Issue_DestinationFull_Title {
            get {
                return ResourceManager.GetString("Issue_DestinationFull_Title", resourceCulture);
            }
        }

        public static string Issue_DestinationFull_Detail {
            get {
                return ResourceManager.GetString("Issue_DestinationFull_Detail", resourceCulture);
            }
        }

        public static string Issue_WaitingForIdle_Title {
            get {
                return ResourceManager.GetString("Issue_WaitingForIdle_Title", resourceCulture);
            }
        }

        public static string Issue_WaitingForIdle_Detail {
            get {
                return ResourceManager.GetString("Issue_WaitingForIdle_Detail", resourceCulture);
            }
        }

        public static string Issue_PausedOnBattery_Title {
            get {
                return ResourceManager.GetString("Issue_PausedOnBattery_Title", resourceCulture);
            }
        }

        public static string Issue_SourceFileMissing_Title {
            get {
                return ResourceManager.GetString("Issue_SourceFileMissing_Title", resourceCulture);
            }
        }

        public static string Issue_SourceMissing_Detail {
            get {
                return ResourceManager.GetString("Issue_SourceMissing_Detail", resourceCulture);
            }
        }

        public static string Issue_SourceMissing_Title {
            get {
                return ResourceManager.GetString("Issue_SourceMissing_Title", resourceCulture);
            }
        }

        public static string Issue_WaitingForDrive_Detail {
            get {
                return ResourceManager.GetString("Issue_WaitingForDrive_Detail", resourceCulture);
            }
        }

        public static string Issue_WaitingForDrive_Title {
            get {
                return ResourceManager.GetString("Issue_WaitingForDrive_Title", resourceCulture);
            }
        }

        public static string Issue_WrongDrive_Detail {
            get {
                return ResourceManager.GetString("Issue_WrongDrive_Detail", resourceCulture);
            }
        }

        public static string Issue_WrongDrive_Title {
            get {
                return ResourceManager.GetString("Issue_WrongDrive_Title", resourceCulture);
            }
        }

        public static string LaunchControl_Welcome {
            get {
                return ResourceManager.GetString("LaunchControl_Welcome", resourceCulture);
            }
        }

        public static string Log_AppExits {
            get {
                return ResourceManager.GetString("Log_AppExits", resourceCulture);
            }
        }

        public static string Log_AppStart {
            get {
                return ResourceManager.GetString("Log_AppStart", resourceCulture);
            }
        }

        public static string Log_AutomatedBackup_NotEnoughFilesChanged {
            get {
                return ResourceManager.GetString("Log_AutomatedBackup_NotEnoughFilesChanged", resourceCulture);
            }
        }

        public static string Log_AutomatedBackup_Run {
            get {
                return ResourceManager.GetString("Log_AutomatedBackup_Run", resourceCulture);
            }
        }

        public static string Log_BackupCanceledByUser {
            get {
                return ResourceManager.GetString("Log_BackupCanceledByUser", resourceCulture);
            }
        }

        public static string Log_BackupFinished {
            get {
                return ResourceManager.GetString("Log_BackupFinished", resourceCulture);
            }
        }

        public static string Log_BackupFinished_AllFolders {
            get {
                return ResourceManager.GetString("Log_BackupFinished_AllFolders", resourceCulture);
            }
        }

        public static string Log_BackupFinished_Source {
            get {
                return ResourceManager.GetString("Log_BackupFinished_Source", resourceCulture);
            }
        }

        public static string Log_BackupStart {
            get {
                return ResourceManager.GetString("Log_BackupStart", resourceCulture);
            }
        }

        public static string Log_BackupStart_Source {
            get {
                return ResourceManager.GetString("Log_BackupStart_Source", resourceCulture);
            }
        }

        public static string Log_BackupStart_Target {
            get {
                return ResourceManager.GetString("Log_BackupStart_Target", resourceCulture);
            }
        }

        public static string Log_Category_Debug {
            get {
                return ResourceManager.GetString("Log_Category_Debug", resourceCulture);
            }
        }

        public static string Log_Category_Error {
            get {
                return ResourceManager.GetString("Log_Category_Error", resourceCulture);
            }
        }

        public static string Log_Category_Info {
            get {
                return ResourceManager.GetString("Log_Category_Info", resourceCulture);
            }
        }

        public static string Log_Category_Warning {
            get {
                return ResourceManager.GetString("Log_Category_Warning", resourceCulture);
            }
        }

        public static string Log_ErrorDuringBackup {
            get {
                return ResourceManager.GetString("Log_ErrorDuringBackup", resourceCulture);
            }
        }

        public static string Log_ErrorDuringRestore {
            get {
                return ResourceManager.GetString("Log_ErrorDuringRestore", resourceCulture);
            }
        }

        public static string Log_FileIsLocked {
            get {
                return ResourceManager.GetString("Log_FileIsLocked", resourceCulture);
            }
        }

        public static string Log_FileWasDeleted {
            get {
                return ResourceManager.GetString("Log_FileWasDeleted", resourceCulture);
            }
        }

        public static string Log_Finished_Error {
            get {
                return ResourceManager.GetString("Log_Finished_Error", resourceCulture);
            }
        }

        public static string Log_Finished_FileAlreadyExists {
            get {
                return ResourceManager.GetString("Log_Finished_FileAlreadyExists", resourceCulture);
            }
        }

        public static string Log_Finished_FileIsLocked {
            get {
                return ResourceManager.GetString("Log_Finished_FileIsLocked", resourceCulture);
            }
        }

        public static string Log_Finished_FileWasDeleted {
            get {
                return ResourceManager.GetString("Log_Finished_FileWasDeleted", resourceCulture);
            }
        }

        public static string Log_Finished_Success {
            get {
                return ResourceManager.GetString("Log_Finished_Success", resourceCulture);
            }
        }

        public static string Log_RestoreCanceledByUser {
            get {
                return ResourceManager.GetString("Log_RestoreCanceledByUser", resourceCulture);
            }
        }

        public static string Log_RestoreFinished {
            get {
                return ResourceManager.GetString("Log_RestoreFinished", resourceCulture);
            }
        }

        public static string Log_RestoreFinished_Source {
            get {
                return ResourceManager.GetString("Log_RestoreFinished_Source", resourceCulture);
            }
        }

        public static string Log_RestoreStart {
            get {
                return ResourceManager.GetString("Log_RestoreStart", resourceCulture);
            }
        }

        public static string Log_RestoreStart_Source {
            get {
                return ResourceManager.GetString("Log_RestoreStart_Source", resourceCulture);
            }
        }

        public static string Log_RestoreStart_Target {
            get {
                return ResourceManager.GetString("Log_RestoreStart_Target", resourceCulture);
            }
        }

        public static string Log_RunBackup {
            get {
                return ResourceManager.GetString("Log_RunBackup", resourceCulture);
            }
        }

        public static string Log_RunRestore {
            get {
                return ResourceManager.GetString("Log_RunRestore", resourceCulture);
            }
        }

        public static string Log_RunScan {
            get {
                return ResourceManager.GetString("Log_RunScan", resourceCulture);
            }
        }

        public static string Log_RunSync {
            get {
                return ResourceManager.GetString("Log_RunSync", resourceCulture);
            }
        }

        public static string Log_ScanCanceledByUser {
            get {
                return ResourceManager.GetString("Log_ScanCanceledByUser", resourceCulture);
            }
        }

        public static string Log_ScanFinished {
            get {
                return ResourceManager.GetString("Log_ScanFinished", resourceCulture);
            }
        }

        public static string LogDialog_Title {
            get {
                return ResourceManager.GetString("LogDialog_Title", resourceCulture);
            }
        }

        public static string MainWindow_BackupJobItems {
            get {
                return ResourceManager.GetString("MainWindow_BackupJobItems", resourceCulture);
            }
        }

        public static string MainWindow_BackupJobItems_AddFile {
            get {
                return ResourceManager.GetString("MainWindow_BackupJobItems_AddFile", resourceCulture);
            }
        }

        public static string MainWindow_CloudFolders {
            get {
                return ResourceManager.GetString("MainWindow_CloudFolders", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_BackupCount_0 {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_BackupCount_0", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_BackupCount_1 {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_BackupCount_1", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_FolderCount_N {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_FolderCount_N", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_RestoreCount_0 {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_RestoreCount_0", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_RestoreCount_1 {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_RestoreCount_1", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_RestoreCount_N {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_RestoreCount_N", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_RestoreExplanation_NoBackupAvailable {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_RestoreExplanation_NoBackupAvailable", resourceCulture);
            }
        }

        public static string MainWindow_Dashboard_RestoreExplanation_Template {
            get {
                return ResourceManager.GetString("MainWindow_Dashboard_RestoreExplanation_Template", resourceCulture);
            }
        }

        public static string MainWindow_LicenseCheckError_Text {
            get {
                return ResourceManager.GetString("MainWindow_LicenseCheckError_Text", resourceCulture);
            }
        }

        public static string MainWindow_LicenseCheckError_Title {
            get {
                return ResourceManager.GetString("MainWindow_LicenseCheckError_Title", resourceCulture);
            }
        }

        public static string MainWindow_Log {
            get {
                return ResourceManager.GetString("MainWindow_Log", resourceCulture);
            }
        }

        public static string MainWindow_Notification_NoBackups {
            get {
                return ResourceManager.GetString("MainWindow_Notification_NoBackups", resourceCulture);
            }
        }

        public static string MainWindow_Notification_NoBackupsForMoreThanXDays {
            get {
                return ResourceManager.GetString("MainWindow_Notification_NoBackupsForMoreThanXDays", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Backup {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Backup", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Backup_Button {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Backup_Button", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Backup_Text {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Backup_Text", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Backup_Title {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Backup_Title", resourceCulture);
            }
        }

        public static string MainWindow_Overview_BackupAgain_Button {
            get {
                return ResourceManager.GetString("MainWindow_Overview_BackupAgain_Button", resourceCulture);
            }
        }

        public static string MainWindow_Overview_BackupAgain_Text {
            get {
                return ResourceManager.GetString("MainWindow_Overview_BackupAgain_Text", resourceCulture);
            }
        }

        public static string MainWindow_Overview_BackupAgain_Title {
            get {
                return ResourceManager.GetString("MainWindow_Overview_BackupAgain_Title", resourceCulture);
            }
        }

        public static string MainWindow_Overview_QuickBackup {
            get {
                return ResourceManager.GetString("MainWindow_Overview_QuickBackup", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Restore_Text {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Restore_Text", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Restore_Title {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Restore_Title", resourceCulture);
            }
        }

        public static string MainWindow_Overview_ShowBackups_Button {
            get {
                return ResourceManager.GetString("MainWindow_Overview_ShowBackups_Button", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Sync_Button {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Sync_Button", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Sync_Text {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Sync_Text", resourceCulture);
            }
        }

        public static string MainWindow_Overview_Sync_Title {
            get {
                return ResourceManager.GetString("MainWindow_Overview_Sync_Title", resourceCulture);
            }
        }

        public static string MainWindow_Restore {
            get {
                return ResourceManager.GetString("MainWindow_Restore", resourceCulture);
            }
        }

        public static string MainWindow_RunScan {
            get {
                return ResourceManager.GetString("MainWindow_RunScan", resourceCulture);
            }
        }

        public static string MainWindow_Scheduling {
            get {
                return ResourceManager.GetString("MainWindow_Scheduling", resourceCulture);
            }
        }

        public static string MainWindow_Setting_BackToHome {
            get {
                return ResourceManager.GetString("MainWindow_Setting_BackToHome", resourceCulture);
            }
        }

        public static string MainWindow_Settings {
            get {
                return ResourceManager.GetString("MainWindow_Settings", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_About {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_About", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Autostart {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Autostart", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_ExcludedFolders {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_ExcludedFolders", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_FileGroups {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_FileGroups", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Files {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Files", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Notifications {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Notifications", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Performance {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Performance", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_ProgramLocation {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_ProgramLocation", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Scheduling {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Scheduling", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_Target {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_Target", resourceCulture);
            }
        }

        public static string MainWindow_Settings_Tab_TargetFolders {
            get {
                return ResourceManager.GetString("MainWindow_Settings_Tab_TargetFolders", resourceCulture);
            }
        }

        public static string MainWindow_StatusBar_UpdateAvailable {
            get {
                return ResourceManager.GetString("MainWindow_StatusBar_UpdateAvailable", resourceCulture);
            }
        }

        public static string MainWindow_StatusBar_UpdateAvailable_Click {
            get {
                return ResourceManager.GetString("MainWindow_StatusBar_UpdateAvailable_Click", resourceCulture);
            }
        }

        public static string MainWindow_TargetPath_Backup {
            get {
                return ResourceManager.GetString("MainWindow_TargetPath_Backup", resourceCulture);
            }
        }

        public static string MainWindow_TargetPath_Restore {
            get {
                return ResourceManager.GetString("MainWindow_TargetPath_Restore", resourceCulture);
            }
        }

        public static string Menu_Add_Folder {
            get {
                return ResourceManager.GetString("Menu_Add_Folder", resourceCulture);
            }
        }

        public static string Menu_Add_Libraries {
            get {
                return ResourceManager.GetString("Menu_Add_Libraries", resourceCulture);
            }
        }

        public static string Menu_Add_Media {
            get {
                return ResourceManager.GetString("Menu_Add_Media", resourceCulture);
            }
        }

        public static string Menu_CancelBackup {
            get {
                return ResourceManager.GetString("Menu_CancelBackup", resourceCulture);
            }
        }

        public static string Menu_CancelRestore {
            get {
                return ResourceManager.GetString("Menu_CancelRestore", resourceCulture);
            }
        }

        public static string Menu_CancelSync {
            get {
                return ResourceManager.GetString("Menu_CancelSync", resourceCulture);
            }
        }

        public static string Menu_CreateBackup {
            get {
                return ResourceManager.GetString("Menu_CreateBackup", resourceCulture);
            }
        }

        public static string Menu_CreateBackupNow {
            get {
                return ResourceManager.GetString("Menu_CreateBackupNow", resourceCulture);
            }
        }

        public static string Menu_Exit {
            get {
                return ResourceManager.GetString("Menu_Exit", resourceCulture);
            }
        }

        public static string Menu_OpenApp {
            get {
                return ResourceManager.GetString("Menu_OpenApp", resourceCulture);
            }
        }

        public static string Menu_ShowAllBackups {
            get {
                return ResourceManager.GetString("Menu_ShowAllBackups", resourceCulture);
            }
        }

        public static string Menu_StartRecovery {
            get {
                return ResourceManager.GetString("Menu_StartRecovery", resourceCulture);
            }
        }

        public static string Msg_AddFolder_AlreadyExists {
            get {
                return ResourceManager.GetString("Msg_AddFolder_AlreadyExists", resourceCulture);
            }
        }

        public static string Msg_AddFolder_AlreadyExists_Title {
            get {
                return ResourceManager.GetString("Msg_AddFolder_AlreadyExists_Title", resourceCulture);
            }
        }

        public static string Nav_AddNewPair {
            get {
                return ResourceManager.GetString("Nav_AddNewPair", resourceCulture);
            }
        }

        public static string OnlineFiles_Ask {
            get {
                return ResourceManager.GetString("OnlineFiles_Ask", resourceCulture);
            }
        }

        public static string OnlineFiles_Detecting {
            get {
                return ResourceManager.GetString("OnlineFiles_Detecting", resourceCulture);
            }
        }

        public static string OnlineFiles_Detecting_Title {
            get {
                return ResourceManager.GetString("OnlineFiles_Detecting_Title", resourceCulture);
            }
        }

        public static string OnlineFiles_DownloadAll {
            get {
                return ResourceManager.GetString("OnlineFiles_DownloadAll", resourceCulture);
            }
        }

        public static string OnlineFiles_DownloadAll_Text {
            get {
                return ResourceManager.GetString("OnlineFiles_DownloadAll_Text", resourceCulture);
            }
        }

        public static string OnlineFiles_DownloadHint {
            get {
                return ResourceManager.GetString("OnlineFiles_DownloadHint", resourceCulture);
            }
        }

        public static string OnlineFiles_FreeSpace {
            get {
                return ResourceManager.GetString("OnlineFiles_FreeSpace", resourceCulture);
            }
        }

        public static string OnlineFiles_Heading {
            get {
                return ResourceManager.GetString("OnlineFiles_Heading", resourceCulture);
            }
        }

        public static string OnlineFiles_Intro {
            get {
                return ResourceManager.GetString("OnlineFiles_Intro", resourceCulture);
            }
        }

        public static string OnlineFiles_IntroWizard {
            get {
                return ResourceManager.GetString("OnlineFiles_IntroWizard", resourceCulture);
            }
        }

        public static string OnlineFiles_NotEnoughSpace {
            get {
                return ResourceManager.GetString("OnlineFiles_NotEnoughSpace", resourceCulture);
            }
        }

        public static string OnlineFiles_Preempt {
            get {
                return ResourceManager.GetString("OnlineFiles_Preempt", resourceCulture);
            }
        }

        public static string OnlineFiles_Setting {
            get {
                return ResourceManager.GetString("OnlineFiles_Setting", resourceCulture);
            }
        }

        public static string OnlineFiles_Skip {
            get {
                return ResourceManager.GetString("OnlineFiles_Skip", resourceCulture);
            }
        }

        public static string OnlineFiles_Skip_Text {
            get {
                return ResourceManager.GetString("OnlineFiles_Skip_Text", resourceCulture);
            }
        }

        public static string OnlineFiles_SkipHint {
            get {
                return ResourceManager.GetString("OnlineFiles_SkipHint", resourceCulture);
            }
        }

        public static string OnlineFiles_Smart {
            get {
                return ResourceManager.GetString("OnlineFiles_Smart", resourceCulture);
            }
        }

        public static string OnlineFiles_Smart_Text {
            get {
                return ResourceManager.GetString("OnlineFiles_Smart_Text", resourceCulture);
            }
        }

        public static string OnlineFiles_SmartHint {
            get {
                return ResourceManager.GetString("OnlineFiles_SmartHint", resourceCulture);
            }
        }

        public static string OnlineFiles_Summary {
            get {
                return ResourceManager.GetString("OnlineFiles_Summary", resourceCulture);
            }
        }

        public static string OnlineFiles_Title {
            get {
                return ResourceManager.GetString("OnlineFiles_Title", resourceCulture);
            }
        }

        public static string OnlineFiles_WillNotFit {
            get {
                return ResourceManager.GetString("OnlineFiles_WillNotFit", resourceCulture);
            }
        }

        public static string OnlineFiles_WillNotFit_More {
            get {
                return ResourceManager.GetString("OnlineFiles_WillNotFit_More", resourceCulture);
            }
        }

        public static string OnlineFiles_WillNotFit_Title {
            get {
                return ResourceManager.GetString("OnlineFiles_WillNotFit_Title", resourceCulture);
            }
        }
    }
}
