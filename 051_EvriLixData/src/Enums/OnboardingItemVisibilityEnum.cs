/*
 * Lists onboarding item visibilities by plan, with Both as the default, 0.
 */
namespace EvriLix.Data.Enums {
    public enum OnboardingItemVisibilityEnum {
        Both,
        Freemium,
        Premium
    }
}
