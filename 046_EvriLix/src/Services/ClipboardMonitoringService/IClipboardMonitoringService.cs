/*
 * Exposes a ClipboardUpdated event with plain EventArgs, carrying no clipboard contents.
 */
using System;

namespace EvriLix.Services.ClipboardMonitoringService;

public interface IClipboardMonitoringService
{
  event EventHandler ClipboardUpdated;
}
