using System;

namespace Draderel.Common
{
  /// <names>Indicates that marked method builds string by the format pattern and (optional) arguments.
  /// Parameter, which contains the format string, should be given in constructor.
  /// The format string should be in <see cref="string.Format(IFormatProvider,string,object[])" />-like form.</names>
  /// <example><code>
  /// [StringFormatMethod("message")]
  /// void ShowError(string message, params object[] args) { /* do something */ }
  /// void Foo() {
  ///   ShowError("Failed: {0}"); // {0} - is not an argument placeholder
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple=false, Inherited = true)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// Must be the name of the method's parameter that holds the format string, for example
    /// "message" in ShowError(string message, params object[] args).
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName)
    {
      FormatParameterName = formatParameterName;
    }
    [UsedImplicitly]
    public string FormatParameterName { get; private set; }
  }
}
