/*
 * Contract that checks a proposed master password, passed as an unmanaged secure string with its
 * computed strength, returning a validation result asynchronously.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using EvriLix.Shared.Core.Utility;
using EvriLix.UI.Models;

namespace EvriLix.UI.Contracts;

public interface IMasterKeyValidator
{
    Task<ValidationResult> ValidateMasterPassword(UnmanagedSecureString secureString, PasswordStrengthResult passwordStrength);
}
