using System;

namespace ralveria
{
/// <summary>
/// What an unlock gives: the user's root journal and the root of what is shared with them.
/// </summary>
[Serializable]
public class UnlockResult
{
    private Uuid _userRootJournalId;
    private Uuid _sharedRootJournalId;
    public Uuid UserRootJournalId
    {
        get
        {
            return this._userRootJournalId;
        }
    }
    public Uuid SharedRootJournalId
    {
        get
        {
            return this._sharedRootJournalId;
        }
    }
    public UnlockResult(Uuid userRootJournalId, Uuid sharedRootJournalId)
    {
        this._userRootJournalId = userRootJournalId;
        this._sharedRootJournalId = sharedRootJournalId;
    }
    public override string ToString()
    {
        return string.Format("UnlockResult {{UserRootJournalId{0}, SharedRootJournalId{1}}}", this._userRootJournalId, this._sharedRootJournalId);
    }
}
}
