/*
 * Holds raw NTSTATUS codes as unsigned constants, so they can be matched in switch statements
 * against status values cast to uint. It also has a helper that classifies a status as success or
 * failure.
 */
namespace EvriLix.Shared;

/// <summary>
/// NTSTATUS options
/// </summary>
/// <remarks>
/// https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-erref/596a1078-e883-4972-9bbc-49e60bebca55
/// </remarks>
internal static class StatusOptions
{
    internal const uint STATUS_SUCCESS = 0x00000000;
    internal const uint STATUS_SOME_NOT_MAPPED = 0x00000107;
    //warning
    internal const uint STATUS_BUFFER_OVERFLOW = 0x80000005;
    internal const uint STATUS_NO_MORE_FILES = 0x80000006;
    internal const uint STATUS_INFO_LENGTH_MISMATCH = 0xC0000004;
    internal const uint STATUS_INVALID_PARAMETER = 0xC000000D;
    internal const uint STATUS_FILE_NOT_FOUND = 0xC000000F;
    internal const uint STATUS_NO_MEMORY = 0xC0000017;
    internal const uint STATUS_ACCESS_DENIED = 0xC0000022;
    internal const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;
    internal const uint STATUS_QUOTA_EXCEEDED = 0xC0000044;
    internal const uint STATUS_ACCOUNT_RESTRICTION = 0xC000006E;
    internal const uint STATUS_NONE_MAPPED = 0xC0000073;
    internal const uint STATUS_INSUFFICIENT_RESOURCES = 0xC000009A;
    internal const uint STATUS_DELETE_PENDING = 0xC0000056;
    internal const uint STATUS_DISK_FULL = 0xC000007F;
    internal const uint STATUS_FILE_TOO_LARGE = 0xC0000904;
    internal const uint STATUS_OBJECT_NAME_INVALID = 0xC0000033;
    internal const uint STATUS_VOLUME_DISMOUNTED = 0xC000026E;

    /// <summary>
    /// Reinterprets the code as signed, so any value with the top bit set is negative: 0x00000107
    /// counts as success, while 0x80000005 and 0xC0000022 count as failure.
    /// </summary>
    internal static bool NT_SUCCESS(uint ntStatus) => (int)ntStatus >= 0;
}
