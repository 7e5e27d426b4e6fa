/*
 * Attribute that records the set of roles named as valid for the element it marks.
 */
using System;
using EvriLix.Data.Enums;

namespace EvriLix.UserAccess
{
    public class PermissionsAttribute : Attribute
    {
        public AclEnum[] ValidRoles { get; set; }

        public PermissionsAttribute(AclEnum[] validRoles)
        {
            ValidRoles = validRoles;
        }
    }
}
