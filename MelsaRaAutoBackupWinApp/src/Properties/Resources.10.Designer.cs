namespace MelsaRa.AutoBackup.WinApp.Properties;

using System;


/// <summary>
///    Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
/// </summary>
// Diese Klasse ist von der StronglyTypedResourceBuilder
// -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert worden.
// Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
// mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
public partial class Resources
{

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Fair ähnelt.
    /// </summary>
    public static System.String Vault_Strength_Fair
    {
        get => ResourceManager.GetString("Vault_Strength_Fair", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Good ähnelt.
    /// </summary>
    public static System.String Vault_Strength_Good
    {
        get => ResourceManager.GetString("Vault_Strength_Good", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Strong ähnelt.
    /// </summary>
    public static System.String Vault_Strength_Strong
    {
        get => ResourceManager.GetString("Vault_Strength_Strong", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Weak ähnelt.
    /// </summary>
    public static System.String Vault_Strength_Weak
    {
        get => ResourceManager.GetString("Vault_Strength_Weak", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Unlock ähnelt.
    /// </summary>
    public static System.String Vault_Unlock_Button
    {
        get => ResourceManager.GetString("Vault_Unlock_Button", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die This password does not unlock this backup ähnelt.
    /// </summary>
    public static System.String Vault_Unlock_Failed
    {
        get => ResourceManager.GetString("Vault_Unlock_Failed", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die This backup is encrypted. Enter the password that was set when it was created. ähnelt.
    /// </summary>
    public static System.String Vault_Unlock_Header
    {
        get => ResourceManager.GetString("Vault_Unlock_Header", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Encrypted Backup ähnelt.
    /// </summary>
    public static System.String Vault_Unlock_Title
    {
        get => ResourceManager.GetString("Vault_Unlock_Title", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Use recovery key ähnelt.
    /// </summary>
    public static System.String Vault_UseRecoveryKey
    {
        get => ResourceManager.GetString("Vault_UseRecoveryKey", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Create an encrypted backup ähnelt.
    /// </summary>
    public static System.String Vault_Wizard_Heading
    {
        get => ResourceManager.GetString("Vault_Wizard_Heading", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die The password and recovery key are shown once. Write both down and keep them in two different places. There is no way to recover a lost password. ähnelt.
    /// </summary>
    public static System.String Vault_Wizard_OneTime
    {
        get => ResourceManager.GetString("Vault_Wizard_OneTime", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Version: {0} ähnelt.
    /// </summary>
    public static System.String VersionTemplate
    {
        get => ResourceManager.GetString("VersionTemplate", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Codename: ähnelt.
    /// </summary>
    public static System.String WindowsVersion_Codename
    {
        get => ResourceManager.GetString("WindowsVersion_Codename", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Edition: ähnelt.
    /// </summary>
    public static System.String WindowsVersion_Edition
    {
        get => ResourceManager.GetString("WindowsVersion_Edition", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die OS build: ähnelt.
    /// </summary>
    public static System.String WindowsVersion_OSBuild
    {
        get => ResourceManager.GetString("WindowsVersion_OSBuild", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die System type: ähnelt.
    /// </summary>
    public static System.String WindowsVersion_SystemType
    {
        get => ResourceManager.GetString("WindowsVersion_SystemType", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Version: ähnelt.
    /// </summary>
    public static System.String WindowsVersion_Version
    {
        get => ResourceManager.GetString("WindowsVersion_Version", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Accept ähnelt.
    /// </summary>
    public static System.String Wizard_Accept
    {
        get => ResourceManager.GetString("Wizard_Accept", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Add ähnelt.
    /// </summary>
    public static System.String Wizard_AddPair
    {
        get => ResourceManager.GetString("Wizard_AddPair", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Backup ähnelt.
    /// </summary>
    public static System.String Wizard_Backup
    {
        get => ResourceManager.GetString("Wizard_Backup", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Cancel ähnelt.
    /// </summary>
    public static System.String Wizard_Cancel
    {
        get => ResourceManager.GetString("Wizard_Cancel", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Cancel search ähnelt.
    /// </summary>
    public static System.String Wizard_CancelScan
    {
        get => ResourceManager.GetString("Wizard_CancelScan", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Finish ähnelt.
    /// </summary>
    public static System.String Wizard_Finish
    {
        get => ResourceManager.GetString("Wizard_Finish", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Next ähnelt.
    /// </summary>
    public static System.String Wizard_Next
    {
        get => ResourceManager.GetString("Wizard_Next", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Previous ähnelt.
    /// </summary>
    public static System.String Wizard_Previous
    {
        get => ResourceManager.GetString("Wizard_Previous", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Restore&#x9;ähnelt.
    /// </summary>
    public static System.String Wizard_Restore
    {
        get => ResourceManager.GetString("Wizard_Restore", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Save ähnelt.
    /// </summary>
    public static System.String Wizard_Save
    {
        get => ResourceManager.GetString("Wizard_Save", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Save only ähnelt.
    /// </summary>
    public static System.String Wizard_SaveOnly
    {
        get => ResourceManager.GetString("Wizard_SaveOnly", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Scanning the files of both sides. The results shown are based on the data of the last scan. ähnelt.
    /// </summary>
    public static System.String Wizard_Scan_Explanation
    {
        get => ResourceManager.GetString("Wizard_Scan_Explanation", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Select files and/or folders ähnelt.
    /// </summary>
    public static System.String Wizard_SelectFilesAndFolders
    {
        get => ResourceManager.GetString("Wizard_SelectFilesAndFolders", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Keep them in Sync ähnelt.
    /// </summary>
    public static System.String Wizard_StartProtecting
    {
        get => ResourceManager.GetString("Wizard_StartProtecting", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Sync ähnelt.
    /// </summary>
    public static System.String Wizard_Sync
    {
        get => ResourceManager.GetString("Wizard_Sync", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Current Folder ähnelt.
    /// </summary>
    public static System.String ProgressPage_Progress_CurrentSubfolder
    {
        get => ResourceManager.GetString("ProgressPage_Progress_CurrentSubfolder", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die {0}:
    ///{1} ähnelt.
    /// </summary>
    public static System.String ProgressDialog_FailedFiles_Template
    {
        get => ResourceManager.GetString("ProgressDialog_FailedFiles_Template", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Show report ähnelt.
    /// </summary>
    public static System.String ProgressPage_Error_ShowReportLive
    {
        get => ResourceManager.GetString("ProgressPage_Error_ShowReportLive", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Live view – anything shown here may change while the run is still working. ähnelt.
    /// </summary>
    public static System.String Report_Live_Note
    {
        get => ResourceManager.GetString("Report_Live_Note", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Running — Live view ähnelt.
    /// </summary>
    public static System.String Report_Live_Running
    {
        get => ResourceManager.GetString("Report_Live_Running", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die More Information ähnelt.
    /// </summary>
    public static System.String Report_MoreInformation
    {
        get => ResourceManager.GetString("Report_MoreInformation", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Quiet folder ähnelt.
    /// </summary>
    public static System.String QuietList_Name
    {
        get => ResourceManager.GetString("QuietList_Name", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Quiet folders ähnelt.
    /// </summary>
    public static System.String Report_Section_Quiet
    {
        get => ResourceManager.GetString("Report_Section_Quiet", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Add to Quiet List… ähnelt.
    /// </summary>
    public static System.String Report_QuietList_Add
    {
        get => ResourceManager.GetString("Report_QuietList_Add", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Remove from Quiet List ähnelt.
    /// </summary>
    public static System.String Report_QuietList_Remove
    {
        get => ResourceManager.GetString("Report_QuietList_Remove", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Stop reporting these files: they will no longer appear in the report. ähnelt.
    /// </summary>
    public static System.String Report_QuietList_Tooltip
    {
        get => ResourceManager.GetString("Report_QuietList_Tooltip", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die These files no longer appear in the report – until you remove a folder from the list again. ähnelt.
    /// </summary>
    public static System.String Detail_QuietList_Hint
    {
        get => ResourceManager.GetString("Detail_QuietList_Hint", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die A file no longer appears in the report – until you remove the folder from the list again. ähnelt.
    /// </summary>
    public static System.String Detail_QuietList_Hint_One
    {
        get => ResourceManager.GetString("Detail_QuietList_Hint_One", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Last run: {0}. ähnelt.
    /// </summary>
    public static System.String Detail_QuietList_LastRun
    {
        get => ResourceManager.GetString("Detail_QuietList_LastRun", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Last run: {0}. ähnelt.
    /// </summary>
    public static System.String Detail_QuietList_LastRun_One
    {
        get => ResourceManager.GetString("Detail_QuietList_LastRun_One", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Manage quiet folders… ähnelt.
    /// </summary>
    public static System.String Detail_QuietList_Manage
    {
        get => ResourceManager.GetString("Detail_QuietList_Manage", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Quiet folders ähnelt.
    /// </summary>
    public static System.String QuietListDialog_Title
    {
        get => ResourceManager.GetString("QuietListDialog_Title", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die To keep the report readable for everyone, reporting is turned off for all files inside these folders. ähnelt.
    /// </summary>
    public static System.String QuietListDialog_Intro
    {
        get => ResourceManager.GetString("QuietListDialog_Intro", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Remove ähnelt.
    /// </summary>
    public static System.String QuietListDialog_Remove
    {
        get => ResourceManager.GetString("QuietListDialog_Remove", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die No folders on the quiet list. ähnelt.
    /// </summary>
    public static System.String QuietListDialog_Empty
    {
        get => ResourceManager.GetString("QuietListDialog_Empty", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die What should the backup do with files that are deleted or replaced in the structure? ähnelt.
    /// </summary>
    public static System.String SyncPair_Disposal_Info
    {
        get => ResourceManager.GetString("SyncPair_Disposal_Info", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Move to Recycle Bin ähnelt.
    /// </summary>
    public static System.String SyncPair_Disposal_RecycleBin
    {
        get => ResourceManager.GetString("SyncPair_Disposal_RecycleBin", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Delete permanently ähnelt.
    /// </summary>
    public static System.String SyncPair_Disposal_Permanent
    {
        get => ResourceManager.GetString("SyncPair_Disposal_Permanent", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die The recycle bin is full or not available, so these items were deleted permanently. ähnelt.
    /// </summary>
    public static System.String Report_RecycleFallback_Note
    {
        get => ResourceManager.GetString("Report_RecycleFallback_Note", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Result: cleanup finished ähnelt.
    /// </summary>
    public static System.String ProgressPage_Result_SpaceReclaimed
    {
        get => ResourceManager.GetString("ProgressPage_Result_SpaceReclaimed", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Result: cleanup finished with followup line ähnelt.
    /// </summary>
    public static System.String ProgressPage_Result_SpaceNotReclaimed
    {
        get => ResourceManager.GetString("ProgressPage_Result_SpaceNotReclaimed", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Deleted folders ähnelt.
    /// </summary>
    public static System.String Report_SpaceReclaim_Deleted
    {
        get => ResourceManager.GetString("Report_SpaceReclaim_Deleted", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die Left untouched ähnelt.
    /// </summary>
    public static System.String Report_SpaceReclaim_Skipped
    {
        get => ResourceManager.GetString("Report_SpaceReclaim_Skipped", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die The marked items will be deleted permanently with {0} when you choose Next. ähnelt.
    /// </summary>
    public static System.String SyncPreview_ConfirmDelete_Permanent_Text
    {
        get => ResourceManager.GetString("SyncPreview_ConfirmDelete_Permanent_Text", resourceCulture);
    }

    /// <summary>
    ///    Sucht eine lokalisierte Zeichenfolge, die The deleted files cannot be recovered. ähnelt.
    /// </summary>
    public static System.String SyncPreview_DeleteWarning_Permanent
    {
        get => ResourceManager.GetString("SyncPreview_DeleteWarning_Permanent", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Backup items data grid.
    /// </summary>
    public static System.String BackupItemsDataGrid_Description
    {
        get => ResourceManager.GetString("BackupItemsDataGrid_Description", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Backup items data grid.
    /// </summary>
    public static System.String BackupItemsDataGrid_Title
    {
        get => ResourceManager.GetString("BackupItemsDataGrid_Title", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Data grid column source.
    /// </summary>
    public static System.String RestoreControl_DataGrid_Column_Source_Header
    {
        get => ResourceManager.GetString("RestoreControl_DataGrid_Column_Source_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Backups overview.
    /// </summary>
    public static System.String RestoreControl_TabItem_BackupsOverview_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_BackupsOverview_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Restore from.
    /// </summary>
    public static System.String RestoreControl_TabItem_RestoreFrom_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_RestoreFrom_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Restore progress.
    /// </summary>
    public static System.String RestoreControl_TabItem_RestoreProgress_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_RestoreProgress_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Restore to.
    /// </summary>
    public static System.String RestoreControl_TabItem_RestoreTo_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_RestoreTo_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Select files to restore.
    /// </summary>
    public static System.String RestoreControl_TabItem_SelectFilesToRestore_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_SelectFilesToRestore_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Summary.
    /// </summary>
    public static System.String RestoreControl_TabItem_Summary_Header
    {
        get => ResourceManager.GetString("RestoreControl_TabItem_Summary_Header", resourceCulture);
    }

    /// <summary>
    ///    Looks up a localized string similar to Summary.
    /// </summary>
    public static System.String RestoreDialog_Summary_Title
    {
        get => ResourceManager.GetString("RestoreDialog_Summary_Title", resourceCulture);
    }
}
