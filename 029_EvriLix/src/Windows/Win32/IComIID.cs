/*
 * Lets generic code read each implementing type's Guid statically, without an instance.
 */
namespace Windows.Win32;

public interface IComIID
{
    static abstract ref readonly global::System.Guid Guid { get; }
}
