namespace EvriLix.Shared.Data;

/// <summary>
/// Byte-backed from 1 with a gap at 8 and 9; the placeholder members restart at 10.
/// </summary>
public enum OwnOpType : byte
{
  Create = 1,
  Move,
  MoveDir,
  Delete,
  DeleteDir,
  Write,
  CreateDir,
  ConvertPlaceholder = 10, // 0x0A
  UpdatePlaceholder, // 0x0B
  RevertPlaceholder, // 0x0C
  SetOutOfSync, // 0x0D

  // The same values under the names that other versions' callers use.
  Remove = DeleteDir,
  OwnOpConvertToPlaceholder = ConvertPlaceholder, OwnOpUpdatePlaceholder = UpdatePlaceholder,
  OwnOpRevert = RevertPlaceholder, OwnOpMarkOutOfSync = SetOutOfSync
}
