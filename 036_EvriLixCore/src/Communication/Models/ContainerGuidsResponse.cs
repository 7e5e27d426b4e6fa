namespace EvriLix.Core.Communication.Models;

/// <summary>
/// Represents the tray's answer to a request for the container guids.
/// </summary>
public class ContainerGuidsResponse : JsonResponse
{
}
