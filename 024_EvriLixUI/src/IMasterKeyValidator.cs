/*
 * Asynchronously checks a candidate master password together with its already resolved strength
 * result.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;

namespace EvriLix.UI
{
    public interface IMasterKeyValidator
    {
        /// <summary>
        /// The set-up flow treats any result other than ValidationResult.Success as a rejection and
        /// shows its ErrorMessage.
        /// </summary>
        Task<ValidationResult> ValidateMasterPassword(UnmanagedSecureString secureString, PasswordStrengthResult passwordStrength);
    }
}
