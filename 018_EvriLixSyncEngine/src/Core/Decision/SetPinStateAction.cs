/*
 * Immutable InlineAction record pairing a file identifier with the FilePinState value to apply.
 */
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record SetPinStateAction(FileId FileId, FilePinState PinState) : InlineAction;
