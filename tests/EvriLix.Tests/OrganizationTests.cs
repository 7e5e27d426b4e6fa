using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Organization;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;
using EvriLix.Organization.Services.UserEmailValidators;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 021: the organization's share e-mail validation that OrganizationModule registers.
/// </summary>
public class OrganizationTests
{
    public class Toggles : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            Task.FromResult(targetMethod.Name == nameof(IFeatureToggleService.IsB2BToB2CShareEnabled));
    }

    private sealed class Organization(bool guestSharing, bool answers) : IOrganizationSettingsService, IOrganizationUsersService
    {
        public Task<Result<OrganizationSettingsResponse>> GetOrganizationSettings(Guid organizationUuid) =>
            Task.FromResult(answers ? Result.Ok(new OrganizationSettingsResponse { GuestSharing = guestSharing }) : Result.Fail<OrganizationSettingsResponse>());

        public Task<Result<OrganizationEmailsValidationResponse>> GetOrganizationEmailsValidation(Guid? organizationUuid, IEnumerable<string> emails) =>
            Task.FromResult(Result.Ok(new OrganizationEmailsValidationResponse
            {
                EmailsBelongToOrganization = ["same@acme.com"], EmailsBelongToOtherOrganization = ["other@corp.com"], EmailsB2C = ["home@mail.com"],
                EmailsNonUsers = ["nobody@mail.com"], EmailsInvitedToOrganization = [], EmailsInvitedToOtherOrganizations = [],
                EmailsCalvoTraUsers = [], EmailsUsersNoKeyChain = [],
            }));

        public Task<Result<OrganizationUser[]>> GetOrganizationUsers() => throw new NotImplementedException();
    }

    private static async Task<Dictionary<string, List<ShareValidation>>> Validate(bool guestSharing, bool answers = true)
    {
        var currentUser = new CurrentUser(null);
        currentUser.OnUserUpdated(new User
        {
            OrganizationKey = new UserOrganizationKey(),
            OrganizationUser = new OrganizationUser { Organization = new UserOrganization { UUID = Guid.NewGuid() } },
        });
        var organization = new Organization(guestSharing, answers);
        var validator = new B2BUserEmailValidator(organization, organization, currentUser, DispatchProxy.Create<IFeatureToggleService, Toggles>());
        var map = new Dictionary<string, List<ShareValidation>>();
        foreach (var email in new[] { "same@acme.com", "other@corp.com", "home@mail.com", "nobody@mail.com" })
        {
            map[email] = new List<ShareValidation>();
        }

        Assert.Equal(answers, (await validator.Validate(map)).Success);
        return map;
    }

    [Fact]
    public async Task Recipients_outside_the_organization_are_warned_with_guest_sharing_and_refused_without()
    {
        var open = await Validate(guestSharing: true);
        Assert.Equal(ShareValidationType.SameOrganization, Assert.Single(open["same@acme.com"]).Type);
        Assert.Equal(ErrorType.None, open["same@acme.com"][0].ErrorType);
        Assert.Equal((ShareValidationType.OtherOrganization, ErrorType.Warning), (open["other@corp.com"][0].Type, open["other@corp.com"][0].ErrorType));
        Assert.Equal((ShareValidationType.B2CUser, ErrorType.Warning), (open["home@mail.com"][0].Type, open["home@mail.com"][0].ErrorType));
        Assert.Equal((ShareValidationType.NonExistingUser, ErrorType.Error), (open["nobody@mail.com"][0].Type, open["nobody@mail.com"][0].ErrorType));
        Assert.False(string.IsNullOrEmpty(open["nobody@mail.com"][0].ErrorMessage));

        var closed = await Validate(guestSharing: false);
        Assert.Equal(ErrorType.Error, closed["other@corp.com"][0].ErrorType);
        Assert.Equal(ErrorType.Error, closed["home@mail.com"][0].ErrorType);
        Assert.Equal(ErrorType.None, closed["same@acme.com"][0].ErrorType);
    }

    [Fact]
    public async Task A_failed_organization_lookup_fails_and_adds_nothing()
    {
        var map = await Validate(guestSharing: true, answers: false);
        Assert.All(map.Values, Assert.Empty);
    }
}
