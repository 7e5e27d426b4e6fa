using System;

namespace ralveria
{
/// <summary>
/// A file content's hash and the kind of hash.
/// </summary>
[Serializable]
public class ContentHash
{
    private HashType _type;
    private byte[] _value;
    public HashType Type
    {
        get
        {
            return this._type;
        }
    }
    public byte[] Value
    {
        get
        {
            return this._value;
        }
    }
    public ContentHash(HashType type, byte[] value)
    {
        this._type = type;
        this._value = value;
    }
    public override string ToString()
    {
        return string.Format("ContentHash {{Type{0}, Value{1}}}", this._type, this._value);
    }
}
}
