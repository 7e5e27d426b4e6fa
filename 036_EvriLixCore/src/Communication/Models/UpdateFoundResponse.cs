/*
 * Carries one read-only UpdateAction; without a JsonConstructor attribute, Json.NET uses its
 * single constructor.
 */
namespace EvriLix.Core.Communication.Models
{
    using EvriLix.Data.Update.Enums;
    public class UpdateFoundResponse : JsonResponse
    {
        public UpdateFoundResponse(UpdateAction action)
        {
            Action = action;
        }

        public UpdateAction Action { get; }
    }
}
