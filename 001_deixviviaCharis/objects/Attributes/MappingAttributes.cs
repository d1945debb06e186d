using System;

namespace de.ixvivia.Charis.Objects.Attributes {
  /// <summary>
  /// The column of this reference holds the Loid of the referenced row instead of its Id.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class LoidReferenceAttribute : Attribute { }

  /// <summary>
  /// The property has no column.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class TransientAttribute : Attribute { }
}
