using System;

namespace EvriLix.Analytics;

/// <summary>
/// Each call is expected to return the same anonymous id for the same device.
/// </summary>
internal interface IAnalyticsClientIdGenerator
{
    /// <summary>
    /// See <see cref="AnalyticsClientIdGenerator.Generate"/>.
    /// </summary>
    Guid Generate();
}
