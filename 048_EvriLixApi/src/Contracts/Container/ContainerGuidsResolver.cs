/*
 * Renames for container guid entries: Salt and Guid keep their names, while MappingId maps to
 * LocalUserId.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class ContainerGuidsResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            {"Salt", "Salt"},
            {"MappingId", "LocalUserId"},
            {"Guid", "Guid"}
        };
    }
}
