/*
 * Lists the states of an item share. Only Pending and Accepted carry lowercase EnumMember names
 * for serialization.
 */
using System.Runtime.Serialization;

namespace EvriLix.Data.Enums {
    public enum ItemShareStatusEnum {
        None,
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "accepted")]
        Accepted,
        PendingNewUser,
        RejectedInvitation,
        AcceptedInvitation,
        RemovedShare,
    }
}
