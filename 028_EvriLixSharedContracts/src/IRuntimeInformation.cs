/*
 * Answers yes-or-no questions about the running build's configuration.
 */
namespace EvriLix.Shared.Contracts;

public interface IRuntimeInformation
{
    bool IsDebug();

    bool IsQA();

    bool IsRC();

    bool IsProd();

    bool IsObfuscated();
}
