/*
 * Three subscription types numbered 0 to 2; Freemium is the default value.
 */
namespace EvriLix.Shared.Data;

public enum UserSubscriptionType
{
  Freemium,
  Premium,
  SubscriptionTrial
}
