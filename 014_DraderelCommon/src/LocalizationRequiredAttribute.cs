using System;

namespace Draderel.Common
{
  /// <names>Indicates that marked element should be localized or not.</names>
  /// <example><code>
  /// [LocalizationRequiredAttribute(true)]
  /// public class Foo {
  ///   private string str = "my string"; // Warning: Localizable string
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.All, AllowMultiple=false, Inherited = true)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// Without an argument, localization counts as required.
    /// </summary>
    public LocalizationRequiredAttribute() : this(true) {}
    public LocalizationRequiredAttribute(bool required)
    {
      Required = required;
    }
    [UsedImplicitly]
    public bool Required { get; private set; }
    /// <summary>
    /// Two instances are equal when Required matches. GetHashCode keeps Attribute's default.
    /// </summary>
    public override bool Equals(object obj)
    {
      var attribute = obj as LocalizationRequiredAttribute;
      return attribute != null && attribute.Required == Required;
    }
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
