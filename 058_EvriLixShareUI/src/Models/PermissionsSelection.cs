/*
 * Plain pair of an AclEnum permission and an optional description.
 */
using EvriLix.Data.Enums;

namespace EvriLix.ShareUI.Models;

public class PermissionsSelection
{
    public string? Description { get; set; }
    public AclEnum Permission { get; set; }
}
