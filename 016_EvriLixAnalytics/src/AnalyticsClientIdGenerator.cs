/*
 * Supplies the analytics client id by creating a new Services.AnalyticsClientIdGenerator on each
 * Generate call and returning its result.
 */
using System.Buffers.Binary;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using DeviceId;
using DeviceId.Windows;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Analytics;

internal partial class AnalyticsClientIdGenerator : IAnalyticsClientIdGenerator
{
    private const int GUID_INIT_ARRAY_LENGTH = 16;

    /// <summary>
    /// The same hardware-based id as <see cref="Services.AnalyticsClientIdGenerator.Generate"/>.
    /// </summary>
    public Guid Generate() => new Services.AnalyticsClientIdGenerator().Generate();
}
