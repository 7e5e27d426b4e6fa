namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;

    using UserSession;

    /// <summary>
    /// Represents User response from the background service.
    /// </summary>
    public class UserResponse : JsonResponse
    {
        /// <summary>
        /// Gets the response.
        /// </summary>
        public User ResponseValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserResponse"/> class.
        /// </summary>
        /// <param name="responseValue">Response object data.</param>
        [JsonConstructor]
        public UserResponse(User responseValue)
        {
            // Stores the received user unchanged; there is no validation or copying here.
            ResponseValue = responseValue;
        }
    }
}
