namespace EvriLix.Core.Communication.Enums
{
    /// <summary>
    /// The messages that the main app sends the tray process (ProxyMessage.MessageType).
    /// </summary>
    public enum SystrayMessageTypeEnum
    {
        GetVersion,
        GetSystrayVersion,
        GetOrganizationInfo,
        GetContainerGuids,
        RestoreLockerConfig,
        ConvertLocker,
        RemoveFromRecents,
        TryLoadLocker,
        TryLoadLockerUnsafe,
        CheckPendingInvites,
        AcceptInvite,
        DeclineInvite,
        ShowNotificationSelf,
    }
}
