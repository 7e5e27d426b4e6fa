using System;

namespace EvriLix.Data.Attributes
{
    /// <summary>
    /// Marks a user setting that is kept in the user's key-value storage under <see cref="Key"/>,
    /// so the settings updater pushes it to the vault and applies it back from there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StorageValueAttribute : Attribute
    {
        public StorageValueAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
