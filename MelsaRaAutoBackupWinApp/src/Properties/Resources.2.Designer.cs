namespace MelsaRa.AutoBackup.WinApp.Properties {
    using MelsaRa.Shared.Lib.Base.Localization;
    public partial class Resources {

        /// <summary>
        ///   Looks up a localized string similar to Ausgewählte Dateien sind zu groß.
        /// </summary>
        public static string BackupDialog_SelectFiles_NotEnoughDiskSpace_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_SelectFiles_NotEnoughDiskSpace_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sie können die Vorlage jederzeit nachträglich verändert, indem Sie die Eigenschaften der Sicherung ändern..
        /// </summary>
        public static string BackupDialog_Summary_Explanation1 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Explanation1", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hinweis: Dieses Programm speichert nur Sicherungsvorlagen, führt aber noch keine Sicherung aus. Sie können die Sicherung später ausführen, indem Sie in der Liste auf Datensicherung durchführen klicken..
        /// </summary>
        public static string BackupDialog_Summary_Explanation2 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Explanation2", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zeitplan.
        /// </summary>
        public static string BackupDialog_Summary_Scheduling {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Scheduling", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Chekoutliste an&amp;legen und nach jeder Sicherung automatisch am eingestellten Datum ausführen.
        /// </summary>
        public static string BackupDialog_Summary_Scheduling_CheckBox {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Scheduling_CheckBox", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherungsvorlage.
        /// </summary>
        public static string BackupDialog_Summary_SelectedFiles {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_SelectedFiles", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sie haben die nachstehende Sicherungsvorlage erstellt..
        /// </summary>
        public static string BackupDialog_Summary_SelectedFiles_Template {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_SelectedFiles_Template", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quellordner.
        /// </summary>
        public static string BackupDialog_Summary_Source {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Source", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sie möchten die Dateien aus dem Quellordner {0} sichern..
        /// </summary>
        public static string BackupDialog_Summary_Source_Template {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Source_Template", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zielordner.
        /// </summary>
        public static string BackupDialog_Summary_Target {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupDialog_Summary_Target", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bitte entfernen Sie zunächst die folgenden {0} Sicherungsvorlage(n) aus dem Stammverzeichnis.
        /// </summary>
        public static string BackupItems_RemoveNRootBackupSets {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItems_RemoveNRootBackupSets", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bitte entfernen Sie zunächst die folgende Sicherungsvorlage.
        /// </summary>
        public static string BackupItems_RemoveOneBackupSet {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItems_RemoveOneBackupSet", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bitte entfernen Sie zunächst die folgende Sicherungsvorlage aus dem Stammverzeichnis.
        /// </summary>
        public static string BackupItems_RemoveRootBackupSet {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItems_RemoveRootBackupSet", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherungsvorlage entfernen.
        /// </summary>
        public static string BackupItems_RemoveTitle {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItems_RemoveTitle", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Leere Sicherungsliste({0}).
        /// </summary>
        public static string BackupItemsDataGrid_Empty_Text {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Empty_Text", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keine Einträge verfügbar.
        /// </summary>
        public static string BackupItemsDataGrid_Empty_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Empty_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Erstelldatum.
        /// </summary>
        public static string BackupItemsDataGrid_Header_CreationTime {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Header_CreationTime", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beschreibung.
        /// </summary>
        public static string BackupItemsDataGrid_Header_Description {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Header_Description", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Anzahl Dateien (gesamt).
        /// </summary>
        public static string BackupItemsDataGrid_Header_FileCountTotal {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Header_FileCountTotal", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Gesamtgröße der Dateien.
        /// </summary>
        public static string BackupItemsDataGrid_Header_FileLengthTotal {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupItemsDataGrid_Header_FileLengthTotal", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Erstellt.
        /// </summary>
        public static string BackupJob_DateCreated {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_DateCreated", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zuletzt geändert.
        /// </summary>
        public static string BackupJob_DateModified {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_DateModified", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Inaktiv.
        /// </summary>
        public static string BackupJob_Disabled {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Disabled", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aktiv.
        /// </summary>
        public static string BackupJob_Enabled {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Enabled", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quellordner berücksichtigen.
        /// </summary>
        public static string BackupJob_Explanation_Folder {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Explanation_Folder", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dateitypen.
        /// </summary>
        public static string BackupJob_FileGroup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_FileGroup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alle Dateien.
        /// </summary>
        public static string BackupJob_FileGroup_AllowAllFiles {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_FileGroup_AllowAllFiles", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Nur ausgewählte Dateiendungen.
        /// </summary>
        public static string BackupJob_FileGroup_AllowOnlySelectedFiles {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_FileGroup_AllowOnlySelectedFiles", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Kommentar.
        /// </summary>
        public static string BackupJob_Note {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Note", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Quellordner synchronisieren.
        /// </summary>
        public static string BackupJob_SourceItem {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_SourceItem", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string BackupJob_Status {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Status", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unterordner ebenfalls berücksichtigen.
        /// </summary>
        public static string BackupJob_SynchronizeSubfolders {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_SynchronizeSubfolders", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zielordner.
        /// </summary>
        public static string BackupJob_Target {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Target", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to - Freier Speicherplatz: {0} frei
        ///- Gesamtgröße: {1}
        ///- Dateisystem: {2}
        ///- Volumebezeichnung: {3}.
        /// </summary>
        public static string BackupJob_Target_DriveInfo_Template {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Target_DriveInfo_Template", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Beim nächsten Backup-Job wird automatisch ein Ordner unter diesem Zielordner angelegt.
        /// </summary>
        public static string BackupJob_Target_FolderWillBeCreated {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Target_FolderWillBeCreated", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherungsvorlage hinzufügen.
        /// </summary>
        public static string BackupJob_Title_Add {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Title_Add", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherungsvorlage bearbeiten.
        /// </summary>
        public static string BackupJob_Title_Edit {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJob_Title_Edit", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weitere Optionen.
        /// </summary>
        public static string BackupJobDialog_TabItem_Advanced {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobDialog_TabItem_Advanced", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Datei-Einstellungen.
        /// </summary>
        public static string BackupJobDialog_TabItem_FileGroups {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobDialog_TabItem_FileGroups", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Allgemeines.
        /// </summary>
        public static string BackupJobDialog_TabItem_General {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobDialog_TabItem_General", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional Source Files.
        /// </summary>
        public static string BackupJobItem_AddFile_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_AddFile_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Additional Source Folder.
        /// </summary>
        public static string BackupJobItem_AddFolder_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_AddFolder_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Source File / Folder.
        /// </summary>
        public static string BackupJobItem_Edit_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_Edit_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open Root Folder.
        /// </summary>
        public static string BackupJobItem_OpenFolder_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_OpenFolder_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Refresh File / Folder Scan.
        /// </summary>
        public static string BackupJobItem_Refresh_Tooltip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_Refresh_Tooltip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Source Files / Folders.
        /// </summary>
        public static string BackupJobItem_Remove_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_Remove_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sie möchten die {0} Einstellungen unwiederbringlich entfernen..
        /// </summary>
        public static string BackupJobItem_RemoveManyBackupJobItems {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_RemoveManyBackupJobItems", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sie möchten die Einstellungen unwiederbringlich entfernen..
        /// </summary>
        public static string BackupJobItem_RemoveOneBackupJobItem {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_RemoveOneBackupJobItem", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zielordnereinstellungen entfernen.
        /// </summary>
        public static string BackupJobItem_RemoveTitle {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_RemoveTitle", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Refresh File / Folder Scan.
        /// </summary>
        public static string BackupJobItem_RunScan_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItem_RunScan_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Anzahl Dateien.
        /// </summary>
        public static string BackupJobItems_Header_Files {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItems_Header_Files", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verzeichnis.
        /// </summary>
        public static string BackupJobItems_Header_Location {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItems_Header_Location", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cloud-Only entfernt.
        /// </summary>
        public static string BackupJobItems_Header_OnlineOnly {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItems_Header_OnlineOnly", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (Cloud-Only entfernt.) .
        /// </summary>
        public static string BackupJobItems_OnlineOnly_Suffix {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItems_OnlineOnly_Suffix", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Leere Backup-Source-Liste.
        /// </summary>
        public static string BackupJobItemsDataGrid_Empty_Text {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItemsDataGrid_Empty_Text", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keine Einträge verfügbar.
        /// </summary>
        public static string BackupJobItemsDataGrid_Empty_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobItemsDataGrid_Empty_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Keine zu sichernden Dateien.
        /// </summary>
        public static string BackupJobs_NoFilesToBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobs_NoFilesToBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Suche wird aktualisiert....
        /// </summary>
        public static string BackupJobs_RefreshScan {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobs_RefreshScan", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Bitte wählen Sie dazu mindestens eine Sicherungsvorlage aus..
        /// </summary>
        public static string BackupJobs_SelectAtLeastOneJob {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupJobs_SelectAtLeastOneJob", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Die Datensicherung wurde abgebrochen..
        /// </summary>
        public static string BackupProgress_Cancelled {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgress_Cancelled", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Die Datensicherung wurde fertiggestellt..
        /// </summary>
        public static string BackupProgress_Completed {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgress_Completed", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File count.
        /// </summary>
        public static string BackupProgressDialog_FileCount {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_FileCount", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File size.
        /// </summary>
        public static string BackupProgressDialog_FileSize {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_FileSize", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Aktion.
        /// </summary>
        public static string BackupProgressDialog_Operation {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_Operation", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Source file name.
        /// </summary>
        public static string BackupProgressDialog_SourceFileName {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_SourceFileName", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zieldatei.
        /// </summary>
        public static string BackupProgressDialog_Target {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_Target", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Datensicherung wird durchgeführt, bitte warten....
        /// </summary>
        public static string BackupProgressDialog_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupProgressDialog_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zurücksetzen.
        /// </summary>
        public static string BackupSources_Reset {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupSources_Reset", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Detailiert.
        /// </summary>
        public static string BackupSources_ViewDetails {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupSources_ViewDetails", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Kacheln.
        /// </summary>
        public static string BackupSources_ViewTiles {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("BackupSources_ViewTiles", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Kopiert.
        /// </summary>
        public static string Band_Copied {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Band_Copied", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alle Dateien: {0}. Kopierte Dateien: {1}..
        /// </summary>
        public static string Band_PairAndDetail {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Band_PairAndDetail", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} %.
        /// </summary>
        public static string Band_Percent {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Band_Percent", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to --- Details anzeigen ---
        ///
        ///Herausfinden, welche Dateien kopiert wurden..
        /// </summary>
        public static string Band_ShowDetails_ToolTip {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Band_ShowDetails_ToolTip", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherung läuft.
        /// </summary>
        public static string Breadcrumb_Running {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Breadcrumb_Running", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sicherung läuft: {0}%.
        /// </summary>
        public static string Breadcrumb_RunningBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Breadcrumb_RunningBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Back.
        /// </summary>
        public static string Button_Back {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Back", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Durchsuchen....
        /// </summary>
        public static string Button_BrowseForFolder {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_BrowseForFolder", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Abbrechen.
        /// </summary>
        public static string Button_Cancel {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Cancel", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Schließen.
        /// </summary>
        public static string Button_Close {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Close", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Kompakt.
        /// </summary>
        public static string Button_Compact {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Compact", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weiter.
        /// </summary>
        public static string Button_Continue {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Continue", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weiterhin im Hintergrund ausführen.
        /// </summary>
        public static string Button_ContinueInBackground {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_ContinueInBackground", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Erweitert.
        /// </summary>
        public static string Button_Expand {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Expand", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fertigstellen.
        /// </summary>
        public static string Button_Finish {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Finish", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ignorieren.
        /// </summary>
        public static string Button_Ignore {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Ignore", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alle Fehler bei der Datensicherung ignorieren.
        /// </summary>
        public static string Button_IgnoreAll {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_IgnoreAll", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weiter.
        /// </summary>
        public static string Button_Next {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Next", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Nein.
        /// </summary>
        public static string Button_No {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_No", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string Button_OK {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_OK", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Zielordner öffnen....
        /// </summary>
        public static string Button_OpenTargetFolder {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_OpenTargetFolder", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pausieren.
        /// </summary>
        public static string Button_Pause {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Pause", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wiederholen.
        /// </summary>
        public static string Button_Retry {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Retry", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Protokoll anzeigen....
        /// </summary>
        public static string Button_ShowLog {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_ShowLog", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ja.
        /// </summary>
        public static string Button_Yes {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Button_Yes", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AutoBackup läuft im Hintergrund noch weiter, falls Sie es mit Erweitert... vorher so eingestellt haben..
        /// </summary>
        public static string Close_KeepRunning_Message {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Close_KeepRunning_Message", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Von AutoBackup.
        /// </summary>
        public static string Close_KeepRunning_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Close_KeepRunning_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Backups running...
        /// </summary>
        public static string Close_TrayNotice {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Close_TrayNotice", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Klicken Sie auf + um ein Konto hinzuzufügen, das Sie für Ihre Sicherungen verwenden können..
        /// </summary>
        public static string Cloud_NoAccounts_Text {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Cloud_NoAccounts_Text", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cloud Explorer.
        /// </summary>
        public static string Cloud_NoAccounts_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Cloud_NoAccounts_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hilfe benötigt? Kontaktieren Sie uns gerne.
        /// </summary>
        public static string Crash_Contact {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_Contact", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Details kopieren.
        /// </summary>
        public static string Crash_CopyDetails {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_CopyDetails", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Details:.
        /// </summary>
        public static string Crash_Details {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_Details", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ein unerwarteter Fehler trat auf. Das Programm wird nun beendet. Es tut uns leid - starten Sie das Programm bitte erneut..
        /// </summary>
        public static string Crash_Intro {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_Intro", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Log Ordner öffnen.
        /// </summary>
        public static string Crash_OpenFolder {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_OpenFolder", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unerwarteter Fehler (2.0).
        /// </summary>
        public static string Crash_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Crash_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Backup completed.
        /// </summary>
        public static string Dashboard_Activity_BackupCompleted {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Activity_BackupCompleted", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Deleted file not found in source, so it was removed from backup.
        /// </summary>
        public static string Dashboard_Activity_CleanedUp {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Activity_CleanedUp", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Back up now.
        /// </summary>
        public static string Dashboard_Button_BackUpNow {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Button_BackUpNow", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Restore selected.
        /// </summary>
        public static string Dashboard_Button_Restore {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Button_Restore", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Protected Folders.
        /// </summary>
        public static string Dashboard_Info_ProtectedFolders {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Info_ProtectedFolders", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Protected since.
        /// </summary>
        public static string Dashboard_Info_ProtectedSince {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Info_ProtectedSince", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please create a new UserData folder at a safe location..
        /// </summary>
        public static string Dashboard_InvalidPath_Text1 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_InvalidPath_Text1", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The UserData folder configuration at {0} might be corrupted..
        /// </summary>
        public static string Dashboard_InvalidPath_Text2 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_InvalidPath_Text2", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid UserData Folder.
        /// </summary>
        public static string Dashboard_InvalidPath_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_InvalidPath_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} more locations.
        /// </summary>
        public static string Dashboard_LocationsMore {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_LocationsMore", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Backups.
        /// </summary>
        public static string Dashboard_Metric_Backups {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Backups", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to changed.
        /// </summary>
        public static string Dashboard_Metric_Changed {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Changed", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files.
        /// </summary>
        public static string Dashboard_Metric_Files {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Files", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sources.
        /// </summary>
        public static string Dashboard_Metric_Folders {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Folders", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Last backup.
        /// </summary>
        public static string Dashboard_Metric_LastBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_LastBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Next backup.
        /// </summary>
        public static string Dashboard_Metric_NextBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_NextBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Next sync.
        /// </summary>
        public static string Dashboard_Metric_NextSync {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_NextSync", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Total size.
        /// </summary>
        public static string Dashboard_Metric_Size {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Size", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Storage.
        /// </summary>
        public static string Dashboard_Metric_Storage {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Storage", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Syncs.
        /// </summary>
        public static string Dashboard_Metric_Syncs {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_Syncs", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to To protect.
        /// </summary>
        public static string Dashboard_Metric_ToProtect {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Metric_ToProtect", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Nothing recent yet.
        /// </summary>
        public static string Dashboard_NoActivity {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_NoActivity", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Protected locations.
        /// </summary>
        public static string Dashboard_ProtectedLocations {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_ProtectedLocations", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Recent backup activity.
        /// </summary>
        public static string Dashboard_RecentActivity {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_RecentActivity", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select path to cypher (host) and plain (mount) UserData folder:.
        /// </summary>
        public static string Dashboard_SelectPath_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_SelectPath_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Your Storage.
        /// </summary>
        public static string Dashboard_StorageCard_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_StorageCard_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} of {1} free.
        /// </summary>
        public static string Dashboard_TargetPath_Template {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_TargetPath_Template", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to View backup history.
        /// </summary>
        public static string Dashboard_ViewHistory {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_ViewHistory", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Setup ready. Protect a folder of yours.
        /// </summary>
        public static string Dashboard_Welcome_Text1 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Welcome_Text1", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to it is checked for changes every hour and safely copied to your backup place..
        /// </summary>
        public static string Dashboard_Welcome_Text2 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Welcome_Text2", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Every file is compressed and encrypted before it leaves your PC - so cloud backups, external drives or shared NAS are all impossible to read..
        /// </summary>
        public static string Dashboard_Welcome_Text3 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Welcome_Text3", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Welcome to AutoBackup!.
        /// </summary>
        public static string Dashboard_Welcome_Title {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Dashboard_Welcome_Title", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Last Backup.
        /// </summary>
        public static string DashboardInfoControl_LastBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardInfoControl_LastBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Never.
        /// </summary>
        public static string DashboardInfoControl_LastBackup_Never {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardInfoControl_LastBackup_Never", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Last Target.
        /// </summary>
        public static string DashboardInfoControl_LastTargetUsed {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardInfoControl_LastTargetUsed", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Next Backup.
        /// </summary>
        public static string DashboardInfoControl_NextBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardInfoControl_NextBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Backup now....
        /// </summary>
        public static string DashboardItem_ExecuteBackup {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardItem_ExecuteBackup", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change Schedule.
        /// </summary>
        public static string DashboardItem_Scheduling_ChangeSchedule {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardItem_Scheduling_ChangeSchedule", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to In about {0}.
        /// </summary>
        public static string DashboardItem_Scheduling_NextRun_Template {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardItem_Scheduling_NextRun_Template", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change.
        /// </summary>
        public static string DashboardTargetControl_Change_ButtonText {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("DashboardTargetControl_Change_ButtonText", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checking...
        /// </summary>
        public static string Detail_Changed_Checking {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Changed_Checking", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Changes waiting.
        /// </summary>
        public static string Detail_Changed_Label {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Changed_Label", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} changed since the last backup.
        /// </summary>
        public static string Detail_Changed_Summary {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Changed_Summary", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not checked yet.
        /// </summary>
        public static string Detail_Changed_Unknown {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Changed_Unknown", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Everything is backed up.
        /// </summary>
        public static string Detail_Changed_UpToDate {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Changed_UpToDate", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Folders.
        /// </summary>
        public static string Detail_FoldersSection {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_FoldersSection", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Every file is compressed and encrypted before it leaves your PC.
        /// </summary>
        public static string Detail_Intro {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Intro", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string Detail_Name {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Name", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open.
        /// </summary>
        public static string Detail_OpenFolder {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_OpenFolder", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can rename this so you recognize it at a glance..
        /// </summary>
        public static string Detail_RenameHint {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_RenameHint", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You can rename this so you recognize it at a glance.
        /// </summary>
        public static string Detail_RenameHint_Sync {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_RenameHint_Sync", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Schedule:.
        /// </summary>
        public static string Detail_Schedule {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Continuous.
        /// </summary>
        public static string Detail_Schedule_Continuous {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Continuous", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Daily.
        /// </summary>
        public static string Detail_Schedule_Daily {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Daily", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Every 15 Minutes.
        /// </summary>
        public static string Detail_Schedule_Every15 {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Every15", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hourly.
        /// </summary>
        public static string Detail_Schedule_Hourly {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Hourly", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Monthly.
        /// </summary>
        public static string Detail_Schedule_Monthly {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Monthly", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Weekly.
        /// </summary>
        public static string Detail_Schedule_Weekly {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Schedule_Weekly", resourceCulture)));
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target:.
        /// </summary>
        public static string Detail_Target {
            get {
                return ((string)(global::MelsaRa.AutoBackup.WinApp.Properties.Resources.ResourceManager.GetString("Detail_Target", resourceCulture)));
            }
        }
    }
}
