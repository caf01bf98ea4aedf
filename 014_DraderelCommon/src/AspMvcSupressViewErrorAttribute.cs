using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. When applied to a parameter, indicates that
  /// a view error can arise as a result of invoking the method.</names>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public sealed class AspMvcSupressViewErrorAttribute : Attribute
  {
    // ReSharper disable EmptyConstructor
    public AspMvcSupressViewErrorAttribute() {}
    // ReSharper restore EmptyConstructor
  }
}
