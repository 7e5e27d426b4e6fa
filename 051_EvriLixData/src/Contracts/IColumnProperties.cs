using System;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// What the file explorer's columns show of an item.
    /// </summary>
    public interface IColumnProperties
    {
        string Name { get; }
        string ItemSize { get; }
        string Type { get; }
        string DateModifiedString { get; }
        long SizeInBytes { get; }
        DateTime? DateModified { get; }
    }
}
