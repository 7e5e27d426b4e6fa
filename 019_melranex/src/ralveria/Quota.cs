using System;

namespace ralveria
{
/// <summary>
/// The user's storage quota in bytes.
/// </summary>
[Serializable]
public class Quota
{
    private long _available;
    private long _used;
    public long Available
    {
        get
        {
            return this._available;
        }
    }
    public long Used
    {
        get
        {
            return this._used;
        }
    }
    public Quota(long available, long used)
    {
        this._available = available;
        this._used = used;
    }
    public override string ToString()
    {
        return string.Format("Quota {{Available{0}, Used{1}}}", this._available, this._used);
    }
}
}
