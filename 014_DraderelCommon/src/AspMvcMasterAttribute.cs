using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
  /// is an MVC master page. Use this attribute for custom wrappers similar to
  /// <c>System.Web.Mvc.Controller.View(String, String)</c></names>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcMasterAttribute : Attribute
  {
    // ReSharper disable EmptyConstructor
    public AspMvcMasterAttribute() {}
    // ReSharper restore EmptyConstructor
  }
}
