/*
 * Holds one organization's info for display and derives its initials from the title.
 */
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Organization.ViewModels
{
    public class OrganizationInfoViewModel : Screen
    {
        /// <summary>
        /// This is passed as the count argument to ToInitials.
        /// </summary>
        private const int INITIALS_COUNT = 2;

        private OrganizationInfo? _organizationInfo;

        public OrganizationInfo? OrganizationInfo
        {
            get => _organizationInfo;
            set => _organizationInfo = value;
        }

        /// <summary>
        /// This is null when no organization info is set.
        /// </summary>
        public string? Initials => _organizationInfo?.Title.ToInitials(INITIALS_COUNT);

        public OrganizationInfoViewModel(OrganizationInfo organizationInfo)
        {
            _organizationInfo = organizationInfo;
        }
    }
}
