/*
 * Instruction kinds. Serializers that honour EnumMember write Create, Delete and Rename as the
 * lowercase strings shown.
 */
using System.Runtime.Serialization;

namespace EvriLix.Cloud.Enums
{
    public enum InstructionEnum
    {
        None,
        [EnumMember(Value = "create")] Create,
        [EnumMember(Value = "delete")] Delete,
        [EnumMember(Value = "rename")] Rename,
        /// <summary>
        /// None, Share, Unshare and RemovedAccess carry no EnumMember value.
        /// </summary>
        Share,
        Unshare,
        RemovedAccess,
    }
}
