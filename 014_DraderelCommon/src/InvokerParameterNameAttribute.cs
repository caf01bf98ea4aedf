using System;

namespace Draderel.Common
{
  /// <names>Indicates that the function argument should be string literal and match one
  /// of the parameters of the caller function. For example, <see cref="ArgumentException" /> has such parameter.</names>
  /// <example><code>
  /// void Foo(string param) {
  ///   if (param == null)
  ///     throw new ArgumentNullException("par"); // Warning: Cannot resolve symbol
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Parameter, AllowMultiple=false, Inherited = true)]
  public sealed class InvokerParameterNameAttribute : Attribute
  {
    // Nothing special yet.
  }
}
