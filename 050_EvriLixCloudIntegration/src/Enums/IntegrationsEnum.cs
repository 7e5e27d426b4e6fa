/*
 * Lists the supported cloud storage services, each tagged with a readable description and a
 * camel-case display name.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace EvriLix.CloudIntegration.Enums
{
    public enum IntegrationsEnum
    {
        [Description("Dropbox")]
        [Display(Name = "dropbox")]
        Dropbox,

        [Description("Google Drive")]
        [Display(Name = "googleDrive")]
        GoogleDrive
    }
}
