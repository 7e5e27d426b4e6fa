/*
 * Returns the current user as a Result. It is Ok only when a user is present and marked
 * authenticated, and Fail with an empty message otherwise. Any exception is logged and turned into
 * the same failure, so this code always returns a completed task.
 */
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Core.UserSession.Interface;
using EvriLix.Logging.Interfaces;

namespace Melranex.Authentication.Services.UserSession
{
    public class CurrentUserRetrievalGrpcService : ICurrentUserRetrievalGrpcService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IMelranexLogger _logger;

        public CurrentUserRetrievalGrpcService(ICurrentUser currentUser, IMelranexLogger logger)
        {
            _currentUser = currentUser;
            _logger = logger;
        }
        
        public Task<Result<User>> GetCurrentUser()
        {
            try
            {
                if (_currentUser.User != null && _currentUser.IsAuthenticated)
                {
                    // The cast throws InvalidCastException if the user is of another type, and the
                    // catch below turns that into a failure.
                    return Result.Ok((User)_currentUser.User).AsTask();
                }
            
                return Result.Fail<User>(string.Empty).AsTask();
            }
            catch (System.Exception e)
            {
                _logger.Error("Failed getting current user", e);
                return Result.Fail<User>(string.Empty).AsTask();
            }
        }
    }
}
