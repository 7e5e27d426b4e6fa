/*
 * Holds one cloud locker's id, name, owner, shard URL, configuration version, access level and an
 * optional instruction as a mutable internal data object.
 */
using System;
using EvriLix.Cloud.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Cloud.Models
{
    internal class CloudLocker
    {
        public Guid Id { get; set; }
        public Enums.InstructionEnum? Instruction { get; set; }
        public string Name { get; set; }
        public Guid UserUuid { get; set; }
        public string ShardUrl { get; set; }
        public int CloudConfigVersion { get; set; }
        public Data.Enums.AclEnum Permission { get; set; }
    }
}
