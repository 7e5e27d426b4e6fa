namespace EvriLix.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AutomationIds {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AutomationIds() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvriLix.Resources.AutomationIds.AutomationIds", typeof(AutomationIds).Assembly);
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
        
        public static string ActivityList_HamburgerMenuButton {
            get {
                return ResourceManager.GetString("ActivityList_HamburgerMenuButton", resourceCulture);
            }
        }
        
        public static string ActivityList_OpenFilesTab {
            get {
                return ResourceManager.GetString("ActivityList_OpenFilesTab", resourceCulture);
            }
        }
        
        public static string ActivityList_ProfileTab {
            get {
                return ResourceManager.GetString("ActivityList_ProfileTab", resourceCulture);
            }
        }
        
        public static string ActivityList_SummaryLabel {
            get {
                return ResourceManager.GetString("ActivityList_SummaryLabel", resourceCulture);
            }
        }
        
        public static string ActivityList_SyncButton {
            get {
                return ResourceManager.GetString("ActivityList_SyncButton", resourceCulture);
            }
        }
        
        public static string MainSettings_AccountButton {
            get {
                return ResourceManager.GetString("MainSettings_AccountButton", resourceCulture);
            }
        }
        
        public static string MainSettings_PasswordAndHelpButton {
            get {
                return ResourceManager.GetString("MainSettings_PasswordAndHelpButton", resourceCulture);
            }
        }
        
        public static string MainSettings_SettingsButton {
            get {
                return ResourceManager.GetString("MainSettings_SettingsButton", resourceCulture);
            }
        }
        
        public static string ResetMasterKeyWindow_CancelButton {
            get {
                return ResourceManager.GetString("ResetMasterKeyWindow_CancelButton", resourceCulture);
            }
        }
        
        public static string ResetMasterKeyWindow_CloseButton {
            get {
                return ResourceManager.GetString("ResetMasterKeyWindow_CloseButton", resourceCulture);
            }
        }
        
        public static string ResetMasterKeyWindow_ConfirmRecoveryKey_CancelButton {
            get {
                return ResourceManager.GetString("ResetMasterKeyWindow_ConfirmRecoveryKey_CancelButton", resourceCulture);
            }
        }
        
        public static string ResetMasterKeyWindow_ConfirmRecoveryKey_ContinueButton {
            get {
                return ResourceManager.GetString("ResetMasterKeyWindow_ConfirmRecoveryKey_ContinueButton", resourceCulture);
            }
        }
        
        public static string ResetMasterKeyWindow_ContinueButton {
            get {
                return ResourceManager.GetString("ResetMasterKeyWindow_ContinueButton", resourceCulture);
            }
        }
        
        public static string ResetRecoveryKeyWindow_CancelButton {
            get {
                return ResourceManager.GetString("ResetRecoveryKeyWindow_CancelButton", resourceCulture);
            }
        }
        
        public static string ResetRecoveryKeyWindow_ContinueButton {
            get {
                return ResourceManager.GetString("ResetRecoveryKeyWindow_ContinueButton", resourceCulture);
            }
        }
        
        public static string SetupWindow_DownloadKeyButton {
            get {
                return ResourceManager.GetString("SetupWindow_DownloadKeyButton", resourceCulture);
            }
        }
        
        public static string UnlockScreen_ResetButton {
            get {
                return ResourceManager.GetString("UnlockScreen_ResetButton", resourceCulture);
            }
        }
        
        public static string UnlockScreen_UnlockButton {
            get {
                return ResourceManager.GetString("UnlockScreen_UnlockButton", resourceCulture);
            }
        }
        
        public static string UserControl_PasswordInputError {
            get {
                return ResourceManager.GetString("UserControl_PasswordInputError", resourceCulture);
            }
        }
        
        public static string UserControl_PasswordStrengthMeter {
            get {
                return ResourceManager.GetString("UserControl_PasswordStrengthMeter", resourceCulture);
            }
        }
        
        public static string UserControl_RecoveryKeyTextBox {
            get {
                return ResourceManager.GetString("UserControl_RecoveryKeyTextBox", resourceCulture);
            }
        }
    }
}
