/*
 * Attribute carrying one settable ItemPriority, which EventEnum uses to tag each event member.
 */
using System;
using EvriLix.Cloud.Queue.Enums;


namespace EvriLix.Cloud.Attributes
{
    public class PriorityAttribute : Attribute
    {
        public ItemPriority Priority { get; set; }
    }

}
