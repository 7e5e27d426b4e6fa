/*
 * Contract that turns a create-locker result into a CreatedLocker model.
 */
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Utils.Interfaces
{
    public interface ILockerInfoParser
    {
        CreatedLocker ConvertLockerInfo(RalveRiaCreateLockerResult createLockerResult);
    }
}
