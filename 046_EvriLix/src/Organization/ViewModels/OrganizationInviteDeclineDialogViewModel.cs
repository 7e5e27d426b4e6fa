/*
 * A dialog that confirms the decline of one or more organization invitations. Show stores the
 * organizations, records an analytics event, builds the texts and opens the dialog. Because
 * ApproveDecline and Close rely on that stored array, Show has to run first. ApproveDecline sends
 * every organization's Uuid to the decline service in one call while the spinner is on.
 */
using System.Linq;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Organization;
using EvriLix.OrganizationUI.Interfaces;

namespace EvriLix.Organization.ViewModels
{
    public class OrganizationInviteDeclineDialogViewModel : Screen, IOrganizationInviteDeclineDialogViewModel
    {
        /// <summary>
        /// This separator joins titles in the multi-organization description. For example, "A" and
        /// "B" become "A, B".
        /// </summary>
        private const string ORGANIZATION_LIST_SEPARATOR = ", ";

        private readonly IDialogService _dialogService;
        private readonly IOrganizationInvitationDeclineService _invitationDeclineService;

        private OrganizationInfo[] _organizationsInfo;
        private string _title;
        private string _description;

        private bool _isSpinnerActive = false;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Description {
            get => _description;
            set => Set(ref _description, value);
        }

        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => Set(ref _isSpinnerActive, value);
        }

        public OrganizationInviteDeclineDialogViewModel(
            IDialogService dialogService,
            IOrganizationInvitationDeclineService invitationDeclineService)
        {
            _dialogService = dialogService;
            _invitationDeclineService = invitationDeclineService;
        }

        public async void ApproveDecline()
        {
            // While the service call runs, the spinner stays active.
            IsSpinnerActive = true;
            try
            {
                await _invitationDeclineService.DeclineInvitations(_organizationsInfo.Select(oi => oi.Uuid).ToArray());
            }
            finally
            {
                // If the decline call throws, the finally block still clears the spinner, but
                // TryCloseAsync below is never reached.
                IsSpinnerActive = false;
            }
            await TryCloseAsync();
        }

        public void Close()
        {
            // Cancelling records the same category and action as Show, with the Cancel label.
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.BusinessInvite,
                AnalyticsAction.DeclineInvitation,
                AnalyticsLabel.Cancel);
            TryCloseAsync();
        }

        public void Show(OrganizationInfo[] organizationsInfo)
        {
            _organizationsInfo = organizationsInfo;

            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.BusinessInvite,
                AnalyticsAction.DeclineInvitation,
                AnalyticsLabel.DeclineInvitation);

            SetTexts();

            _dialogService.ShowDialog(this);
        }

        private void SetTexts()
        {
            // With one organization titled "A", the title is formatted with "A". An empty array
            // takes the else branch and gives a description with an empty list.
            if (_organizationsInfo.Length == 1)
            {
                var organizationInfo = _organizationsInfo.First();

                Title = string.Format(Strings.OrganizationInviteDeclineApproveTitle, organizationInfo.Title);
                Description = Strings.OrganizationInviteDeclineApproveDescription;
            }
            else
            {
                Title = Strings.DeclineMultipleOrganizationsInvitations;
                // With two organizations, "A" and "B", the description is formatted with "A, B".
                Description = string.Format(Strings.DeclineMultipleOrganizationsInvitationsDescription,
                    string.Join(ORGANIZATION_LIST_SEPARATOR, _organizationsInfo.Select(oi => oi.Title)));
            }
        }


    }
}
