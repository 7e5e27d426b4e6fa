using System;
using System.ComponentModel;
using System.Resources;

namespace EvriLix.Data.Attributes
{
    /// <summary>
    /// A description read from a resource class by key, so an enum member shows the text of the
    /// current culture wherever its DescriptionAttribute is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;
        private readonly ResourceManager _resourceManager;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceKey = resourceKey;
            _resourceManager = new ResourceManager(resourceType);
        }

        public override string Description => _resourceManager.GetString(_resourceKey) ?? _resourceKey;
    }
}
