namespace Solnoto.Properties {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Solnoto.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ApplicationOpeningFileNotificationText {
            get {
                return ResourceManager.GetString("ApplicationOpeningFileNotificationText", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon NorvaVia {
            get {
                object obj = ResourceManager.GetObject("NorvaVia", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string CancelOpenWithAndContinueMonitoringOld {
            get {
                return ResourceManager.GetString("CancelOpenWithAndContinueMonitoringOld", resourceCulture);
            }
        }
        
        internal static string CantStartNorvaViaMessageText {
            get {
                return ResourceManager.GetString("CantStartNorvaViaMessageText", resourceCulture);
            }
        }
        
        internal static string CantStartNorvaViaMessageTitle {
            get {
                return ResourceManager.GetString("CantStartNorvaViaMessageTitle", resourceCulture);
            }
        }
        
        internal static string CloseButtonText {
            get {
                return ResourceManager.GetString("CloseButtonText", resourceCulture);
            }
        }
        
        internal static string ConflictDetectedOnUploadMessageText {
            get {
                return ResourceManager.GetString("ConflictDetectedOnUploadMessageText", resourceCulture);
            }
        }
        
        internal static string ConflictDetectedOnUploadMessageTitle {
            get {
                return ResourceManager.GetString("ConflictDetectedOnUploadMessageTitle", resourceCulture);
            }
        }
        
        internal static string CopyCreatedMessageTitle {
            get {
                return ResourceManager.GetString("CopyCreatedMessageTitle", resourceCulture);
            }
        }
        
        internal static string CopyCreatedNotificationTitle {
            get {
                return ResourceManager.GetString("CopyCreatedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotBeOpenedNotificationText {
            get {
                return ResourceManager.GetString("CouldNotBeOpenedNotificationText", resourceCulture);
            }
        }
        
        internal static string CouldNotBeSavedToMilarenNotificationText {
            get {
                return ResourceManager.GetString("CouldNotBeSavedToMilarenNotificationText", resourceCulture);
            }
        }
        
        internal static string DownloadClientIOErrorMessageText {
            get {
                return ResourceManager.GetString("DownloadClientIOErrorMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadClientIOErrorMessageTitle {
            get {
                return ResourceManager.GetString("DownloadClientIOErrorMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadFailedNoInternetMessageText {
            get {
                return ResourceManager.GetString("DownloadFailedNoInternetMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadFailedNoInternetMessageTitle {
            get {
                return ResourceManager.GetString("DownloadFailedNoInternetMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadFileLockedMessageText {
            get {
                return ResourceManager.GetString("DownloadFileLockedMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadFileLockedMessageTitle {
            get {
                return ResourceManager.GetString("DownloadFileLockedMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadFileNotFoundMessageText {
            get {
                return ResourceManager.GetString("DownloadFileNotFoundMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadFileNotFoundMessageTitle {
            get {
                return ResourceManager.GetString("DownloadFileNotFoundMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadForbiddenMessageText {
            get {
                return ResourceManager.GetString("DownloadForbiddenMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadInsufficientDiskSpaceMessageText {
            get {
                return ResourceManager.GetString("DownloadInsufficientDiskSpaceMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadInsufficientDiskSpaceMessageTitle {
            get {
                return ResourceManager.GetString("DownloadInsufficientDiskSpaceMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadInsufficientPermissionsMessageText {
            get {
                return ResourceManager.GetString("DownloadInsufficientPermissionsMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadInsufficientPermissionsMessageTitle {
            get {
                return ResourceManager.GetString("DownloadInsufficientPermissionsMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadTrashedMessageText {
            get {
                return ResourceManager.GetString("DownloadTrashedMessageText", resourceCulture);
            }
        }
        
        internal static string DownloadTrashedMessageTitle {
            get {
                return ResourceManager.GetString("DownloadTrashedMessageTitle", resourceCulture);
            }
        }
        
        internal static string DownloadUnauthorizedMessageText {
            get {
                return ResourceManager.GetString("DownloadUnauthorizedMessageText", resourceCulture);
            }
        }
        
        internal static string EnableDebugLoggingMenuOptionText {
            get {
                return ResourceManager.GetString("EnableDebugLoggingMenuOptionText", resourceCulture);
            }
        }
        
        internal static string ErrorWhenCreatingNewCopyMessageText {
            get {
                return ResourceManager.GetString("ErrorWhenCreatingNewCopyMessageText", resourceCulture);
            }
        }
        
        internal static string ErrorWhenUploadingMessageText {
            get {
                return ResourceManager.GetString("ErrorWhenUploadingMessageText", resourceCulture);
            }
        }
        
        internal static string ErrorWhileDownloadingMessageText {
            get {
                return ResourceManager.GetString("ErrorWhileDownloadingMessageText", resourceCulture);
            }
        }
        
        internal static string ErrorWhileDownloadingMessageTitle {
            get {
                return ResourceManager.GetString("ErrorWhileDownloadingMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileCorruptedNotificationText {
            get {
                return ResourceManager.GetString("FileCorruptedNotificationText", resourceCulture);
            }
        }
        
        internal static string FileCorruptedNotificationTitle {
            get {
                return ResourceManager.GetString("FileCorruptedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string FileDownloadedNotificationTitle {
            get {
                return ResourceManager.GetString("FileDownloadedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string FileLockedByAnotherApplicationMessageText {
            get {
                return ResourceManager.GetString("FileLockedByAnotherApplicationMessageText", resourceCulture);
            }
        }
        
        internal static string FileLockedByAnotherApplicationMessageTitle {
            get {
                return ResourceManager.GetString("FileLockedByAnotherApplicationMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileNotFoundMessageText {
            get {
                return ResourceManager.GetString("FileNotFoundMessageText", resourceCulture);
            }
        }
        
        internal static string FileNotFoundMessageTitle {
            get {
                return ResourceManager.GetString("FileNotFoundMessageTitle", resourceCulture);
            }
        }
        
        internal static string FilePathInvalidMessageText {
            get {
                return ResourceManager.GetString("FilePathInvalidMessageText", resourceCulture);
            }
        }
        
        internal static string FilePathInvalidMessageTitle {
            get {
                return ResourceManager.GetString("FilePathInvalidMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileSavedNotificationText {
            get {
                return ResourceManager.GetString("FileSavedNotificationText", resourceCulture);
            }
        }
        
        internal static string FileSavedNotificationTitle {
            get {
                return ResourceManager.GetString("FileSavedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictFileLockedMessageText {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictFileLockedMessageText", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictFileLockedMessageTitle {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictFileLockedMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictFileNameInUseMessageText {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictFileNameInUseMessageText", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictFileNameInUseMessageTitle {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictFileNameInUseMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictTrashedMessageText {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictTrashedMessageText", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictTrashedMessageTitle {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictTrashedMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictUploadForbiddenMessageText {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictUploadForbiddenMessageText", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeUploadConflictUploadForbiddenMessageTitle {
            get {
                return ResourceManager.GetString("FileTokenScopeUploadConflictUploadForbiddenMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeVersionConflictMessageText {
            get {
                return ResourceManager.GetString("FileTokenScopeVersionConflictMessageText", resourceCulture);
            }
        }
        
        internal static string FileTokenScopeVersionConflictMessageTitle {
            get {
                return ResourceManager.GetString("FileTokenScopeVersionConflictMessageTitle", resourceCulture);
            }
        }
        
        internal static string FileWasRenamedOnMilarenSinceLastEdition {
            get {
                return ResourceManager.GetString("FileWasRenamedOnMilarenSinceLastEdition", resourceCulture);
            }
        }
        
        internal static string FileWithInvalidExtensionMessageText {
            get {
                return ResourceManager.GetString("FileWithInvalidExtensionMessageText", resourceCulture);
            }
        }
        
        internal static string FileWithInvalidExtensionMessageTitle {
            get {
                return ResourceManager.GetString("FileWithInvalidExtensionMessageTitle", resourceCulture);
            }
        }
        
        internal static string GetFileInfoAccessDeniedOnDownloadMessageText {
            get {
                return ResourceManager.GetString("GetFileInfoAccessDeniedOnDownloadMessageText", resourceCulture);
            }
        }
        
        internal static string GetFileInfoAccessDeniedOnUploadMessageText {
            get {
                return ResourceManager.GetString("GetFileInfoAccessDeniedOnUploadMessageText", resourceCulture);
            }
        }
        
        internal static string GetFileInfoAuthorizationExpiredMessageText {
            get {
                return ResourceManager.GetString("GetFileInfoAuthorizationExpiredMessageText", resourceCulture);
            }
        }
        
        internal static string GetFileInfoFileNameNotSupportedMessageText {
            get {
                return ResourceManager.GetString("GetFileInfoFileNameNotSupportedMessageText", resourceCulture);
            }
        }
        
        internal static string GetFileInfoFileNotFoundMessageTitle {
            get {
                return ResourceManager.GetString("GetFileInfoFileNotFoundMessageTitle", resourceCulture);
            }
        }
        
        internal static string GetFileInfoFilePathIsTooLongMessageText {
            get {
                return ResourceManager.GetString("GetFileInfoFilePathIsTooLongMessageText", resourceCulture);
            }
        }
        
        internal static string MessageTextZipFileCreated {
            get {
                return ResourceManager.GetString("MessageTextZipFileCreated", resourceCulture);
            }
        }
        
        internal static string MessageTitleZipFileCreated {
            get {
                return ResourceManager.GetString("MessageTitleZipFileCreated", resourceCulture);
            }
        }
        
        internal static string NetworkConnectionRestoredOnDownloadNotificationText {
            get {
                return ResourceManager.GetString("NetworkConnectionRestoredOnDownloadNotificationText", resourceCulture);
            }
        }
        
        internal static string NetworkConnectionRestoredOnDownloadNotificationTitle {
            get {
                return ResourceManager.GetString("NetworkConnectionRestoredOnDownloadNotificationTitle", resourceCulture);
            }
        }
        
        internal static string NetworkConnectionRestoredOnUploadNotificationText {
            get {
                return ResourceManager.GetString("NetworkConnectionRestoredOnUploadNotificationText", resourceCulture);
            }
        }
        
        internal static string NetworkConnectionRestoredOnUploadNotificationTitle {
            get {
                return ResourceManager.GetString("NetworkConnectionRestoredOnUploadNotificationTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyBadDigestMessageText {
            get {
                return ResourceManager.GetString("NewCopyBadDigestMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyBadDigestMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyBadDigestMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyFileNameTooLongMessageText {
            get {
                return ResourceManager.GetString("NewCopyFileNameTooLongMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyFileNameTooLongMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyFileNameTooLongMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyFileSizeLimitExceededMessageText {
            get {
                return ResourceManager.GetString("NewCopyFileSizeLimitExceededMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyFileSizeLimitExceededMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyFileSizeLimitExceededMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyFolderNotFoundMessageText {
            get {
                return ResourceManager.GetString("NewCopyFolderNotFoundMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyFolderNotFoundMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyFolderNotFoundMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyInsufficientPermissionsMessageText {
            get {
                return ResourceManager.GetString("NewCopyInsufficientPermissionsMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyInsufficientPermissionsMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyInsufficientPermissionsMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyMessageText {
            get {
                return ResourceManager.GetString("NewCopyMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyMessageTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyNotEnoughSpaceMessageText {
            get {
                return ResourceManager.GetString("NewCopyNotEnoughSpaceMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyNotEnoughSpaceMessageTtitle {
            get {
                return ResourceManager.GetString("NewCopyNotEnoughSpaceMessageTtitle", resourceCulture);
            }
        }
        
        internal static string NewCopyOnFileCheckNotificationText {
            get {
                return ResourceManager.GetString("NewCopyOnFileCheckNotificationText", resourceCulture);
            }
        }
        
        internal static string NewCopyOnFileCheckNotificationTitle {
            get {
                return ResourceManager.GetString("NewCopyOnFileCheckNotificationTitle", resourceCulture);
            }
        }
        
        internal static string NewCopyProgressNotificationText {
            get {
                return ResourceManager.GetString("NewCopyProgressNotificationText", resourceCulture);
            }
        }
        
        internal static string NewCopyTrashedMessageText {
            get {
                return ResourceManager.GetString("NewCopyTrashedMessageText", resourceCulture);
            }
        }
        
        internal static string NewCopyTrashedMessageTitle {
            get {
                return ResourceManager.GetString("NewCopyTrashedMessageTitle", resourceCulture);
            }
        }
        
        internal static string NoNetworkConnectionNotificationTitle {
            get {
                return ResourceManager.GetString("NoNetworkConnectionNotificationTitle", resourceCulture);
            }
        }
        
        internal static string NoNetworkConnectionOnDownloadNotificationText {
            get {
                return ResourceManager.GetString("NoNetworkConnectionOnDownloadNotificationText", resourceCulture);
            }
        }
        
        internal static string NoNetworkConnectionOnUploadNotificationText {
            get {
                return ResourceManager.GetString("NoNetworkConnectionOnUploadNotificationText", resourceCulture);
            }
        }
        
        internal static string OkButtonText {
            get {
                return ResourceManager.GetString("OkButtonText", resourceCulture);
            }
        }
        
        internal static string OpenNorvaViaLogsFolderMenuOptionText {
            get {
                return ResourceManager.GetString("OpenNorvaViaLogsFolderMenuOptionText", resourceCulture);
            }
        }
        
        internal static string OpenMilarenLocalComServerLogsFolderMenuOptionText {
            get {
                return ResourceManager.GetString("OpenMilarenLocalComServerLogsFolderMenuOptionText", resourceCulture);
            }
        }
        
        internal static string OpenFileWithNewNameAndStopMonitoringOld {
            get {
                return ResourceManager.GetString("OpenFileWithNewNameAndStopMonitoringOld", resourceCulture);
            }
        }
        
        internal static string OpeningNotificationText {
            get {
                return ResourceManager.GetString("OpeningNotificationText", resourceCulture);
            }
        }
        
        internal static string OpeningNotificationTitle {
            get {
                return ResourceManager.GetString("OpeningNotificationTitle", resourceCulture);
            }
        }
        
        internal static string OpeningProgressNotificationText {
            get {
                return ResourceManager.GetString("OpeningProgressNotificationText", resourceCulture);
            }
        }
        
        internal static string QuitDialogCancelUploadsButtonText {
            get {
                return ResourceManager.GetString("QuitDialogCancelUploadsButtonText", resourceCulture);
            }
        }
        
        internal static string QuitDialogTextLabel {
            get {
                return ResourceManager.GetString("QuitDialogTextLabel", resourceCulture);
            }
        }
        
        internal static string QuitDialogWaitForUploadsToCompleteButtonText {
            get {
                return ResourceManager.GetString("QuitDialogWaitForUploadsToCompleteButtonText", resourceCulture);
            }
        }
        
        internal static string QuitMenuOptionText {
            get {
                return ResourceManager.GetString("QuitMenuOptionText", resourceCulture);
            }
        }
        
        internal static string RecommendedOption {
            get {
                return ResourceManager.GetString("RecommendedOption", resourceCulture);
            }
        }
        
        internal static string RequestFromAllowedDomainDialogNoOption {
            get {
                return ResourceManager.GetString("RequestFromAllowedDomainDialogNoOption", resourceCulture);
            }
        }
        
        internal static string RequestFromAllowedDomainDialogText {
            get {
                return ResourceManager.GetString("RequestFromAllowedDomainDialogText", resourceCulture);
            }
        }
        
        internal static string RequestFromAllowedDomainDialogYesOption {
            get {
                return ResourceManager.GetString("RequestFromAllowedDomainDialogYesOption", resourceCulture);
            }
        }
        
        internal static string SaveAllLogsToAFileMenuOptionText {
            get {
                return ResourceManager.GetString("SaveAllLogsToAFileMenuOptionText", resourceCulture);
            }
        }
        
        internal static string SavingFileToMilarenNotificationText {
            get {
                return ResourceManager.GetString("SavingFileToMilarenNotificationText", resourceCulture);
            }
        }
        
        internal static string SecurityBreachMessageText {
            get {
                return ResourceManager.GetString("SecurityBreachMessageText", resourceCulture);
            }
        }
        
        internal static string SecurityBreachMessageTitle {
            get {
                return ResourceManager.GetString("SecurityBreachMessageTitle", resourceCulture);
            }
        }
        
        internal static string ShortcutCreatedMessageText {
            get {
                return ResourceManager.GetString("ShortcutCreatedMessageText", resourceCulture);
            }
        }
        
        internal static string ShortcutCreatedMessageTitle {
            get {
                return ResourceManager.GetString("ShortcutCreatedMessageTitle", resourceCulture);
            }
        }
        
        internal static string ShowClosedNotificationsMenuOptionText {
            get {
                return ResourceManager.GetString("ShowClosedNotificationsMenuOptionText", resourceCulture);
            }
        }
        
        internal static string UnableToOpenMessageTitle {
            get {
                return ResourceManager.GetString("UnableToOpenMessageTitle", resourceCulture);
            }
        }
        
        internal static string UnableToOpenNotificationTitle {
            get {
                return ResourceManager.GetString("UnableToOpenNotificationTitle", resourceCulture);
            }
        }
        
        internal static string UnableToSaveMessageTitle {
            get {
                return ResourceManager.GetString("UnableToSaveMessageTitle", resourceCulture);
            }
        }
        
        internal static string UnableToSaveNotificationTitle {
            get {
                return ResourceManager.GetString("UnableToSaveNotificationTitle", resourceCulture);
            }
        }
        
        internal static string UploadBadDigestMessageText {
            get {
                return ResourceManager.GetString("UploadBadDigestMessageText", resourceCulture);
            }
        }
        
        internal static string UploadBadDigestMessageTitle {
            get {
                return ResourceManager.GetString("UploadBadDigestMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadFileLockedMessageText {
            get {
                return ResourceManager.GetString("UploadFileLockedMessageText", resourceCulture);
            }
        }
        
        internal static string UploadFileLockedMessageTitle {
            get {
                return ResourceManager.GetString("UploadFileLockedMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadFileLockedNotificationText {
            get {
                return ResourceManager.GetString("UploadFileLockedNotificationText", resourceCulture);
            }
        }
        
        internal static string UploadFileLockedNotificationTitle {
            get {
                return ResourceManager.GetString("UploadFileLockedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string UploadFileNameInUseMessageText {
            get {
                return ResourceManager.GetString("UploadFileNameInUseMessageText", resourceCulture);
            }
        }
        
        internal static string UploadFileNameInUseNotificationText {
            get {
                return ResourceManager.GetString("UploadFileNameInUseNotificationText", resourceCulture);
            }
        }
        
        internal static string UploadFileNotFoundMessageText {
            get {
                return ResourceManager.GetString("UploadFileNotFoundMessageText", resourceCulture);
            }
        }
        
        internal static string UploadFileNotFoundMessageTitle {
            get {
                return ResourceManager.GetString("UploadFileNotFoundMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadFileSizeLimitExceededMessageText {
            get {
                return ResourceManager.GetString("UploadFileSizeLimitExceededMessageText", resourceCulture);
            }
        }
        
        internal static string UploadFileSizeLimitExceededMessageTitle {
            get {
                return ResourceManager.GetString("UploadFileSizeLimitExceededMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadForbiddenMessageText {
            get {
                return ResourceManager.GetString("UploadForbiddenMessageText", resourceCulture);
            }
        }
        
        internal static string UploadForbiddenNotificationText {
            get {
                return ResourceManager.GetString("UploadForbiddenNotificationText", resourceCulture);
            }
        }
        
        internal static string UploadingProgressNotificationText {
            get {
                return ResourceManager.GetString("UploadingProgressNotificationText", resourceCulture);
            }
        }
        
        internal static string UploadInsufficientPermissionsMessageText {
            get {
                return ResourceManager.GetString("UploadInsufficientPermissionsMessageText", resourceCulture);
            }
        }
        
        internal static string UploadInsufficientPermissionsMessageTitle {
            get {
                return ResourceManager.GetString("UploadInsufficientPermissionsMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadNotEnoughSpaceMessageText {
            get {
                return ResourceManager.GetString("UploadNotEnoughSpaceMessageText", resourceCulture);
            }
        }
        
        internal static string UploadNotEnoughSpaceMessageTitle {
            get {
                return ResourceManager.GetString("UploadNotEnoughSpaceMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadNotEnoughSpaceOnDiskMessageText {
            get {
                return ResourceManager.GetString("UploadNotEnoughSpaceOnDiskMessageText", resourceCulture);
            }
        }
        
        internal static string UploadNotEnoughSpaceOnDiskMessageTitle {
            get {
                return ResourceManager.GetString("UploadNotEnoughSpaceOnDiskMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadTrashedMessageText {
            get {
                return ResourceManager.GetString("UploadTrashedMessageText", resourceCulture);
            }
        }
        
        internal static string UploadTrashedMessageTitle {
            get {
                return ResourceManager.GetString("UploadTrashedMessageTitle", resourceCulture);
            }
        }
        
        internal static string UploadTrashedNotificationText {
            get {
                return ResourceManager.GetString("UploadTrashedNotificationText", resourceCulture);
            }
        }
        
        internal static string UploadUnauthorizedMessageText {
            get {
                return ResourceManager.GetString("UploadUnauthorizedMessageText", resourceCulture);
            }
        }
        
        internal static string VersionConflictCouldNotSaveToDesktopMessageText {
            get {
                return ResourceManager.GetString("VersionConflictCouldNotSaveToDesktopMessageText", resourceCulture);
            }
        }
        
        internal static string VersionConflictMessageText {
            get {
                return ResourceManager.GetString("VersionConflictMessageText", resourceCulture);
            }
        }
        
        internal static string VersionConflictMessageTitle {
            get {
                return ResourceManager.GetString("VersionConflictMessageTitle", resourceCulture);
            }
        }
    }
}
