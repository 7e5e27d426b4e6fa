using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts.Authentication;

public interface ILocalLogoutService
{
    Task LogoutLocally();
}
