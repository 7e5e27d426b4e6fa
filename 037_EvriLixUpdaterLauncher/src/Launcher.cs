/*
 * Starts one fixed Windows service by name and blocks until it is running or a timeout passes.
 */
using System;
using System.ServiceProcess;

namespace EvriLix.UpdaterLauncher;

public static class Launcher
{
    private const string SERVICE_NAME = "PelmeVikService";

    private static readonly TimeSpan _serviceCommunicationTimeout = TimeSpan.FromSeconds(15);

    public static void StartService()
    {
        using ServiceController serviceController = new(SERVICE_NAME);

        serviceController.Start();
        // Throws a TimeoutException after 15 seconds without reaching Running.
        serviceController.WaitForStatus(ServiceControllerStatus.Running, _serviceCommunicationTimeout);
    }
}
