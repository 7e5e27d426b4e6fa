/*
 * Envelope for messages between processes: an integer type code, string content and two flags.
 * Overloads accept either enum type, cast to int, and either a string, kept verbatim, or any
 * object, serialized to JSON first.
 */
namespace EvriLix.Core.Communication
{
    using Newtonsoft.Json;

    using EvriLix.Core.Communication.Enums;

    public class ProxyMessage
    {
        /// <summary>
        /// For Json.NET; both flags stay false here, whereas the other constructors default
        /// IsResponseRequired to true.
        /// </summary>
        public ProxyMessage()
        {
        }

        public ProxyMessage(int type, string content, bool isResponseRequired = true, bool invalidateSession = false)
        {
            MessageType = type;
            Content = content;
            IsResponseRequired = isResponseRequired;
            InvalidateSession = invalidateSession;
        }

        /// <summary>
        /// Null content stays null rather than becoming the JSON text null; anything else is
        /// serialized with default Json.NET settings.
        /// </summary>
        public ProxyMessage(int type, object content, bool isResponseRequired = true, bool invalidateSession = false)
            : this(type, content != null ? JsonConvert.SerializeObject(content) : null, isResponseRequired, invalidateSession)
        {
        }

        /// <summary>
        /// For string content, overload resolution picks this string overload over the object one,
        /// so "abc" is sent as abc and not as a quoted JSON string.
        /// </summary>
        public ProxyMessage(AppMessageTypeEnum type, string content, bool isResponseRequired = true, bool invalidateSession = false)
            : this((int)type, content, isResponseRequired, invalidateSession)
        {
        }

        /// <summary>
        /// content defaults to null, so a message built from a type alone has null Content.
        /// </summary>
        public ProxyMessage(AppMessageTypeEnum type, object content = null, bool isResponseRequired = true, bool invalidateSession = false)
            : this((int)type, content, isResponseRequired, invalidateSession)
        {
        }

        public ProxyMessage(SystrayMessageTypeEnum type, string content, bool isResponseRequired = true, bool invalidateSession = false)
            : this((int)type, content, isResponseRequired, invalidateSession)
        {
        }

        public ProxyMessage(SystrayMessageTypeEnum type, object content = null, bool isResponseRequired = true, bool invalidateSession = false)
            : this((int)type, content, isResponseRequired, invalidateSession)
        {
        }

        public int MessageType { get; set; }
        public string Content { get; set; }
        public bool IsResponseRequired { get; set; }
        public bool InvalidateSession { get; set; }
    }
}
