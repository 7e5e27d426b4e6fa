/*
 * Queue priorities whose numbers rise from Immediate 0 to Low 3; None sits apart at 99.
 */
namespace EvriLix.Cloud.Queue.Enums
{
    public enum ItemPriority
    {
        Immediate = 0,
        High      = 1,
        Moderate  = 2,
        Low       = 3,
        None      = 99
    }
}
