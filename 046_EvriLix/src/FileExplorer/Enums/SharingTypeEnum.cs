/*
 * Sharing type values; the Display attribute names Explorer as "explorer".
 */
using System.ComponentModel.DataAnnotations;

namespace EvriLix.FileExplorer.Enums;

public enum SharingTypeEnum
{
  [Display(Name = "explorer")]
  Explorer
}
