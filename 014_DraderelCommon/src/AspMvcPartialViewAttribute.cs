using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. If applied to a parameter, indicates that
  /// the parameter is an MVC partial view. Use this attribute for custom wrappers
  /// similar to <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c></names>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
  public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
  {
    // ReSharper disable EmptyConstructor
    public AspMvcPartialViewAttribute() {}
    // ReSharper restore EmptyConstructor
  }
}
