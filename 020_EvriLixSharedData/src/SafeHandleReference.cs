using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace EvriLix.Shared.Data;

/// <summary>
/// Holds an added reference on another SafeHandle so it cannot be released while this wrapper is
/// alive.
/// </summary>
public class SafeHandleReference : CriticalHandleZeroOrMinusOneIsInvalid {
  private readonly SafeHandle _safeHandle;
  private bool _referenced;

  public SafeHandleReference(SafeHandle safeHandle) {
    ArgumentNullException.ThrowIfNull(safeHandle);
    _safeHandle = safeHandle;
    // Sets _referenced only when the add-ref succeeds; ReleaseHandle relies on this flag.
    safeHandle.DangerousAddRef(ref _referenced);
    handle = safeHandle.DangerousGetHandle();
  }

  public static implicit operator SafeHandle(SafeHandleReference reference) {
    return reference._safeHandle;
  }

  /// <summary>
  /// Throws once this wrapper is closed, so no raw handle escapes after release.
  /// </summary>
  public static implicit operator nint(SafeHandleReference reference) {
    if (reference.IsClosed) {
      throw new ObjectDisposedException(nameof(SafeHandleReference), "Cannot use SafeHandleReference after disposal.");
    }

    return reference.handle;
  }

  /// <summary>
  /// Drops the reference only if it was actually taken, so the count stays balanced.
  /// </summary>
  protected override bool ReleaseHandle() {
    if (_referenced) {
      _safeHandle.DangerousRelease();
    }

    // Supposing that reference and underlying handle were closed simultaneously,
    // only one handler must return a `true` value, others should return `false`.
    // Thus, return `_referenced` just in case.
    return _referenced;
  }
}
