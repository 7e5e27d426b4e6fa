using System;

namespace EvriLix.Data.Attributes
{
    /// <summary>
    /// Names the class that handles an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ClassTypeAttribute : Attribute
    {
        public Type ClassType { get; }

        public ClassTypeAttribute(Type classType)
        {
            ClassType = classType;
        }
    }
}
