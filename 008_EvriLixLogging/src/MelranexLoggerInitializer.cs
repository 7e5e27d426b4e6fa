using System;

namespace EvriLix.Logging;

/// <summary>
/// The one MelranexLogger of the process; NLog is configured on the first call when no start did it before.
/// </summary>
public static class MelranexLoggerInitializer
{
    private static readonly Lazy<MelranexLogger> Instance = new(() => new MelranexLogger());

    public static MelranexLogger GetInstance()
    {
        return Instance.Value;
    }
}
