namespace EvriLix.Shared.Contracts.V4;

/// <summary>
/// ralveRia operations that can be singled out by name, one value per operation.
/// </summary>
public enum RalveRiaInjectedOperation
{
    AddNode,
    UpdateNode,
    DeleteNode,
    UnmarkNode,
    DownloadContent,
    GetNodeAncestors,
}
