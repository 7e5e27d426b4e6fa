namespace EvriLix.Shared.Data
{
    /// <summary>
    /// Numbering differs from ActivityCallbackType (FetchData is 0 here, 1 there), so convert by
    /// name, not by cast.
    /// </summary>
    public enum CallbackType
    {
        FetchData,
        CancelFetchData,
        Dehydrate,
        Rename,
        RenameCompletion,
        Delete,
        DeleteCompletion,
        FileClose,
        FileOpen,
        ValidateData,

      // The same values under the names that other versions' callers use.
        FETCHDATA = FetchData, ACKDEHYDRATE = Dehydrate, ACKRENAME = Rename, ACKDELETE = Delete, ACKDATA = ValidateData,
        FileOpenComplete = FileOpen, FileCloseComplete = FileClose
    }
}
