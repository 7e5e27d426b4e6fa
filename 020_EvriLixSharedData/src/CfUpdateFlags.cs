using System;

namespace EvriLix.Shared.Data;

// https://learn.microsoft.com/en-us/windows/win32/api/cfapi/ne-cfapi-cf_update_flags
// Keep values aligned with Windows CF_UPDATE_FLAGS.
[Flags]
public enum CfUpdateFlags
{
    /// <summary>
    /// Combine with |, e.g. MarkInSync | Dehydrate is 0x6; each member is a single bit except None.
    /// </summary>
    None = 0x00000000,
    VerifyInSync = 0x00000001,
    MarkInSync = 0x00000002,
    Dehydrate = 0x00000004,
    EnableOnDemandPopulation = 0x00000008,
    DisableOnDemandPopulation = 0x00000010,
    RemoveFileIdentity = 0x00000020,
    ClearInSync = 0x00000040,
    RemoveProperty = 0x00000080,
    PassthroughFsMetadata = 0x00000100,
    AlwaysFull = 0x00000200,
    AllowPartial = 0x00000400,

    // The same flags under the names that other versions' callers read.
    UpdateNone = None,
    UpdateMarkInSync = MarkInSync,
    CF_UPDATE_FLAG_NONE = None,
    CF_UPDATE_FLAG_MARK_IN_SYNC = MarkInSync,
    CF_UPDATE_FLAG_CLEAR_IN_SYNC = ClearInSync,
    AlwaysFullUpdate = AlwaysFull
}
