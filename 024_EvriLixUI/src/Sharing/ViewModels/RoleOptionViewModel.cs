/*
 * Defines an immutable record that pairs a sharing access level with its display name, description
 * and optional icon.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using System.Windows.Media;

namespace EvriLix.UI.Sharing.ViewModels;

public record RoleOptionViewModel(
    ShareAccess Access,
    string DisplayName,
    string Description,
    ImageSource? CustomIconResourceKey = null);
