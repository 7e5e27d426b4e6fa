namespace EvriLix.VaultManager;

/// <summary>
/// JSON schemas that a decrypted locker value must meet before it is deserialised: the locker
/// definition (DecryptedLockerDefinition) and the file tree (DecryptedLockerFileTree).
/// </summary>
internal static class LockerJsonSchemas
{
    public const string LockerPropertiesSchema = """
        {
          "type": "object",
          "required": ["name", "item_id", "keys", "config_version", "crypto_version", "marked_for_deletion"],
          "properties": {
            "name": { "type": "string" },
            "item_id": { "type": "string", "format": "uuid" },
            "keys": { "type": "object" },
            "config_version": { "type": "string" },
            "crypto_version": { "type": "integer" },
            "shard_url": { "type": ["string", "null"] },
            "marked_for_deletion": { "type": "boolean" }
          }
        }
        """;

    public const string LockerFileTreeSchema = """
        {
          "type": "object",
          "required": ["tree", "version"],
          "properties": {
            "tree": {
              "type": "array",
              "items": {
                "type": "object",
                "required": ["id", "is_deleted", "mod_time", "path", "size", "type"],
                "properties": {
                  "id": { "type": "string", "format": "uuid" },
                  "is_deleted": { "type": "boolean" },
                  "mod_time": { "type": "integer" },
                  "path": { "type": "string" },
                  "size": { "type": "integer" },
                  "url": { "type": ["string", "null"] }
                }
              }
            },
            "icons": { "type": ["object", "null"] },
            "version": { "type": "string" }
          }
        }
        """;
}
