namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;

    using EvriLix.Core.Communication.Enums;

    /// <summary>
    /// Represents Boolean response from the background service.
    /// </summary>
    public class BooleanResponse : JsonResponse
    {
        /// <summary>
        /// Gets the response.
        /// </summary>
        public bool ResponseValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanResponse"/> class.
        /// </summary>
        /// <param name="responseValue">Response boolean data.</param>
        [JsonConstructor]
        public BooleanResponse(bool responseValue)
        {
            // A false value is a valid result, not an error; errors come through the base fields.
            ResponseValue = responseValue;
        }
    }
}
