namespace EvriLix.UI;

/// <summary>
/// Central place for Manage Access modal icon resource keys.
/// </summary>
internal static class ManageAccessIcons
{
    /// <summary>
    /// Values are resource keys looked up by name, so they must match the resource dictionary keys.
    /// </summary>
    public const string CopyLink = "LinkIconSource";
    public const string AddPeople = "UserAddNewIconSource";
    public const string RequestFiles = "RequestFileIconSource";
}
