/*
 * A Result of ContainerAccess: either a success carrying the access, or a failure carrying a
 * FailReason with a null value.
 */
using EvriLix.Core.Functional;

namespace EvriLix.Core.LockerConfig
{
    public class ContainerAccessResult : Result<ContainerAccess>
    {
        public ContainerAccessFailReason FailReason { get; }

        public ContainerAccessResult(ContainerAccessFailReason failReason) : base(null, false)
        {
            FailReason = failReason;
        }

        public ContainerAccessResult(ContainerAccess value) : base(value, true)
        {
        }
    }
}
