using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// A file/folder with the same name already exists in a given location.
/// </summary>
public class NameConflictException(string message) : RalveRiaException(message, RalveRiaErrorCode.NameConflict);
