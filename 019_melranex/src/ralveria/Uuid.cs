using System;

namespace ralveria
{
/// <summary>
/// A 128-bit id as the core holds it: two 64-bit halves (see EvriLix.V4.Mapping.ToGuid/ToUuid).
/// </summary>
[Serializable]
public class Uuid
{
    private long _low;
    private long _high;
    public long Low
    {
        get
        {
            return this._low;
        }
    }
    public long High
    {
        get
        {
            return this._high;
        }
    }
    public Uuid(long low, long high)
    {
        this._low = low;
        this._high = high;
    }
    public override string ToString()
    {
        return string.Format("Uuid {{Low{0}, High{1}}}", this._low, this._high);
    }
}
}
