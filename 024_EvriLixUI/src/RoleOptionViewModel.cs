/*
 * Describes one selectable role: its access level, label, optional description and optional icon.
 */
using System.Windows.Media;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public record RoleOptionViewModel(
    ShareAccess Access,
    string DisplayName,
    string? Description,
    ImageSource? CustomIconResourceKey = null);
