/*
 * Names the features that can be switched on or off. Each member's Display name equals its member
 * name, so code that reads the Display attribute gets the same text as ToString. Values run from 0
 * in declaration order.
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.Data.Enums {
    public enum FeatureEnum {
        [Display(Name = "ForceUpdate")] ForceUpdate,
        [Display(Name = "LocalLockerConvert")] LocalLockerConvert,
        [Display(Name = "CloudLockerConvert")] CloudLockerConvert,
        [Display(Name = "CloudLockerShare")] CloudLockerShare,
        [Display(Name = "Cloud2LocalConverter")] Cloud2LocalConverter,
        [Display(Name = "Local2CloudConverter")] Local2CloudConverter,
        [Display(Name = "CloudShare")] CloudShare,
        [Display(Name = "WindowsHello")] WindowsHello,
        [Display(Name = "CloudVersionUpgrade")] CloudVersionUpgrade,
    }
}
