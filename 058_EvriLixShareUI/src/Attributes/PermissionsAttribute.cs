/*
 * Attribute holding the AclEnum roles given as params when it is applied.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.ShareUI.Attributes;

public class PermissionsAttribute : Attribute
{
    public AclEnum[]? ValidRoles { get; set; }

    public PermissionsAttribute(params AclEnum[] validRoles)
    {
        ValidRoles = validRoles;
    }
}
