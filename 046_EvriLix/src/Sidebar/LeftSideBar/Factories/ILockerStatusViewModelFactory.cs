using System;
using Caliburn.Micro;

namespace EvriLix.Sidebar.LeftSideBar.Factories
{
    public interface ILockerStatusViewModelFactory
    {
        Screen Create(Guid lockerId);
    }
}
