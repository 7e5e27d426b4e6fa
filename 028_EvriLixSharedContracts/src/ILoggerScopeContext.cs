namespace EvriLix.Shared.Contracts;

/// <summary>
/// A wrapper around <see cref="Serilog.Context.LogContext"/> to facilitate testing.
/// </summary>
public interface ILoggerScopeContext
{
    /// <summary>Pushes a serilog log context property onto the context stack. An <see cref="IDisposable"/>
    /// is returned that must <see cref="IDisposable.Dispose"/> of the pushed property.
    /// </summary>
    /// <param name="key">The property name.</param>
    /// <param name="value">The property value.</param>
    /// <typeparam name="TValue">The property value type.</typeparam>
    /// <returns>An <see cref="IDisposable"/> that must <see cref="IDisposable.Dispose"/> of the pushed property.</returns>
    IDisposable PushProperty<TValue>(string key, TValue value);
}
