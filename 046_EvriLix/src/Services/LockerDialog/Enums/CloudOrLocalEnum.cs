/*
 * Whether a locker dialog choice is a cloud or a local locker.
 */
namespace EvriLix.Services.LockerDialog.Enums;

public enum CloudOrLocalEnum
{
  Cloud,
  Local
}
