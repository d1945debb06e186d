/*
 * Exposes a read-only descriptor for each persisted property's value holder, named "v_" plus the
 * property, so data binding can follow paths like "v_Name.AsString". Object is tied to this
 * provider by its TypeDescriptionProvider attribute. The wrapper starts from the default
 * descriptor and appends only the holders that no real property of that name already covers, such
 * as v_Loid and v_Id.
 */
using System;
using System.ComponentModel;
using System.Linq;
using de.ixvivia.Charis.Objects.Values;

namespace de.ixvivia.Charis.Objects.Abstract {
  /// <summary>
  /// Shows data binding (a grid column "v_Hidden.AsString") each persisted property's value holder as "v_&lt;Property&gt;",
  /// as Reflection.GetProperty does. They are not browsable, so generated columns leave them out.
  /// </summary>
  public class ValueHolderDescriptionProvider : TypeDescriptionProvider {
    /// <summary>
    /// Delegates to the default provider registered for System.Object, so ordinary properties come
    /// from plain reflection.
    /// </summary>
    public ValueHolderDescriptionProvider() : base(TypeDescriptor.GetProvider(typeof(object))) { }

    public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance) => new Descriptor(base.GetTypeDescriptor(objectType, instance), objectType);

    class Descriptor : CustomTypeDescriptor {
      readonly Type type;

      public Descriptor(ICustomTypeDescriptor parent, Type type) : base(parent) { this.type = type; }

      public override PropertyDescriptorCollection GetProperties() => withHolders(base.GetProperties());

      /// <summary>
      /// The name lookup is case-sensitive, and the collection is built read-only.
      /// </summary>
      PropertyDescriptorCollection withHolders(PropertyDescriptorCollection properties) => new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>()
        .Concat(Object.PersistedProperties(type).Where(p => properties.Find("v_" + p.Name, false) == null).Select(p => (PropertyDescriptor)new Holder(p.Name))).ToArray(), true);
    }

    class Holder : PropertyDescriptor {
      readonly string property;

      public Holder(string property) : base("v_" + property, new System.Attribute[] { BrowsableAttribute.No }) { this.property = property; }

      public override Type ComponentType => typeof(Object);
      public override Type PropertyType => typeof(Value);
      public override bool IsReadOnly => true;
      public override bool CanResetValue(object component) => false;
      public override bool ShouldSerializeValue(object component) => false;
      /// <summary>
      /// Reading the value creates the holder if needed; a component that is not a Charis object
      /// gives null.
      /// </summary>
      public override object GetValue(object component) => (component as Object)?.ValueHolder(property);
      public override void ResetValue(object component) => throw new NotSupportedException();
      public override void SetValue(object component, object value) => throw new NotSupportedException();
    }
  }
}
