using System;

namespace ralveria
{
/// <summary>
/// Whose data the core opens, where it keeps its cache, and which environment it talks to.
/// </summary>
[Serializable]
public class UserSettings
{
    private Uuid _identityId;
    private string _cachePath;
    private Environment _environment;
    public Uuid IdentityId
    {
        get
        {
            return this._identityId;
        }
    }
    public string CachePath
    {
        get
        {
            return this._cachePath;
        }
    }
    public Environment Environment
    {
        get
        {
            return this._environment;
        }
    }
    public UserSettings(Uuid identityId, string cachePath, Environment environment)
    {
        this._identityId = identityId;
        this._cachePath = cachePath;
        this._environment = environment;
    }
    public override string ToString()
    {
        return string.Format("UserSettings {{IdentityId{0}, CachePath{1}, Environment{2}}}", this._identityId, this._cachePath, this._environment);
    }
}
}
