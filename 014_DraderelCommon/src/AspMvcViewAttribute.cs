using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter
  /// is an MVC view. Use this attribute for custom wrappers similar to
  /// <c>System.Web.Mvc.Controller.View(Object)</c></names>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
  public sealed class AspMvcViewAttribute : PathReferenceAttribute
  {
    /// <summary>
    /// Takes no arguments. The marker meaning comes from the type and its PathReferenceAttribute
    /// base.
    /// </summary>
    public AspMvcViewAttribute() {}
  }
}
