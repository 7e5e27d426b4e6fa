namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;

    using EvriLix.Core.Communication.Enums;

    /// <summary>
    /// Base of the messages that the processes send each other as JSON: the error code and text of
    /// the answer, NoError and none when it went well.
    /// </summary>
    public class JsonResponse
    {
        public JsonResponse() : this(ErrorCode.NoError, null)
        {
        }

        [JsonConstructor]
        public JsonResponse(ErrorCode errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
