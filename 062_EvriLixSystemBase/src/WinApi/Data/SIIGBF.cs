using System;

namespace EvriLix.SystemBase.WinApi.Data
{
    /// <summary>
    /// IShellItemImageFactory.GetImage flags.
    /// </summary>
    [Flags]
    public enum SIIGBF
    {
        SIIGBF_BIGGERSIZEOK = 0x01,
        SIIGBF_ICONONLY = 0x04,
        SIIGBF_THUMBNAILONLY = 0x08
    }
}
