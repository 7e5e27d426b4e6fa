/*
 * Lists the item operations. A ClassType attribute tags each one with the service type that
 * implements it, and the numeric values are set explicitly.
 */
using EvriLix.Data.Attributes;

// ReSharper disable once CheckNamespace
namespace EvriLix.Infrastructure.Keys.Enums
{
    public enum ItemOperationEnum
    {
        [ClassType(typeof(RootFolderCreationService))]
        CreateRoot = 0,

        [ClassType(typeof(OrganizationUserItemCreateService))]
        Create = 1,

        [ClassType(typeof(ItemsListCreateService))]
        CreateList = 2,

        [ClassType(typeof(ItemUpdateService))]
        Update = 3
    }
}
