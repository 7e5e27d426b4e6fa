namespace EvriLix.Shared.Data;

/// <summary>
/// The numbering starts at 1, so default(ActivityCallbackType) is 0 and matches no named member.
/// </summary>
public enum ActivityCallbackType : byte
{
    FetchData = 1,
    ValidateData = 2,
    CancelFetch = 3,
    Delete = 4,
    DeleteComplete = 5,
    Dehydrate = 6,
    CloseDeleted = 7,

    // The names that the sync engine's orchestrator logs under.
    DeleteCompletion = DeleteComplete,
    CancelFetchData = CancelFetch
}
