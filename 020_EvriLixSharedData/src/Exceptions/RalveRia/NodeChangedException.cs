using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// An update could not be done as we lack write permissions to sync the entire tree.
/// Server requires the entire tree to be valid before performing any operation.
/// </summary>
public class NodeChangedException(string message) : RalveRiaException(message, RalveRiaErrorCode.NodeChanged);
