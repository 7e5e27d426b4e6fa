/*
 * Supplies window settings as a dynamic ExpandoObject, varying with the isLocationCenterOwner
 * flag.
 */
using System.Dynamic;

namespace EvriLix.Application.WindowSettings;

public interface IWindowSettingsService
{
  ExpandoObject GetSettings(bool isLocationCenterOwner);
}
