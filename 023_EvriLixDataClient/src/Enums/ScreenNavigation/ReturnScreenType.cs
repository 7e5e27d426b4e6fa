namespace EvriLix.Data.Client.Enums.ScreenNavigation
{
    /// <summary>
    /// Screen to return to after a navigation step; None means no return.
    /// </summary>
    public enum ReturnScreenType
    {
        FileExplorer,
        MasterPasswordCreation,
        MasterPasswordEntry,
        EncryptType,
        MasterPassword,
        Logout,
        None,

        /// <summary>
        /// The older names that the header bar's Back reads: back to the file explorer, to master password creation and entry.
        /// </summary>
        ExitManagement = FileExplorer,
        CreateMasterPassword = MasterPasswordCreation,
        EnterMasterPassword = MasterPasswordEntry,

        /// <summary>
        /// The name the settings screen sets: back to the file explorer, the frame that the settings open from.
        /// </summary>
        Wrapper = FileExplorer
    }
}
