/*
 * Answers requests for the current user's organization details by mapping that user's
 * OrganizationUser to OrganizationInfo with AutoMapper.
 */
using System.Threading.Tasks;
using AutoMapper;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Organization.Services
{
    public class OrganizationInfoGrpcService : IGrpcService<IOrganizationInfoGrpcService>,
        IGrpcServiceBuilder,
        IOrganizationInfoGrpcService
    {
        private readonly CurrentUser _currentUser;
        private readonly IMapper _mapper;

        public OrganizationInfoGrpcService(CurrentUser currentUser, IMapper mapper)
        {
            _currentUser = currentUser;
            _mapper = mapper;
        }

        public Task<OrganizationInfo> GetOrganizationInfo()
        {
            // If the current user is null, its User is not a User instance, or the user has no
            // organization membership, the mapper receives null.
            OrganizationUser? organizationUser = (_currentUser?.User as User)?.OrganizationUser;

            return Task.FromResult(_mapper.Map<OrganizationInfo>(organizationUser));
        }
    }
}
