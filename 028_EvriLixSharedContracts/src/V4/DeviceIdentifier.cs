namespace EvriLix.Shared.Contracts.V4;

/// <summary>
/// Identifies a registered device.
/// </summary>
/// <param name="Value">The device's GUID identifier.</param>
public readonly record struct DeviceIdentifier(Guid Value)
{
    /// <summary>
    /// Prints only the GUID, so the text carries no record wrapper and matches the plain identifier
    /// string.
    /// </summary>
    public override string ToString() => Value.ToString();
}
