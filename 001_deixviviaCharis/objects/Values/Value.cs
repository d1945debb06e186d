using System;
using System.Globalization;
using de.ixvivia.Charis.Interfaces;
using File = de.ixvivia.Charis.Objects.Objects.File;

namespace de.ixvivia.Charis.Objects.Values {
  /// <summary>
  /// Holds the value of one attribute of an object ("v_&lt;Attribute&gt;"): the current and the last saved value, and the change event.
  /// </summary>
  public class Value {
    protected object value;
    protected object original;

    public event VoidNullMethod ValueAmended;

    internal Abstract.Object Owner { get; set; }

    public string Name { get; internal set; }

    public Type Type { get; internal set; }

    public object _Value {
      get => Get();
      set => Set(value);
    }

    protected virtual object Get() => value;

    protected virtual void Set(object newValue) {
      var oldValue = Get();
      if (Equals(oldValue, newValue))
        return;
      value = newValue;
      OnValueAmended(oldValue);
    }

    internal void OnValueAmended(object oldValue) {
      ValueAmended?.Invoke();
      Owner?.OnValueAmended(this, oldValue);
    }

    /// <summary>
    /// The value as stored in a column: the key for references.
    /// </summary>
    internal virtual object Raw => value;

    internal virtual void Load(object raw) => value = original = Abstract.Object.ConvertTo(raw, Type);

    internal void Accept() => original = Raw;

    public virtual bool IsAmended() => !Equals(Raw, original);

    public virtual string AsString {
      get {
        var current = Get();
        return current is DateTime d ? d.ToString(d.TimeOfDay == TimeSpan.Zero ? "d" : "g") : current?.ToString();
      }
    }

    public DateTime? ValueAsDateTime => Get() as DateTime?;

    public string ToTechnicalString() {
      var raw = Raw;
      return raw is Guid g ? g.ToString("D") : raw is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(raw, CultureInfo.InvariantCulture);
    }

    public override string ToString() => AsString;
  }

  public class GuidValue : Value {
    public new Guid? _Value {
      get => (Guid?)Get();
      set => Set(value);
    }
  }

  /// <summary>
  /// Value of a reference attribute: the column holds the Id (or, with byLoid, the Loid) of the referenced row, which is read on
  /// first access.
  /// </summary>
  public class ReferenceValue : Value {
    Abstract.Object target;

    internal bool ByLoid { get; set; }

    public int? Id => ByLoid ? target?.Id : target?.Id ?? value as int?;

    public Guid? Loid => ByLoid ? target?.Loid ?? value as Guid? : target?.Loid;

    internal override object Raw => target == null ? value : ByLoid ? (object)target.Loid : target.Id;

    internal override void Load(object raw) {
      target = null;
      value = original = Abstract.Object.ConvertTo(raw, ByLoid ? typeof(Guid?) : typeof(int?));
    }

    protected override object Get() {
      if (target == null && value != null && Owner != null)
        target = ByLoid ? Abstract.Object.ObjectByLoid(Type, value as Guid?, Owner.DbSettings) : Abstract.Object.ObjectById(Type, value as int?, Owner.DbSettings);
      return target;
    }

    protected override void Set(object newValue) {
      var oldValue = Get();
      if (Equals(oldValue, newValue))
        return;
      target = newValue as Abstract.Object;
      value = target == null ? null : Raw;
      OnValueAmended(oldValue);
    }

    public void SetKey(object key) {
      var oldValue = Get();
      target = null;
      value = key;
      OnValueAmended(oldValue);
    }
  }

  public class FileValue : ReferenceValue {
    public new File _Value {
      get => (File)Get();
      set => Set(value);
    }

    /// <summary>
    /// Reading gives a local copy of the file's content; setting a path loads that file into a new File row.
    /// </summary>
    public string ValueAsFilePath {
      get => _Value?.GetLocalCopyAsync(null);
      set => _Value = string.IsNullOrEmpty(value) ? null : File.FromPath(value, Owner?.DbSettings);
    }
  }
}
