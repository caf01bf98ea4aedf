using System;

namespace Draderel.Common
{
  /// <names>Indicates that the value of marked element could be handled instantly and over.</names>
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
  public sealed class InstantHandleAttribute : Attribute
  {
    // No special code yet, this is just a mark for other code completion and code inspection tools.
    public InstantHandleAttribute() {}
  }
}
