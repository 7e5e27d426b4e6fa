/*
 * Renames serialized properties through a dictionary each subclass provides, on top of the
 * URL-safe Base64 handling of BaseContractResolver.
 */
using System.Collections.Generic;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace EvriLix.Core.Json
{
    public abstract class SimplePropertyResolver : BaseContractResolver
    {
        public abstract Dictionary<string, string> PropertyMappings { get; }

        protected bool IgnoreNotMapped { get; set; } = true;

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            // Keys are member names as the base resolver produced them. A member with no entry is
            // left out of the JSON entirely unless a subclass sets IgnoreNotMapped to false.
            if (PropertyMappings.TryGetValue(property.PropertyName, out string mappedName))
            {
                property.PropertyName = mappedName;
            }
            else if (IgnoreNotMapped)
            {
                property.Ignored = true;
            }

            return property;
        }
    }
}
