using System;

namespace ralveria
{
/// <summary>
/// What unlocking a share link gives: the journal it opens.
/// </summary>
[Serializable]
public class ShareLinkUnlockResult
{
    private Uuid _journalId;
    public Uuid JournalId
    {
        get
        {
            return this._journalId;
        }
    }
    public ShareLinkUnlockResult(Uuid journalId)
    {
        this._journalId = journalId;
    }
    public override string ToString()
    {
        return string.Format("ShareLinkUnlockResult {{JournalId{0}}}", this._journalId);
    }
}
}
