/*
 * Internal contract with one parameterless call, which UpdaterModule binds to
 * UpdaterLauncherCommunicator.
 */
using EvriLix.Shared.Contracts;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Core.Utils;
using OneOf;
using OneOf.Types;

namespace EvriLix.Updater
{
    internal interface IUpdaterLauncherCommunicator
    {
        void StartPelmeVik();
    }
}
