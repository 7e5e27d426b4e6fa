using System;

namespace vc.cppcli.attributes.bn
{
    /// <summary>
    /// Declare inline namespaces
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        /// <summary>
        /// Instantiate an instance of the <see cref="CppInlineNamespaceAttribute"/> class.
        /// </summary>
        public CppInlineNamespaceAttribute(string Text) { }
    }
}
