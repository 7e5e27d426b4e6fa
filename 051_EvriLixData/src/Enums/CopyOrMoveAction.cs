namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Result of asking the user to copy, move or cancel.
    /// </summary>
    public enum CopyOrMoveAction
    {
        Cancel,
        Copy,
        Move,
        // The name 046's drag and drop gives the cancelled choice.
        None = Cancel
    }
}
