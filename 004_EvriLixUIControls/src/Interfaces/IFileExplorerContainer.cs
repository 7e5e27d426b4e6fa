/*
 * Caliburn screen contract for an explorer container. ShouldBeActivated decides from file count,
 * locker id and root position whether to activate it.
 */
using Caliburn.Micro;
using EvriLix.UIControls.Abstract;
using System;
using System.Threading.Tasks;

namespace EvriLix.UIControls.Interfaces
{
    public interface IFileExplorerContainer : IScreen
    {
        bool IsPasteEnabled { get; }

        void RefreshContainer();

        Task AfterActivate();

        bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot);
    }
}
