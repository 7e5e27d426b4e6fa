/*
 * Exception that wraps another exception as its inner exception; the public constructor always
 * uses the localized quick-tour error text from Errors as its message.
 */
using System;
using System.Runtime.Serialization;
using EvriLix.Data.Languages;

namespace EvriLix.OnboardingUI.Models
{
    [Serializable]
    public class OnboardingException : Exception
    {
        public OnboardingException(Exception exception) : 
            base(Errors.QuickTourErrorMessage, exception)
        {
        }

        /// <summary>
        /// Serialization constructor required by the [Serializable] type; it restores the message
        /// and the inner exception from the stored data.
        /// </summary>
        protected OnboardingException(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
        }
    }
}
