/*
 * Defines two maps into OrganizationInfo: one from OrganizationUser, which also pulls members from
 * its Organization, and one straight from UserOrganization.
 */
using AutoMapper;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.AutoMapper.AutoMapperProfiles
{
    public class UserProfile : Profile
    {
        public UserProfile()
        {
            CreateMap<OrganizationUser, OrganizationInfo>()
                .IncludeMembers(src => src.Organization);

            CreateMap<UserOrganization, OrganizationInfo>();
        }
    }
}
