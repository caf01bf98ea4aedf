using System;

namespace Draderel.Common
{
  /// <names>Indicates that a method does not make any observable state changes.
  /// The same as <see cref="System.Diagnostics.Contracts.PureAttribute" /></names>
  /// <example><code>
  /// [Pure] int Multiply(int x, int y) { return x * y; }
  /// void Foo() {
  ///   Multiply(123, 42); // Waring: Return value of pure method is not used
  /// }
  /// </code></example>
  [AttributeUsage(AttributeTargets.Method, Inherited = true)]
  public sealed class PureAttribute : Attribute
  {
    // Nothing special yet.
    public PureAttribute() {}
  }
}
