/*
 * Mutable pair of Guids identifying a file and its locker.
 */
using System;

namespace EvriLix.ShareUI.Models;

public class LockerFileIdentifier
{
    public Guid LockerId { get; set; }
    public Guid FileId { get; set; }
}
