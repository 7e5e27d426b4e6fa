namespace EvriLix.SystemBase.WinApi.Data
{
    /// <summary>
    /// The HRESULT values that the shell calls are checked against.
    /// </summary>
    public enum HResult
    {
        Ok = 0,
        WTS_E_FAILEDEXTRACTION = unchecked((int)0x8004B200)
    }
}
