namespace EvriLix.Core.Communication.Models
{
    using Newtonsoft.Json;
    using EvriLix.Core.Communication.Enums;

    /// <summary>
    /// Error carrier whose error text lives in its own Error property, apart from the base error
    /// code.
    /// </summary>
    public class ErrorResponse : JsonResponse
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponse"/> class.
        /// </summary>
        /// <param name="error">Error message.</param>
        [JsonConstructor]
        public ErrorResponse(string error)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the value indicating if the error is not null.
        /// </summary>
        public bool AnyError => !string.IsNullOrEmpty(Error);

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        public string Error { get; set; }
    }
}
