namespace EvriLix.Shared.Contracts;

/// <summary>
/// RalveRia operations that can be injected.
/// </summary>
public enum RalveRiaInjectedOperation
{
    AddNode,
    UpdateNode,
    DeleteNode,
    UnmarkNode,
    MarkNode,
    DownloadContent,
    GetNodeAncestors,
    ListUsers,
    ListNodes,
    StartObservingRemote,
}
