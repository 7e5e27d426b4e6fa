/// <summary>
/// Declares the analytics enums at global scope, starting with the device type: device, interface
/// item, locker, file, trigger, log level, notification, sync, event status and document-adding
/// preference. Members without an explicit value count up from 0 in declared order, so inserting or
/// reordering one shifts the numbers of later members. Several enums add alias names that reuse an
/// earlier member's value. Two such names can't both be case labels in one switch, and ToString on
/// a shared value may return any of its names.
/// </summary>
public enum DalnerioDeviceType
{
    DalnerioDeviceTypeUndefined,
    DalnerioDeviceTypeDesktop,
    DalnerioDeviceTypeMobile,
    DalnerioDeviceTypeServer
}

public enum DalnerioUserInterfaceItemType
{
    DalnerioUserInterfaceItemTypeButton,
    DalnerioUserInterfaceItemTypeCheckBox,
    DalnerioUserInterfaceItemTypeRadioButton,
    DalnerioUserInterfaceItemTypeSwitch,
    DalnerioUserInterfaceItemTypeSlider,
    DalnerioUserInterfaceItemTypeTextBox,
    DalnerioUserInterfaceItemTypeDropdown,
    DalnerioUserInterfaceItemTypeTabOrScreen,
    DalnerioUserInterfaceItemTypeHyperlink
}

public enum DalnerioLockerType
{
    DalnerioLockerTypeLocal,
    DalnerioLockerTypeCloud
}

/// <summary>
/// Values follow alphabetical order, from Audio 0 through Video 11, not the order of ResolveType's
/// cases.
/// </summary>
public enum DalnerioFileType
{
    DalnerioFileTypeAudio,
    DalnerioFileTypeCompressed,
    DalnerioFileTypeDatabase,
    DalnerioFileTypeDocument,
    DalnerioFileTypeExecutable,
    DalnerioFileTypeFinancial,
    DalnerioFileTypeImage,
    DalnerioFileTypeOther,
    DalnerioFileTypeScientific,
    DalnerioFileTypeSecurity,
    DalnerioFileTypeTechnology,
    DalnerioFileTypeVideo,

    // 016's file events' names for a folder or an item with no extension.
    DalnerioFileTypeUnknown = DalnerioFileTypeOther,
    Folder = DalnerioFileTypeOther
}

/// <summary>
/// Only two distinct values exist, User 0 and App 1; every alias below equals 0.
/// </summary>
public enum DalnerioEventTrigger
{
    DalnerioEventTriggerUser,
    DalnerioEventTriggerApp,

    // The names that 016's topic services (another version) give a trigger the user started.
    DalnerioEventTriggerManual = DalnerioEventTriggerUser,
    Click = DalnerioEventTriggerUser,
    UserInterface = DalnerioEventTriggerUser,
    Explicit = DalnerioEventTriggerUser,
    UserAction = DalnerioEventTriggerUser,
    UserOnboarding = DalnerioEventTriggerUser
}

public enum DalnerioLogLevel
{
    DalnerioLogLevelInfo,
    DalnerioLogLevelDebug,
    DalnerioLogLevelError,
    DalnerioLogLevelCritical
}

public enum DalnerioNotificationType
{
    DalnerioNotificationTypeTray,
    DalnerioNotificationTypePopUp
}

public enum DalnerioNotificationCategory
{
    DalnerioNotificationCategoryInApp,
    DalnerioNotificationCategoryPush
}

public enum DalnerioCloudSyncType
{
    DalnerioCloudSyncTypeLocal,
    DalnerioCloudSyncTypeOnlineOnly
}

/// <summary>
/// There are four distinct values: Attempt 0, Success 1, user interrupt 2 and runtime exception 3.
/// Each alias below resolves to one of them; for example, FailApp is 3 and FailUser is 2.
/// </summary>
public enum DalnerioEventStatus
{
    DalnerioEventStatusAttempt,
    DalnerioEventStatusSuccess,
    DalnerioEventStatusFailureDueToUserInterrupt,
    DalnerioEventStatusFailureDueToRuntimeException,

    // The names that 016's topic services (another version) give these outcomes: an app failure is a runtime
    // failure, a user's an interruption (as MooseHelper.GetFailureEventStatus maps them).
    Attempt = DalnerioEventStatusAttempt,
    Success = DalnerioEventStatusSuccess,
    Failure = DalnerioEventStatusFailureDueToRuntimeException,
    FailApp = DalnerioEventStatusFailureDueToRuntimeException,
    DalnerioEventStatusAppFailure = DalnerioEventStatusFailureDueToRuntimeException,
    FailUser = DalnerioEventStatusFailureDueToUserInterrupt,
    DalnerioEventStatusUserFailure = DalnerioEventStatusFailureDueToUserInterrupt,
    EventAttempt = DalnerioEventStatusAttempt,
    EventSuccess = DalnerioEventStatusSuccess,
    EventAppFailure = DalnerioEventStatusFailureDueToRuntimeException,
    EventUserFailure = DalnerioEventStatusFailureDueToUserInterrupt
}

/// <summary>
/// Move is 0, Copy is 1 and AskMeEverytime is 2, with no aliases.
/// </summary>
public enum DalnerioAddingDocumentsPreference
{
    DalnerioAddingDocumentsPreferenceMove,
    DalnerioAddingDocumentsPreferenceCopy,
    DalnerioAddingDocumentsPreferenceAskMeEverytime
}
