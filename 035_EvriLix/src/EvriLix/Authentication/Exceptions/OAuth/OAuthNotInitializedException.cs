/*
 * Exception type that only passes its message to the base Exception.
 */
namespace EvriLix.Authentication.Exceptions.OAuth;

public class OAuthNotInitializedException(string message) : Exception(message)
{
}
