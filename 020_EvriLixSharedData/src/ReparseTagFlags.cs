namespace EvriLix.Shared.Data;

/// <summary>
/// Bit layout and named constants of Windows' 32-bit reparse tag
/// (<c>IO_REPARSE_TAG</c>): bit 29 marks a name-surrogate tag (<c>IsReparseTagNameSurrogate</c>),
/// bit 31 a Microsoft-owned tag, and the cloud tag family shares one base
/// value with a per-provider subtype in bits 12–15 — hence the single base
/// constant plus a sub-provider mask rather than a constant per value.
/// </summary>
public static class ReparseTagFlags
{
    public const uint NameSurrogate = 0x20000000;

    public const uint Microsoft = 0x80000000;

    public const uint Directory = 0x10000000;

    /// <summary>
    /// The cloud family with a subtype of zero; IsCloud masks bits 12–15 away before comparing.
    /// </summary>
    public const uint CloudBase = 0x9000001A;

    public const uint CloudSubProviderMask = 0x0000F000;

    public static bool IsNameSurrogate(uint reparseTag) => (reparseTag & NameSurrogate) != 0;

    /// <summary>
    /// Every bit outside the subtype field must match the base, so a tag with any other bit changed
    /// is not a cloud tag.
    /// </summary>
    public static bool IsCloud(uint reparseTag) => (reparseTag & ~CloudSubProviderMask) == CloudBase;
}
