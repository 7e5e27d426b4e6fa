namespace EvriLix.Data.Enums
{
    /// <summary>
    /// What to do with files dropped or pasted into a locker, as the user's setting and as a
    /// collision choice. Older settings spell two of the values in capitals.
    /// </summary>
    public enum CopyOrMoveEnum
    {
        None,
        Copy,
        Move,
        Ask,
        Selected,
        SkipOnErrorsOnly,
        MoveAndDelete,

        MOVE = Move,
        ASK_ALWAYS = Ask
    }
}
