/*
 * Renames for share info: MappingId maps to LocalUserId, while ReceiverKeychainGUID,
 * SenderKeychainGUID and Timestamp keep the same name on both sides.
 */
using System.Collections.Generic;
using EvriLix.Core.Json;

namespace EvriLix.Api.Contracts.Container
{
    public class ShareInfoResolver : SimplePropertyResolver
    {
        public override Dictionary<string, string> PropertyMappings => new Dictionary<string, string>
        {
            {"ReceiverKeychainGUID", "ReceiverKeychainGUID"},
            {"MappingId", "LocalUserId"},
            {"SenderKeychainGUID", "SenderKeychainGUID"},
            {"Timestamp", "Timestamp"}
        };
    }
}
