using System.Text;

namespace EvriLix.Shared.Data;

/// <summary>
/// Thrown when the target name of a Move/Rename operation exceeds the cloud's 256-byte
/// UTF-8 limit. Derives from <see cref="ConstraintViolationException"/> (and thus from
/// <see cref="RalveRiaException"/>) so generic RalveRia-aware handlers still catch it.
/// The dedicated subclass lets SyncEngine recognize the deterministic cloud rejection and
/// transition the affected file/folder into the unsyncable set, instead of retrying it
/// on every login. The matcher in SyncEngine, which reads
/// <see cref="RalveRiaException.Message"/> from RalveRia-thrown exceptions, looks for the
/// RalveRia wording (<c>RalveRiaMessagePrefix</c>); c# throw sites use the c#-only wording in
/// <c>SpaceConstants.DROP_MAX_FILENAME_LENGTH_BYTES</c> so the string surfaces cleanly
/// in UI and logs. The check is byte-length (UTF-8), not char-count.
/// </summary>
public class NameTooLongException : ConstraintViolationException
{
    /// <summary>
    /// Matched against RalveRia messages. It must stay identical to RalveRia's wording or detection
    /// silently fails.
    /// </summary>
    public const string RalveRiaMessagePrefix = "The name of the destination exceeds maximum supported size";
    /// <summary>
    /// The limit is in bytes, not chars.
    /// </summary>
    public const int MaxNameBytes = 256;

    public NameTooLongException(string message) : base(message)
    {
    }

    /// <summary>
    /// Exactly 256 bytes is allowed. Multi-byte chars count fully, so 86 three-byte chars (258
    /// bytes) exceed the limit even though that is only 86 chars.
    /// </summary>
    public static bool Exceeds(string name) => Encoding.UTF8.GetByteCount(name) > MaxNameBytes;
}
