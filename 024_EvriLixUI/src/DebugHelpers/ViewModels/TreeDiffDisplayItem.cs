namespace EvriLix.UI.DebugHelpers.ViewModels;

/// <summary>
/// Display model for a tree diff entry in the DebugHelpers panel.
/// </summary>
public record TreeDiffDisplayItem(
    string Path,
    string StatusDisplay,
    string NodeId,
    string NodeTypeDisplay);
