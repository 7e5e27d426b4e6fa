namespace EvriLix.Core.Communication.Enums
{
    /// <summary>
    /// The messages that the tray process sends the main app (ProxyMessage.MessageType).
    /// </summary>
    public enum AppMessageTypeEnum
    {
        CloseTheApp,
        UpdateAggregatedSyncStatus,
        UpdateSyncStatus,
        HasItemsFromLocker,
        OperationFailed,
        ConvertLocker,
        ConvertLockerSuccess,
        ConversionProgressUpdate,
        LockerPostConversion,
        CheckOperationsOnLocker,
        SendUserUpdate,
        LockerNameSyncError,
        OrganizationInviteRequest,
        OrganizationUpdatedInfo,
    }
}
