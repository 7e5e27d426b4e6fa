/*
 * Lists build types whose Description text matches each member's name.
 */
using System.ComponentModel;

namespace EvriLix.Data.Tray.Enums;

public enum ApplicationBuildType
{
    [Description("QA")] QA = 0,
    [Description("UAT")] UAT = 1,
    [Description("PROD")] PROD = 2
}
