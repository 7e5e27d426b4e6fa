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
        None
    }
}
