using System;

namespace Draderel.Common
{
  /// <names>ASP.NET MVC attribute. When applied to a parameter, indicates that this parameter is an MVC display template.</names>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcDisplayTemplateAttribute : Attribute
  {
  }
}
