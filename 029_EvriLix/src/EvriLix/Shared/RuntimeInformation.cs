/*
 * Reports a fixed build flavour to code that checks IRuntimeInformation.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

public class RuntimeInformation : IRuntimeInformation
{
    public bool IsDebug() => false;

    public bool IsQA() => false;

    public bool IsRC() => false;

    public bool IsProd() => !IsRC() && !IsDebug() && !IsQA();

    public bool IsObfuscated() => IsRC() || IsProd();

    public static bool IsRunningInWrapper { get; set; } = false;
}
