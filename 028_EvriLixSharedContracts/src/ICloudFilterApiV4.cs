using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// The cfapi client of the V4 design: the handle-based API over FileIdentityV4.
/// </summary>
public interface ICloudFilterApiV4 : ICloudFilterApiBase<FileIdentityV4>
{
}
