/*
 * Gets instances by type, by a class Type, or by an enum value.
 */
using System;

namespace EvriLix.Core.Contracts
{
    public interface IInstanceLoader
    {
        T GetInstance<T>();
        T GetInstance<T>(Type classType);
        T GetInstance<T>(Enum enumValue) where T : class;
    }
}
