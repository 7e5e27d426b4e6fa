using System;

namespace ralveria
{
/// <summary>
/// The share link to unlock, its secret and code, and the environment it lives in.
/// </summary>
[Serializable]
public class ShareLinkSettings
{
    private Uuid _shareLinkId;
    private byte[] _linkSecret;
    private byte[] _secureCode;
    private Environment _environment;
    public Uuid ShareLinkId
    {
        get
        {
            return this._shareLinkId;
        }
    }
    public byte[] LinkSecret
    {
        get
        {
            return this._linkSecret;
        }
    }
    public byte[] SecureCode
    {
        get
        {
            return this._secureCode;
        }
    }
    public Environment Environment
    {
        get
        {
            return this._environment;
        }
    }
    public ShareLinkSettings(Uuid shareLinkId, byte[] linkSecret, byte[] secureCode, Environment environment)
    {
        this._shareLinkId = shareLinkId;
        this._linkSecret = linkSecret;
        this._secureCode = secureCode;
        this._environment = environment;
    }
    public override string ToString()
    {
        return string.Format("ShareLinkSettings {{ShareLinkId{0}, LinkSecret{1}, SecureCode{2}, Environment{3}}}", this._shareLinkId, this._linkSecret, this._secureCode, this._environment);
    }
}
}
