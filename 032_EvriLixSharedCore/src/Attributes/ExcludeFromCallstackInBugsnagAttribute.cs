/*
 * Declares a memberless attribute class that serves only as a marker.
 */
using System;

namespace EvriLix.Shared.Core.Attributes;

public class ExcludeFromCallstackInBugsnagAttribute : Attribute;
