using System;

namespace Draderel.Common
{
  /// <names>
  /// Indicates that explicitly or implicitly used elements can have arbitrary external usages
  /// or defines public API to maintain.
  /// </names>
  /// <example><code>
  /// [Entrypoint, PublicAPI]
  /// static void Main() { /* do something */ }
  /// [PublicAPI] 
  /// class UsedClass { /* do something */ }
  /// </code></example>
  [MeansImplicitUse]
  public sealed class PublicAPIAttribute : Attribute
  {
    // Nothing special yet.
    public PublicAPIAttribute() {}
    /// <summary>
    /// The comment is not stored and serves only the reader of the source.
    /// </summary>
    public PublicAPIAttribute(string comment) {}
  }
}
