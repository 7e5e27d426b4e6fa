using System;
using System.Collections.Generic;
using System.Reflection;
using EvriLix.Core.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using Xunit;

namespace EvriLix.Tests;

public class CoreUserSessionTests
{
    /// <summary>
    /// Records the settings manager calls that the current user makes.
    /// </summary>
    public class SettingsCalls : DispatchProxy
    {
        public List<string> Calls { get; } = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(targetMethod.Name);
            return null;
        }
    }

    private static (CurrentUser, SettingsCalls, List<string>) Create()
    {
        var settings = DispatchProxy.Create<IUserSettingsManager, SettingsCalls>();
        var currentUser = new CurrentUser(settings);
        var events = new List<string>();
        currentUser.UserChanged += (_, _) => events.Add("changed:" + currentUser.User?.Email);
        currentUser.UserUpdated += (_, _) => events.Add("updated:" + currentUser.User?.Email);
        return (currentUser, (SettingsCalls)(object)settings, events);
    }

    [Fact]
    public void SetUser_UnloadsThePreviousSettingsThenAnnouncesTheNewUser()
    {
        var (currentUser, settings, events) = Create();
        Assert.False(currentUser.IsAuthenticated);

        currentUser.SetUser(new User { Email = "a@b.c" });

        Assert.True(currentUser.IsAuthenticated);
        Assert.Equal(new[] { "UnloadUserSettings" }, settings.Calls);
        Assert.Equal(new[] { "changed:a@b.c", "updated:a@b.c" }, events);
    }

    [Fact]
    public void Clear_SignsOutAndAnnouncesIt()
    {
        var (currentUser, settings, events) = Create();
        currentUser.SetUser(new User { Email = "a@b.c" });
        events.Clear();

        currentUser.Clear();

        Assert.Null(currentUser.User);
        Assert.False(currentUser.IsAuthenticated);
        Assert.Equal(2, settings.Calls.Count);
        Assert.Equal(new[] { "updated:" }, events);
    }

    [Fact]
    public void UserUpdate_AndPlanChange_KeepTheSignedInUser()
    {
        var (currentUser, settings, events) = Create();
        currentUser.SetUser(new User { Email = "a@b.c" });
        events.Clear();

        currentUser.OnUserUpdated(new User { Email = "a@b.c", UserPlan = UserPlan.Business });
        currentUser.SetUserPlan(UserPlan.Premium);

        Assert.Equal(UserPlan.Premium, currentUser.User.UserPlan);
        Assert.Single(settings.Calls);
        Assert.Equal(new[] { "updated:a@b.c", "updated:a@b.c" }, events);
    }
}
