/*
 * Fixes JsonBase64Converter to URL-safe Base64 behind a constructor that takes no arguments.
 */
using EvriLix.SystemBase.Json;

using static Sodium.Utilities;

namespace EvriLix.Core.Json
{
    public class UrlSafeBase64Converter : JsonBase64Converter
    {
        public UrlSafeBase64Converter() : base(Base64Variant.UrlSafe)
        {
        }
    }
}
