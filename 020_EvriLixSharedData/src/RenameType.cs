namespace EvriLix.Shared.Data;

/// <summary>
/// Byte-backed and numbered from 1, so 0 is not a defined type.
/// </summary>
public enum RenameType : byte
{
  Rename = 1,
  RenameCompletion,

  // The names ActivityDatabase writes: the rename callback itself, and its completion.
  Metadata = Rename,
  Completion = RenameCompletion
}
