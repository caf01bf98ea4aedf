using System;

namespace Draderel.Common
{
  /// <names>Indicates that the marked type should be inherited from given type or interface contains required attribute.</names>
  /// <example><code>
  /// [BaseTypeRequired(typeof(Attribute))]
  /// class ClassWithAttribute { /* do something */ }
  ///
  /// // ReSharper will report that this class should be marked, because it's not inherited from Attribute
  /// class ClassWithoutAttribute { /* do something */ }
  ///
  /// [BaseTypeRequired(typeof(IExecutable))]
  /// interface IExecutable {/* do something */}
  ///
  /// class RequiredAttribute : Attribute {}
  ///
  /// // ReSharper will report that this class should be marked, because it's not inherited from Attribute
  /// // and doesn't contains required attribute.
  /// class ClassWithoutAttribute : IExecutable { /* do something */ }
  ///
  /// [Required]
  /// class ClassWithoutAttributeInherited : IExecutable { /* do something */ } // all fine!
  /// </code></example>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple=true, Inherited = true)]
  [BaseTypeRequired(typeof(Attribute))]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    /// <summary>
    /// Each attribute holds exactly one type. AllowMultiple lets a class require several types by
    /// repeating the attribute.
    /// </summary>
    public BaseTypeRequiredAttribute(Type baseType)
    {
      BaseTypes = new[] {baseType};
    }
    public Type[] BaseTypes { get; private set; }
  }
}
