/*
 * Screen view model that presents one or more organization invitations and lets the user accept
 * one, decline all or close the screen. Show is the entry point: it wraps each OrganizationInfo in
 * a view model, sets the heading text, fires an analytics event and then publishes messages that
 * activate this screen and close the master-password screen. Accept sends the chosen
 * organization's Uuid to the acceptance service while the spinner blocks the accept button.
 * DeclineAll hands every invitation to the decline dialog. Close publishes a message to return to
 * the previous screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.UIControls.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Organization;
using EvriLix.OrganizationUI.Interfaces;
using EvriLix.Data.Client.Messages;

namespace EvriLix.Organization.ViewModels
{
    public class OrganizationInviteViewModel : Screen, IOrganizationInviteViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IOrganizationInvitationAcceptService _invitationAcceptService;
        private readonly IOrganizationInviteDeclineDialogViewModel _inviteDeclineDialogViewModel;
        private readonly ILinkOpener _linkOpener;
        private readonly IMessageDialogService _messageDialogService;
        
        private OrganizationInfoViewModel[] _invitations;
        private string _invitationText;
        private bool _isSpinnerActive;
        private bool _isBusinessTermsAgreed;
        
        /// <summary>
        /// Set raises change notification for the bound view.
        /// </summary>
        public string InvitationText
        {
            get => _invitationText;
            set => Set(ref _invitationText, value);
        }
        
        /// <summary>
        /// The setter also notifies IsAcceptButtonActive, since that value depends on this flag.
        /// </summary>
        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set
            {
                Set(ref _isSpinnerActive, value);
                NotifyOfPropertyChange(() => IsAcceptButtonActive);
            }
        }
        
        /// <summary>
        /// The setter also notifies IsAcceptButtonActive, which depends on this flag.
        /// </summary>
        public bool IsBusinessTermsAgreed
        {
            get => _isBusinessTermsAgreed;
            set
            {
                Set(ref _isBusinessTermsAgreed, value); 
                NotifyOfPropertyChange(() => IsAcceptButtonActive);
            }
        }
        
        /// <summary>
        /// True only when the terms are agreed and no request is running. For example, agreed with
        /// the spinner off gives true; during Accept the spinner turns on and it becomes false.
        /// </summary>
        public bool IsAcceptButtonActive => _isBusinessTermsAgreed && !_isSpinnerActive;

        /// <summary>
        /// Reads _invitations directly, so it needs Show or the Invitations setter to have run
        /// first.
        /// </summary>
        public bool IsSingleInvitation => _invitations.Length == 1;

        /// <summary>
        /// Null when there are no invitations.
        /// </summary>
        public OrganizationInfoViewModel SingleInvitation => _invitations.FirstOrDefault();

        /// <summary>
        /// The setter notifies the two derived properties as well, because they read the same
        /// array.
        /// </summary>
        public OrganizationInfoViewModel[] Invitations
        {
            get => _invitations;
            set
            {
                _invitations = value;
                NotifyOfPropertyChange(() => Invitations);
                NotifyOfPropertyChange(() => IsSingleInvitation);
                NotifyOfPropertyChange(() => SingleInvitation);
            }
        }

        public OrganizationInviteViewModel(
            IEventAggregator eventAggregator,
            IOrganizationInvitationAcceptService invitationAcceptService,
            IOrganizationInviteDeclineDialogViewModel inviteDeclineDialogViewModel,
            ILinkOpener linkOpener,
            IMessageDialogService messageDialogService
        )
        {
            _eventAggregator = eventAggregator;
            _invitationAcceptService = invitationAcceptService;
            _inviteDeclineDialogViewModel = inviteDeclineDialogViewModel;
            _linkOpener = linkOpener;
            _messageDialogService = messageDialogService;
        }

        /// <summary>
        /// The spinner covers the whole request, and finally clears it whether approval succeeds or
        /// throws. A failed or thrown approval shows an error.
        /// </summary>
        public async void Accept(OrganizationInfoViewModel organizationModel)
        {
            IsSpinnerActive = true;

            try
            {
                var result = await _invitationAcceptService.AcceptInvitation(organizationModel.OrganizationInfo.Uuid);
                if (!result.Success)
                {
                    _messageDialogService.ShowErrorMessage(Strings.SomethingWentWrongPleaseTryAgainLaterOrContactSupport);
                }
            }
            catch
            {
                _messageDialogService.ShowErrorMessage(Strings.SomethingWentWrongPleaseTryAgainLaterOrContactSupport);
            }
            finally
            {
                IsSpinnerActive = false;
            }
        }

        /// <summary>
        /// Passes the underlying OrganizationInfo of every listed invitation, not only one.
        /// </summary>
        public void DeclineAll() => _inviteDeclineDialogViewModel
            .Show(
                _invitations.Select(i => i.OrganizationInfo).ToArray()
            );

        /// <summary>
        /// The publish task is not awaited, so Close returns before the message is handled.
        /// </summary>
        public void Close() => _eventAggregator.PublishOnUIThreadAsync(new ReturnToLastScreenMessage());

        /// <summary>
        /// Invitations must be set before SetTitle, which reads them. The analytics label is the
        /// invitation count as text, for example "3". Activation is awaited before the close
        /// message is published.
        /// </summary>
        public async Task Show(List<OrganizationInfo> info)
        {
            Invitations = info.Select(i => new OrganizationInfoViewModel(i)).ToArray();
            SetTitle();
            AnalyticsTriggers.FireEvent(AnalyticsCategory.BusinessInvite, AnalyticsAction.InviteScreen, Invitations.Length.ToString());
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
            await _eventAggregator.PublishOnUIThreadAsync(new CloseEnterMpViewModelMessage());
        }

        /// <summary>
        /// Exactly one invitation gives a heading with that organization's title; zero or several
        /// give the generic choose-organization text.
        /// </summary>
        private void SetTitle()
        {
            if (IsSingleInvitation)
            {
                InvitationText = string.Format(Strings.InvitationToJoinOrganization, SingleInvitation.OrganizationInfo.Title);
            }
            else
            {
                InvitationText = Strings.ChooseYourOrganization;
            }
        }

        public void ShowTermsOfService() => _linkOpener.ShowBusinessTermsOfService();

        public void ShowPrivacyPolicy() => _linkOpener.ShowBusinessPrivacyPolicy();
    }
}
