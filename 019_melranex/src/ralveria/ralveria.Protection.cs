/*
 * Secret is 0 and the default; SecretAndPassword is 1.
 */
namespace ralveria;

public enum Protection
{
    Secret = 0,
    SecretAndPassword = 1,
}
