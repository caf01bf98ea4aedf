using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
  /// is an MVC model type. Use this attribute for custom wrappers similar to
  /// <c>System.Web.Mvc.Controller.View(String, Object)</c></names>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcModelTypeAttribute : Attribute
  {
    // ReSharper disable EmptyConstructor
    public AspMvcModelTypeAttribute() {}
    // ReSharper restore EmptyConstructor
  }
}
