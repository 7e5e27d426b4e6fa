using System;

namespace ralveria
{
/// <summary>
/// An error as the core reports it: a message and its code.
/// </summary>
[Serializable]
public class Error
{
    private string _message;
    private ErrorCode _code;
    public string Message
    {
        get
        {
            return this._message;
        }
    }
    public ErrorCode Code
    {
        get
        {
            return this._code;
        }
    }
    public Error(string message, ErrorCode code)
    {
        this._message = message;
        this._code = code;
    }
    public override string ToString()
    {
        return string.Format("Error {{Message{0}, Code{1}}}", this._message, this._code);
    }
}
}
