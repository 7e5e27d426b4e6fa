/*
 * Pushes a key-value property into the logging scope and returns an IDisposable tied to it.
 */
namespace EvriLix.Shared.Contracts.Logging;

public interface ILoggerScopeContext
{
    IDisposable PushProperty<TValue>(string key, TValue value);
}
