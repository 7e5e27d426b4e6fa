/*
 * Lists the three container document kinds, each tagged with its file extension as Description and
 * a short label as Display name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace EvriLix.FileSystem.Shared;

public enum ContainerFileTypes
{
    [Description("docx")]
    [Display(Name = "word")]
    MicrosoftWord,

    [Description("xlsx")]
    [Display(Name = "xl")]
    MicrosoftExcel,

    [Description("pptx")]
    [Display(Name = "ppt")]
    MicrosoftPowerPoint,
}
