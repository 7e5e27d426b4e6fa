/*
 * Shows a toast identified by tag and group, with optional expiry, and removes toasts by group.
 */
using System;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IToastPresenter
{
    void Show(ToastRequest request, string tag, string group,
        bool expiresOnReboot, TimeSpan? expiration);

    void RemoveGroup(string group);
}
