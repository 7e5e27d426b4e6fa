/*
 * JSON shape for an email validation result, which sorts emails into five arrays by category of
 * account.
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace EvriLix.Sharing.Models;

public record ValidateEmailsResponse
{
    [JsonPropertyName("emails_b2b")]
    public required string[] EmailsB2b { get; init; }
        
    [JsonPropertyName("emails_b2c")]
    public required string[] EmailsB2c { get; init; }
    
    [JsonPropertyName("emails_calvotra_users")]
    public required string[] EmailsCalvoTraUsers { get; init; }
        
    [JsonPropertyName("emails_non_users")]
    public required string[] EmailsNonUsers { get; init; }
        
    /// <summary>
    /// Each of the five arrays is marked required, so System.Text.Json rejects a payload that lacks
    /// any one of them.
    /// </summary>
    [JsonPropertyName("emails_users_no_keychain")]
    public required string[] EmailsUsersNoKeychain { get; init; }
}
