#pragma warning disable 1591

namespace MelsaRa.Shared.Lib.DiskControls.Properties {
    using MelsaRa.Shared.Lib.Base.Localization;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::MelsaRa.Shared.Lib.Base.Localization.CustomResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::MelsaRa.Shared.Lib.Base.Localization.CustomResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::MelsaRa.Shared.Lib.Base.Localization.CustomResourceManager temp = new global::MelsaRa.Shared.Lib.Base.Localization.CustomResourceManager("MelsaRa.Shared.Lib.DiskControls.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string BackupDestinations_AddCardSubtitle {
            get {
                return ResourceManager.GetString("BackupDestinations_AddCardSubtitle", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddCardSubtitle_NoCloud {
            get {
                return ResourceManager.GetString("BackupDestinations_AddCardSubtitle_NoCloud", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddDestination {
            get {
                return ResourceManager.GetString("BackupDestinations_AddDestination", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_AvailableDrives {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_AvailableDrives", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_FitsBackup {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_FitsBackup", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_FolderPath {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_FolderPath", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_Information {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_Information", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_NoDrives {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_NoDrives", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_NotEnoughForBackup {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_NotEnoughForBackup", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_NoUsbDrives {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_NoUsbDrives", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_SelectFolder {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_SelectFolder", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_SelectFolder_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_SelectFolder_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_SpaceInfo {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_SpaceInfo", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_Title {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_Title", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddLocalFolder_UsbDrives {
            get {
                return ResourceManager.GetString("BackupDestinations_AddLocalFolder_UsbDrives", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_ConnectionSettings {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_ConnectionSettings", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_ConnectionSettings_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_ConnectionSettings_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_ServerAddress {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_ServerAddress", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_ShareName {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_ShareName", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_Title {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_Title", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddNetworkShare_UserName {
            get {
                return ResourceManager.GetString("BackupDestinations_AddNetworkShare_UserName", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_AccessKeyId {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_AccessKeyId", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_BucketName {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_BucketName", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_DisplayName {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_DisplayName", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_PathPrefix {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_PathPrefix", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_Region {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_Region", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_SecretAccessKey {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_SecretAccessKey", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_ServiceUrl {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_ServiceUrl", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_Title {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_Title", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddS3_UseSsl {
            get {
                return ResourceManager.GetString("BackupDestinations_AddS3_UseSsl", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_BasePath {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_BasePath", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_DisplayName {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_DisplayName", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_Port {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_Port", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_ServerUrl {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_ServerUrl", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_Title {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_Title", resourceCulture);
            }
        }
        
        public static string BackupDestinations_AddWebDav_UseSsl {
            get {
                return ResourceManager.GetString("BackupDestinations_AddWebDav_UseSsl", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Browse {
            get {
                return ResourceManager.GetString("BackupDestinations_Browse", resourceCulture);
            }
        }
        
        public static string BackupDestinations_CapacityUnknown {
            get {
                return ResourceManager.GetString("BackupDestinations_CapacityUnknown", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_AuthFailed {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_AuthFailed", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_BucketNotFound {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_BucketNotFound", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionSuccessful_Region {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionSuccessful_Region", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_NoWritePermission {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_NoWritePermission", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_QuotaExceeded {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_QuotaExceeded", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_PathNotFound {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_PathNotFound", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_CertificateError {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_CertificateError", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_HostUnreachable {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_HostUnreachable", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionFailed_Timeout {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionFailed_Timeout", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ConnectionSuccessful {
            get {
                return ResourceManager.GetString("BackupDestinations_ConnectionSuccessful", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Kind_Fixed {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Kind_Fixed", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Kind_Network {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Kind_Network", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Kind_Removable {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Kind_Removable", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Badge_Encrypted {
            get {
                return ResourceManager.GetString("BackupDestinations_Badge_Encrypted", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Badge_NotEncrypted {
            get {
                return ResourceManager.GetString("BackupDestinations_Badge_NotEncrypted", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Tag_NotEnoughSpace {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Tag_NotEnoughSpace", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Tag_Recommended {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Tag_Recommended", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Drive_Tag_SameAsSource {
            get {
                return ResourceManager.GetString("BackupDestinations_Drive_Tag_SameAsSource", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Edit {
            get {
                return ResourceManager.GetString("BackupDestinations_Edit", resourceCulture);
            }
        }
        
        public static string BackupDestinations_FreeOfTotal {
            get {
                return ResourceManager.GetString("BackupDestinations_FreeOfTotal", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ManageDestinations {
            get {
                return ResourceManager.GetString("BackupDestinations_ManageDestinations", resourceCulture);
            }
        }
        
        public static string BackupDestinations_MoveDown {
            get {
                return ResourceManager.GetString("BackupDestinations_MoveDown", resourceCulture);
            }
        }
        
        public static string BackupDestinations_MoveUp {
            get {
                return ResourceManager.GetString("BackupDestinations_MoveUp", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Legend_Backups {
            get {
                return ResourceManager.GetString("BackupDestinations_Legend_Backups", resourceCulture);
            }
        }
        
        public static string BackupDestinations_NoBackups {
            get {
                return ResourceManager.GetString("BackupDestinations_NoBackups", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Primary {
            get {
                return ResourceManager.GetString("BackupDestinations_Primary", resourceCulture);
            }
        }
        
        public static string BackupDestinations_PriorityOrder {
            get {
                return ResourceManager.GetString("BackupDestinations_PriorityOrder", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Remove {
            get {
                return ResourceManager.GetString("BackupDestinations_Remove", resourceCulture);
            }
        }
        
        public static string BackupDestinations_RemoveConfirm {
            get {
                return ResourceManager.GetString("BackupDestinations_RemoveConfirm", resourceCulture);
            }
        }
        
        public static string BackupDestinations_SelectType {
            get {
                return ResourceManager.GetString("BackupDestinations_SelectType", resourceCulture);
            }
        }
        
        public static string BackupDestinations_SelectTypeDescription {
            get {
                return ResourceManager.GetString("BackupDestinations_SelectTypeDescription", resourceCulture);
            }
        }
        
        public static string BackupDestinations_SetAsPrimary {
            get {
                return ResourceManager.GetString("BackupDestinations_SetAsPrimary", resourceCulture);
            }
        }
        
        public static string BackupDestinations_SetAsPrimaryDestination {
            get {
                return ResourceManager.GetString("BackupDestinations_SetAsPrimaryDestination", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Status_Available {
            get {
                return ResourceManager.GetString("BackupDestinations_Status_Available", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Status_NotAvailable {
            get {
                return ResourceManager.GetString("BackupDestinations_Status_NotAvailable", resourceCulture);
            }
        }
        
        public static string BackupDestinations_TestConnection {
            get {
                return ResourceManager.GetString("BackupDestinations_TestConnection", resourceCulture);
            }
        }
        
        public static string BackupDestinations_TestingConnection {
            get {
                return ResourceManager.GetString("BackupDestinations_TestingConnection", resourceCulture);
            }
        }
        
        public static string BackupDestinations_ThisBackup {
            get {
                return ResourceManager.GetString("BackupDestinations_ThisBackup", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_LocalFolder {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_LocalFolder", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_LocalFolder_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_LocalFolder_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_NetworkShare {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_NetworkShare", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_NetworkShare_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_NetworkShare_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_S3Compatible {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_S3Compatible", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_S3Compatible_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_S3Compatible_Desc", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_WebDav {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_WebDav", resourceCulture);
            }
        }
        
        public static string BackupDestinations_Type_WebDav_Desc {
            get {
                return ResourceManager.GetString("BackupDestinations_Type_WebDav_Desc", resourceCulture);
            }
        }
        
        public static string BackupSource_AddFile {
            get {
                return ResourceManager.GetString("BackupSource_AddFile", resourceCulture);
            }
        }
        
        public static string BackupSource_AddFolder {
            get {
                return ResourceManager.GetString("BackupSource_AddFolder", resourceCulture);
            }
        }
        
        public static string BackupSource_AdditionalFolders {
            get {
                return ResourceManager.GetString("BackupSource_AdditionalFolders", resourceCulture);
            }
        }
        
        public static string BackupSource_AddTile {
            get {
                return ResourceManager.GetString("BackupSource_AddTile", resourceCulture);
            }
        }
        
        public static string BackupSource_CancelScan {
            get {
                return ResourceManager.GetString("BackupSource_CancelScan", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnCloudFiles {
            get {
                return ResourceManager.GetString("BackupSource_ColumnCloudFiles", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnCloudSize {
            get {
                return ResourceManager.GetString("BackupSource_ColumnCloudSize", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnLocalFiles {
            get {
                return ResourceManager.GetString("BackupSource_ColumnLocalFiles", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnLocalSize {
            get {
                return ResourceManager.GetString("BackupSource_ColumnLocalSize", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnName {
            get {
                return ResourceManager.GetString("BackupSource_ColumnName", resourceCulture);
            }
        }
        
        public static string BackupSource_ColumnSize {
            get {
                return ResourceManager.GetString("BackupSource_ColumnSize", resourceCulture);
            }
        }
        
        public static string BackupSource_CommonFolders {
            get {
                return ResourceManager.GetString("BackupSource_CommonFolders", resourceCulture);
            }
        }
        
        public static string BackupSource_Edit {
            get {
                return ResourceManager.GetString("BackupSource_Edit", resourceCulture);
            }
        }
        
        public static string BackupSource_EmptyText {
            get {
                return ResourceManager.GetString("BackupSource_EmptyText", resourceCulture);
            }
        }
        
        public static string BackupSource_EmptyTitle {
            get {
                return ResourceManager.GetString("BackupSource_EmptyTitle", resourceCulture);
            }
        }
        
        public static string BackupSource_EstimatedSize {
            get {
                return ResourceManager.GetString("BackupSource_EstimatedSize", resourceCulture);
            }
        }
        
        public static string BackupSource_Files {
            get {
                return ResourceManager.GetString("BackupSource_Files", resourceCulture);
            }
        }
        
        public static string BackupSource_NoFiles {
            get {
                return ResourceManager.GetString("BackupSource_NoFiles", resourceCulture);
            }
        }
        
        public static string BackupSource_OneDriveFolders {
            get {
                return ResourceManager.GetString("BackupSource_OneDriveFolders", resourceCulture);
            }
        }
        
        public static string BackupSource_Refresh {
            get {
                return ResourceManager.GetString("BackupSource_Refresh", resourceCulture);
            }
        }
        
        public static string BackupSource_Remove {
            get {
                return ResourceManager.GetString("BackupSource_Remove", resourceCulture);
            }
        }
        
        public static string BackupSource_Scanning {
            get {
                return ResourceManager.GetString("BackupSource_Scanning", resourceCulture);
            }
        }
        
        public static string BackupSource_Selected {
            get {
                return ResourceManager.GetString("BackupSource_Selected", resourceCulture);
            }
        }
        
        public static string BackupSource_SelectedCount {
            get {
                return ResourceManager.GetString("BackupSource_SelectedCount", resourceCulture);
            }
        }
        
        public static string BackupSource_SelectionHint {
            get {
                return ResourceManager.GetString("BackupSource_SelectionHint", resourceCulture);
            }
        }
        
        public static string BackupSource_ViewDetails {
            get {
                return ResourceManager.GetString("BackupSource_ViewDetails", resourceCulture);
            }
        }
        
        public static string BackupSource_ViewTiles {
            get {
                return ResourceManager.GetString("BackupSource_ViewTiles", resourceCulture);
            }
        }
        
        public static string DestinationPathDialog_Description {
            get {
                return ResourceManager.GetString("DestinationPathDialog_Description", resourceCulture);
            }
        }
        
        public static string DestinationPathDialog_Title {
            get {
                return ResourceManager.GetString("DestinationPathDialog_Title", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_FlatViewFileCount {
            get {
                return ResourceManager.GetString("FileRestoreSelection_FlatViewFileCount", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_FlatViewLoading {
            get {
                return ResourceManager.GetString("FileRestoreSelection_FlatViewLoading", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_FlatViewLoadMore {
            get {
                return ResourceManager.GetString("FileRestoreSelection_FlatViewLoadMore", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_ItemsSelected {
            get {
                return ResourceManager.GetString("FileRestoreSelection_ItemsSelected", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_NoSelection {
            get {
                return ResourceManager.GetString("FileRestoreSelection_NoSelection", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_ScanFailed_Detail {
            get {
                return ResourceManager.GetString("FileRestoreSelection_ScanFailed_Detail", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_ScanFailed_Retry {
            get {
                return ResourceManager.GetString("FileRestoreSelection_ScanFailed_Retry", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_ScanFailed_Title {
            get {
                return ResourceManager.GetString("FileRestoreSelection_ScanFailed_Title", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_SelectAll {
            get {
                return ResourceManager.GetString("FileRestoreSelection_SelectAll", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_SelectedRestorePoint {
            get {
                return ResourceManager.GetString("FileRestoreSelection_SelectedRestorePoint", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_Selection {
            get {
                return ResourceManager.GetString("FileRestoreSelection_Selection", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_TabAllFiles {
            get {
                return ResourceManager.GetString("FileRestoreSelection_TabAllFiles", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_TabTreeView {
            get {
                return ResourceManager.GetString("FileRestoreSelection_TabTreeView", resourceCulture);
            }
        }
        
        public static string FileRestoreSelection_Unselect {
            get {
                return ResourceManager.GetString("FileRestoreSelection_Unselect", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_AsOf {
            get {
                return ResourceManager.GetString("RestoreTimeline_AsOf", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_AsOf_Oldest {
            get {
                return ResourceManager.GetString("RestoreTimeline_AsOf_Oldest", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_Earlier {
            get {
                return ResourceManager.GetString("RestoreTimeline_Earlier", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_LastWeek {
            get {
                return ResourceManager.GetString("RestoreTimeline_LastWeek", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_Oldest {
            get {
                return ResourceManager.GetString("RestoreTimeline_Oldest", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_Title {
            get {
                return ResourceManager.GetString("RestoreTimeline_Title", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_Today {
            get {
                return ResourceManager.GetString("RestoreTimeline_Today", resourceCulture);
            }
        }
        
        public static string RestoreTimeline_Yesterday {
            get {
                return ResourceManager.GetString("RestoreTimeline_Yesterday", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_ChoosePath {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_ChoosePath", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_DoesNotFit {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_DoesNotFit", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_Fits {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_Fits", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_FitsWithNote {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_FitsWithNote", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_InvalidPath {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_InvalidPath", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_SameDisk {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_SameDisk", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_Compact_WillBeCreated {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_Compact_WillBeCreated", resourceCulture);
            }
        }

        public static string SelectTargetFileControl_FolderWillBeCreated {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_FolderWillBeCreated", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_InvalidPath {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_InvalidPath", resourceCulture);
            }
        }
        
        public static string SelectTargetFileControl_PathWillBeCreated {
            get {
                return ResourceManager.GetString("SelectTargetFileControl_PathWillBeCreated", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_AddDestination {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_AddDestination", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_AddNetworkDestination {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_AddNetworkDestination", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_ChooseAnotherFolder {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_ChooseAnotherFolder", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_DriveLabel {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_DriveLabel", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_FileNameLabel {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_FileNameLabel", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_FolderLabel {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_FolderLabel", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_FolderNameLabel {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_FolderNameLabel", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_ManageFolderTemplates {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_ManageFolderTemplates", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_ManageTemplates {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_ManageTemplates", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_Tag_Network {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_Tag_Network", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_Tag_Recommended {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_Tag_Recommended", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_Tag_SameDiskSource {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_Tag_SameDiskSource", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Destination_Tag_SameDiskWindows {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Destination_Tag_SameDiskWindows", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_ChooseAnother {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_ChooseAnother", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_DoesNotFit_Detail {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_DoesNotFit_Detail", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_DoesNotFit_Title {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_DoesNotFit_Title", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_FreeSpace {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_FreeSpace", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_MissingSpace {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_MissingSpace", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Reason_DoesNotFit_Detail {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Reason_DoesNotFit_Detail", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Reason_DoesNotFit_Lead {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Reason_DoesNotFit_Lead", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Reason_SameDisk_Detail {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Reason_SameDisk_Detail", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Reason_SameDisk_Lead {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Reason_SameDisk_Lead", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_SameDisk_Detail {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_SameDisk_Detail", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_SameDisk_Title {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_SameDisk_Title", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Title {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Title", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Verdict_Advice {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Verdict_Advice", resourceCulture);
            }
        }
        
        public static string SummaryBackupControl_Storage_Verdict_Title {
            get {
                return ResourceManager.GetString("SummaryBackupControl_Storage_Verdict_Title", resourceCulture);
            }
        }
        
        public static string SummaryRestoreControl_Storage_DoesNotFit_Title {
            get {
                return ResourceManager.GetString("SummaryRestoreControl_Storage_DoesNotFit_Title", resourceCulture);
            }
        }
        
        public static string SummaryRestoreControl_Storage_TheseFiles {
            get {
                return ResourceManager.GetString("SummaryRestoreControl_Storage_TheseFiles", resourceCulture);
            }
        }

        public static string PasswordDialog_Title {
            get {
                return ResourceManager.GetString("PasswordDialog_Title", resourceCulture);
            }
        }

        public static string PasswordDialog_Title_Verify {
            get {
                return ResourceManager.GetString("PasswordDialog_Title_Verify", resourceCulture);
            }
        }

        public static string PasswordDialog_Explanation {
            get {
                return ResourceManager.GetString("PasswordDialog_Explanation", resourceCulture);
            }
        }

        public static string PasswordDialog_Explanation_Verify {
            get {
                return ResourceManager.GetString("PasswordDialog_Explanation_Verify", resourceCulture);
            }
        }

        public static string PasswordDialog_Password {
            get {
                return ResourceManager.GetString("PasswordDialog_Password", resourceCulture);
            }
        }

        public static string PasswordDialog_Password_Repeat {
            get {
                return ResourceManager.GetString("PasswordDialog_Password_Repeat", resourceCulture);
            }
        }

        public static string PasswordDialog_Mismatch {
            get {
                return ResourceManager.GetString("PasswordDialog_Mismatch", resourceCulture);
            }
        }

        public static string PasswordDialog_Rules {
            get {
                return ResourceManager.GetString("PasswordDialog_Rules", resourceCulture);
            }
        }

        public static string PasswordDialog_Strength_Caption {
            get {
                return ResourceManager.GetString("PasswordDialog_Strength_Caption", resourceCulture);
            }
        }

        public static string PasswordDialog_Strength_Weak {
            get {
                return ResourceManager.GetString("PasswordDialog_Strength_Weak", resourceCulture);
            }
        }

        public static string PasswordDialog_Strength_Fair {
            get {
                return ResourceManager.GetString("PasswordDialog_Strength_Fair", resourceCulture);
            }
        }

        public static string PasswordDialog_Strength_Good {
            get {
                return ResourceManager.GetString("PasswordDialog_Strength_Good", resourceCulture);
            }
        }

        public static string PasswordDialog_Strength_Strong {
            get {
                return ResourceManager.GetString("PasswordDialog_Strength_Strong", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
