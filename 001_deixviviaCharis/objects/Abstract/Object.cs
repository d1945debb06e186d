/*
 * Maps each object to a table row through value holders that ValueHolder creates on demand, one
 * per property. Property accessors reach their holders through Get and Set, with the property name
 * supplied by the caller's member name. Finders build objects in query, which calls Load with the
 * loading flag set, so filling a row is never reported as an edit. Later edits reach
 * OnValueAmended, which registers the object with ObjectService and raises Amended, or hands it to
 * batch mode. WriteToDatabase fills the defaults on the first save and calls write, which inserts
 * or updates only the columns the table really has, accepts every holder and unregisters the
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Attributes;
using de.ixvivia.Charis.Objects.Values;
using de.ixvivia.Charis.Tools;
using Entity = de.ixvivia.Charis.Objects.Objects.Entity;
using File = de.ixvivia.Charis.Objects.Objects.File;
using User = de.ixvivia.Charis.Objects.Objects.User;

namespace de.ixvivia.Charis.Objects.Abstract {
  /// <summary>
  /// Base of every persisted object. The table is named like the class; each public read/write property of a simple type or of
  /// a Charis object type (a reference) is a column of the same name, kept in a value holder ("v_&lt;Property&gt;"). Objects are
  /// equal when they are rows of the same table with the same Loid.
  /// </summary>
  [System.ComponentModel.TypeDescriptionProvider(typeof(ValueHolderDescriptionProvider))]
  public abstract class Object {
    /// <summary>
    /// Only these property types become columns, so a value-typed property must be nullable to
    /// persist: an int property is skipped, an int? one is kept.
    /// </summary>
    static readonly Type[] simpleTypes = { typeof(string), typeof(int?), typeof(long?), typeof(bool?), typeof(double?), typeof(decimal?), typeof(DateTime?), typeof(TimeSpan?), typeof(Guid?), typeof(byte[]) };

    /// <summary>
    /// Caches, per class, the attribute name ToString uses, including a null result, so the model
    /// database is asked about a type only once.
    /// </summary>
    static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, string> identifyingAttributes = new System.Collections.Concurrent.ConcurrentDictionary<Type, string>();

    /// <summary>
    /// The keys ignore case, so "loid" and "Loid" reach the same holder; access is guarded by
    /// locking this dictionary.
    /// </summary>
    readonly Dictionary<string, Value> values = new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Child lists from Children, keyed by the calling member's name; ResetCollections and Refresh
    /// empty it.
    /// </summary>
    readonly Dictionary<string, IList> collections = new Dictionary<string, IList>();
    /// <summary>
    /// Stays true until Load or write succeeds; it decides between insert and update, and whether
    /// Check, Refresh and DeleteInDatabase touch the database at all.
    /// </summary>
    bool isNew = true;
    /// <summary>
    /// Set only while Load runs, so OnValueAmended ignores the values a row brings in.
    /// </summary>
    bool loading;

    public event EventHandler Amended;
    public event EventHandler Deleted;

    protected Object() {
      // Finders and NewObject overwrite this with the database the object actually came from or
      // goes to.
      DbSettings = DatabaseSettings.UserDatabase;
    }

    public DatabaseSettings DbSettings { get; set; }

    /// <summary>
    /// The runtime class name is used, so a subclass reads and writes its own table, not its base
    /// class's.
    /// </summary>
    public string TableName => GetType().Name;

    public int? Id { get => Get<int?>(); set => Set(value); }

    public Guid? Loid { get => Get<Guid?>(); set => Set(value); }

    public DateTime? CreatedOn { get => Get<DateTime?>(); set => Set(value); }

    public DateTime? UpdatedOn { get => Get<DateTime?>(); set => Set(value); }

    public int? SortKey { get => Get<int?>(); set => Set(value); }

    /// <summary>
    /// The cast holds because ValueHolder always builds a GuidValue for a Guid? property such as
    /// Loid.
    /// </summary>
    public GuidValue v_Loid => (GuidValue)ValueHolder(nameof(Loid));

    public Value v_Id => ValueHolder(nameof(Id));

    /// <summary>
    /// The metadata row of this object's class in the model database.
    /// </summary>
    public Entity Entity => ObjectByValue<Entity>(Database.ToSqlEqualCondition(nameof(Entity.TechnicalName), TableName, DatabaseSettings.ModelDatabase), DatabaseSettings.ModelDatabase);

    #region values

    /// <summary>
    /// TransientAttribute is also found when it is inherited, so an overriding property stays
    /// transient.
    /// </summary>
    static bool isColumn(PropertyInfo p) => p.CanRead && p.CanWrite && (simpleTypes.Contains(p.PropertyType) || typeof(Object).IsAssignableFrom(p.PropertyType)) && !p.IsDefined(typeof(TransientAttribute), true);

    public static IEnumerable<PropertyInfo> PersistedProperties(Type type) => Reflection.Properties(type).Values.Where(isColumn);

    public static string[] ColumnNamesOf(Type type) => PersistedProperties(type).Select(p => p.Name).ToArray();

    /// <summary>
    /// Holders are built on first use and their kind follows the property type. File is tested
    /// before Object, so a File property gets a FileValue even if File also matches the Object
    /// test.
    /// </summary>
    public Value ValueHolder(string propertyName) {
      lock (values) {
        if (values.TryGetValue(propertyName, out var holder))
          return holder;
        var property = Reflection.FindProperty(GetType(), propertyName);
        // Unknown names give null: Load skips those columns through ?., while Get and Set would
        // fail on the null holder.
        if (property == null)
          return null;
        var type = property.PropertyType;
        holder = typeof(File).IsAssignableFrom(type) ? new FileValue()
          : typeof(Object).IsAssignableFrom(type) ? new ReferenceValue { ByLoid = property.IsDefined(typeof(LoidReferenceAttribute), true) }
          : type == typeof(Guid?) ? new GuidValue()
          : new Value();
        holder.Owner = this;
        holder.Name = property.Name;
        holder.Type = type;
        // The holder is stored under the declared spelling, and lookups in any case find it
        // because the dictionary ignores case.
        values[property.Name] = holder;
        return holder;
      }
    }

    /// <summary>
    /// CallerMemberName supplies the property name, so "Id =&gt; Get&lt;int?&gt;()" reads the
    /// holder "Id" and casts its _Value to int?.
    /// </summary>
    protected T Get<T>([CallerMemberName] string propertyName = null) => (T)ValueHolder(propertyName)._Value;

    protected void Set<T>(T value, [CallerMemberName] string propertyName = null) => ValueHolder(propertyName)._Value = value;

    internal void OnValueAmended(Value holder, object oldValue) {
      if (loading)
        return;
      ObjectService.Register(this);
      // In batch mode the object is handed to RuntimeSettings and Amended is not raised now.
      if (RuntimeSettings.BatchMode)
        RuntimeSettings.RegisterAmendedObject(this);
      else
        OnAmended();
    }

    /// <summary>
    /// Turns a database or UI value into a property type. Examples: "1" or "TRUE" to bool? gives
    /// true, 0L gives false, a 16-byte array to Guid? gives that Guid, and a DateTime to TimeSpan?
    /// gives its time of day. Null, DBNull or a null type give null.
    /// </summary>
    public static object ConvertTo(object raw, Type type) {
      if (raw == null || raw is DBNull || type == null)
        return null;
      // Nullable types are unwrapped, so an int? target converts like int.
      var target = Nullable.GetUnderlyingType(type) ?? type;
      if (target.IsInstanceOfType(raw))
        return raw;
      if (target == typeof(Guid))
        return raw is byte[] bytes ? new Guid(bytes) : Guid.Parse(raw.ToString());
      if (target == typeof(bool))
        return raw is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(raw, CultureInfo.InvariantCulture) != 0;
      if (target == typeof(TimeSpan))
        return raw is DateTime time ? time.TimeOfDay : TimeSpan.Parse(raw.ToString(), CultureInfo.InvariantCulture);
      if (target == typeof(DateTime) && raw is string text)
        return DateTime.Parse(text, CultureInfo.InvariantCulture);
      if (target == typeof(string))
        return Convert.ToString(raw, CultureInfo.InvariantCulture);
      // Values that cannot convert throw, e.g. "abc" to int gives a FormatException.
      // Non-IConvertible values are returned unchanged.
      return raw is IConvertible ? Convert.ChangeType(raw, target, CultureInfo.InvariantCulture) : raw;
    }

    /// <summary>
    /// The flag is reset in finally, so a failing column cannot leave change notification switched
    /// off. isNew turns false only when every column has loaded.
    /// </summary>
    internal void Load(IDictionary<string, object> row) {
      loading = true;
      try {
        foreach (var column in row)
          ValueHolder(column.Key)?.Load(column.Value);
        isNew = false;
      } finally {
        loading = false;
      }
    }

    /// <summary>
    /// Only holders already created are asked, so properties never touched count as unchanged.
    /// </summary>
    public bool IsAmended() {
      lock (values)
        return values.Values.Any(x => x.IsAmended());
    }

    /// <summary>
    /// Compares with the stored row: invalid when it is gone, changed when it was written since it was read.
    /// </summary>
    public void Check(out bool invalid, out bool changed) {
      // An unsaved object is never reported as invalid or changed.
      invalid = changed = false;
      if (isNew)
        return;
      // The row is found by Id when it is set, otherwise by Loid; update, delete and Refresh pick
      // their key the same way.
      var row = Database.FetchAllRows(DbSettings.ConnectionString(), $"select [UpdatedOn] from [{TableName}] where [{(Id != null ? nameof(Id) : nameof(Loid))}]=@p0", Id != null ? (object)Id : Loid).FirstOrDefault();
      invalid = row == null;
      // Changed means the stored UpdatedOn differs from the one this object holds, i.e. someone
      // wrote the row after it was read or last saved here.
      changed = row != null && !Equals(ConvertTo(row[nameof(UpdatedOn)], typeof(DateTime?)), ValueHolder(nameof(UpdatedOn)).Raw);
    }

    /// <summary>
    /// Passes null to each Transient property's holder through Load; names without a holder are
    /// skipped.
    /// </summary>
    public void ResetTransientValues() {
      foreach (var property in Reflection.Properties(GetType()).Values.Where(p => p.IsDefined(typeof(TransientAttribute), true)))
        ValueHolder(property.Name)?.Load(null);
    }

    public void CopyValuesFrom(Object source) {
      // UpdatedOn is left out, so this object keeps its own timestamp, the one Check compares with
      // the row.
      foreach (var property in PersistedProperties(GetType()).Where(p => p.Name != nameof(UpdatedOn)))
        ValueHolder(property.Name).Load(source.ValueHolder(property.Name)?.Raw);
    }

    public void InvokeChanged(string attributeName, object newValue, object oldValue) {
      var holder = ValueHolder(attributeName);
      // An unknown attribute name raises Amended directly, without registering the object with
      // ObjectService.
      if (holder != null)
        holder.OnValueAmended(oldValue);
      else
        OnAmended();
    }

    public void OnAmended() => Amended?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// False when there is no Hidden property or its value is not true.
    /// </summary>
    public bool IsHidden() => ValueHolder("Hidden")?._Value is bool hidden && hidden;

    public string GetLanguageString(string attributeName) => this.GetProperty(attributeName)?.ToString();

    #endregion

    #region database

    /// <summary>
    /// Cuts off the fraction of a second, e.g. 12:00:05.734 becomes 12:00:05. Check compares
    /// UpdatedOn for exact equality with the stored value.
    /// </summary>
    static DateTime now() {
      var value = DateTime.Now;
      return value.AddTicks(-(value.Ticks % TimeSpan.TicksPerSecond));
    }

    /// <summary>
    /// Inserts a new object or updates an amended one; force also updates an unchanged one.
    /// </summary>
    public virtual void WriteToDatabase(bool force = false) {
      // An object that was saved and is unchanged is skipped unless force is set.
      if (!isNew && !force && !IsAmended())
        return;
      if (isNew) {
        Loid = Loid ?? Guid.NewGuid();
        CreatedOn = CreatedOn ?? now();
        // The next sort key is one past the table's highest: a table whose maximum is 7 gives 8,
        // and an empty table gives 1 through coalesce.
        SortKey = SortKey ?? Database.ExecuteScalarInt(DbSettings.ConnectionString(), $"select coalesce(max([SortKey]), 0) + 1 from [{TableName}]", "sort key " + TableName);
      }
      // UpdatedOn is stamped on every write, forced ones included, so Check in other instances
      // sees the change.
      UpdatedOn = now();
      write(DbSettings, isNew, false);
    }

    /// <summary>
    /// Inserts this object into the given database keeping its Id and Loid (model data copied between databases).
    /// </summary>
    public void ForceCoreInsertIntoDatabase(DatabaseSettings settings) {
      Loid = Loid ?? Guid.NewGuid();
      CreatedOn = CreatedOn ?? now();
      UpdatedOn = UpdatedOn ?? now();
      // This always inserts, whatever isNew says. The Id is written only when it is already set;
      // otherwise the database assigns it.
      write(settings, true, Id != null);
    }

    void write(DatabaseSettings settings, bool insert, bool keepId) {
      var columns = Database.TableColumns(settings, TableName);
      // An empty column set means the table is missing, so the write fails before any SQL is
      // built.
      if (columns.Count == 0)
        throw new Exception($"table {TableName} does not exist in {settings}");
      // Only properties that exist as columns are written. Id is left out unless an insert keeps
      // it, because the database generates it; parameter i binds holders[i].
      var holders = PersistedProperties(GetType()).Where(p => columns.Contains(p.Name) && (p.Name != nameof(Id) || insert && keepId)).Select(p => ValueHolder(p.Name)).ToList();
      var parameters = holders.Select(x => x.Raw).ToList();
      var connectionString = settings.ConnectionString();
      if (insert) {
        var sql = $"insert into [{TableName}] ({string.Join(", ", holders.Select(x => "[" + x.Name + "]"))}) values ({string.Join(", ", holders.Select((x, i) => "@p" + i))})";
        // SQL Server rejects explicit values for an identity column unless identity_insert is
        // switched on around the insert.
        if (keepId && settings.IsSqlServer)
          sql = $"set identity_insert [{TableName}] on; {sql}; set identity_insert [{TableName}] off";
        // A table without an Id column, e.g. one keyed by Loid, has nothing to read back;
        // otherwise the generated key is read in the same batch and loaded into the Id holder.
        if (keepId || !columns.Contains(nameof(Id)))
          Database.Execute(connectionString, sql, "insert " + TableName, parameters.ToArray());
        else
          ValueHolder(nameof(Id)).Load(Database.ExecuteScalar(connectionString, sql + (settings.IsSqlite ? "; select last_insert_rowid()" : "; select cast(scope_identity() as int)"), "insert " + TableName, parameters.ToArray()));
      } else {
        // The key value comes after the column values, so its placeholder is @p{holders.Count}:
        // with 5 columns the key is @p5.
        parameters.Add(Id != null ? (object)Id : Loid);
        var sql = $"update [{TableName}] set {string.Join(", ", holders.Select((x, i) => $"[{x.Name}]=@p{i}"))} where [{(Id != null ? nameof(Id) : nameof(Loid))}]=@p{holders.Count}";
        Database.Execute(connectionString, sql, "update " + TableName, parameters.ToArray());
      }
      // These steps run only after the SQL succeeds; if it throws, the object stays new or amended
      // and stays registered.
      isNew = false;
      lock (values)
        foreach (var holder in values.Values)
          holder.Accept();
      ObjectService.Unregister(this);
    }

    public void UpdateObjectInDatabase() => WriteToDatabase(true);

    public void DeleteInDatabase() {
      // An unsaved object has no row, so it is only unregistered and Deleted is still raised.
      if (!isNew)
        Database.Execute(DbSettings.ConnectionString(), $"delete from [{TableName}] where [{(Id != null ? nameof(Id) : nameof(Loid))}]=@p0", "delete " + TableName, Id != null ? (object)Id : Loid);
      ObjectService.Unregister(this);
      Deleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Reads the values again from the database and forgets the collections read so far; unsaved edits stay unless discarded.
    /// </summary>
    public void Refresh(bool discardAmendments = false) {
      // Cached child lists are dropped even for unsaved objects.
      ResetCollections();
      if (isNew)
        return;
      var row = query(GetType(), $"select * from [{TableName}] where [{(Id != null ? nameof(Id) : nameof(Loid))}]=@p0", DbSettings, Id != null ? (object)Id : Loid).FirstOrDefault();
      // Unless amendments are discarded, columns the user has edited are left out, so their edits
      // survive. The row comes from a fresh instance whose holders supply the Raw values.
      if (row != null)
        Load(row.values.Where(x => discardAmendments || ValueHolder(x.Key)?.IsAmended() != true).ToDictionary(x => x.Key, x => x.Value.Raw));
      // The object leaves ObjectService only when no edits remain after the reload.
      if (!IsAmended())
        ObjectService.Unregister(this);
    }

    public void ReadFromDatabase() => Refresh();

    public void ResetCollections() {
      lock (collections)
        collections.Clear();
    }

    /// <summary>
    /// The rows of T whose column holds this object's Id, by SortKey; kept until Refresh.
    /// </summary>
    protected IList<T> Children<T>(string column, [CallerMemberName] string name = null) where T : Object {
      // Lists are cached under the caller's member name. An object without an Id gets an empty
      // list, and that list stays cached after it is saved until Refresh or ResetCollections.
      lock (collections) {
        if (collections.TryGetValue(name, out var list))
          return (IList<T>)list;
        var children = Id == null ? new List<T>() : query(typeof(T), $"select * from [{typeof(T).Name}] where [{column}]=@p0 order by [SortKey]", DbSettings, Id).Cast<T>().ToList();
        collections[name] = children;
        return children;
      }
    }

    #endregion

    #region finders

    /// <summary>
    /// Each row gives a new instance (nonPublic true allows non-public constructors), so two finds
    /// of the same row return distinct objects that are equal only through Loid. Null settings mean
    /// the user database.
    /// </summary>
    static IList<Object> query(Type type, string sql, DatabaseSettings settings, params object[] parameters) {
      settings = settings ?? DatabaseSettings.UserDatabase;
      return Database.FetchAllRows(settings.ConnectionString(), sql, parameters).Select(row => {
        var loaded = (Object)Activator.CreateInstance(type, true);
        loaded.DbSettings = settings;
        loaded.Load(row);
        return loaded;
      }).ToList();
    }

    public static T NewObject<T>(DatabaseSettings settings = null) where T : Object, new() {
      var created = new T { DbSettings = settings ?? DatabaseSettings.UserDatabase };
      // The Loid is set at once, so Equals and ToIdString work before the first save.
      created.Loid = Guid.NewGuid();
      return created;
    }

    public static IList<T> ObjectsUsingSql<T>(string sql, DatabaseSettings settings = null, params object[] values) where T : Object => query(typeof(T), sql, settings, values).Cast<T>().ToList();

    public static IList<T> AllObjects<T>(DatabaseSettings settings = null) where T : Object => ObjectsUsingSql<T>($"select * from [{typeof(T).Name}] order by [SortKey]", settings);

    public static IList<T> ObjectsByValue<T>(string sqlCondition, DatabaseSettings settings = null) where T : Object => ObjectsUsingSql<T>($"select * from [{typeof(T).Name}] where {sqlCondition} order by [SortKey]", settings);

    public static T ObjectByValue<T>(string sqlCondition, DatabaseSettings settings = null) where T : Object => ObjectsByValue<T>(sqlCondition, settings).FirstOrDefault();

    public static IList<T> ObjectsByIntValue<T>(string attributeName, int? value, DatabaseSettings settings = null) where T : Object => ObjectsUsingSql<T>($"select * from [{typeof(T).Name}] where [{attributeName}]=@p0 order by [SortKey]", settings, value);

    /// <summary>
    /// This always reads the user database, and with no order by, which row comes first is up to
    /// the database.
    /// </summary>
    public static T FirstObjectByValueLike<T>(string attributeName, string value) where T : Object => (T)query(typeof(T), $"select * from [{typeof(T).Name}] where [{attributeName}] like @p0", null, value).FirstOrDefault();

    public static T ObjectById<T>(int? id, DatabaseSettings settings = null) where T : Object => (T)ObjectById(typeof(T), id, settings);

    public static T ObjectByLoid<T>(Guid? loid, DatabaseSettings settings = null) where T : Object => (T)ObjectByLoid(typeof(T), loid, settings);

    /// <summary>
    /// A null key gives null without running a query; ObjectByLoid does the same.
    /// </summary>
    public static Object ObjectById(Type type, int? id, DatabaseSettings settings) => id == null ? null : query(type, $"select * from [{type.Name}] where [Id]=@p0", settings, id).FirstOrDefault();

    public static Object ObjectByLoid(Type type, Guid? loid, DatabaseSettings settings) => loid == null ? null : query(type, $"select * from [{type.Name}] where [Loid]=@p0", settings, loid).FirstOrDefault();

    /// <summary>
    /// The User row of the logged-in user (UserEnvironment.CurrentUserName) in the user database.
    /// </summary>
    public static User CurrentUser() => (User)query(typeof(User), "select * from [User] where [UserName]=@p0", DatabaseSettings.UserDatabase, UserEnvironment.CurrentUserName()).FirstOrDefault();

    /// <summary>
    /// A new part of this object, written at once: its callers read it back from the database.
    /// </summary>
    public T NewComposition<T>(string inverseAttribute) where T : Object, new() {
      var part = NewObject<T>(DbSettings);
      // Sets the part's reference to this object through the named attribute's holder, then saves
      // the part so it has a key at once.
      part.ValueHolder(inverseAttribute)._Value = this;
      part.WriteToDatabase();
      return part;
    }

    #endregion

    public void StartBatchMode() => RuntimeSettings.StartBatchMode();

    public void StopBatchMode() => RuntimeSettings.StopBatchMode();

    public void CopyToClipboard(IObjectAdministration admin) => System.Windows.Forms.Clipboard.SetText(ToTechnicalString());

    /// <summary>
    /// Gives e.g. "Person[12]", or the Loid in "D" format while the Id is still null.
    /// </summary>
    public string ToIdString() => $"{TableName}[{Id?.ToString(CultureInfo.InvariantCulture) ?? Loid?.ToString("D")}]";

    public string ToTechnicalString() => $"{TableName} Id={Id} Loid={Loid:D}";

    /// <summary>
    /// The value of the entity's identifying attribute (from the model), else of Name or TechnicalName, else the Id string.
    /// </summary>
    public override string ToString() {
      // Any failure reading the model is cached as null, so the class falls back to Name from then
      // on.
      var identifyingAttribute = identifyingAttributes.GetOrAdd(GetType(), t => {
        try {
          return DatabaseSettings.ModelDatabase == null ? null : Entity?.IdentifyingAttribute?.TechnicalName;
        } catch (Exception) {
          return null;
        }
      });
      // Fallback order: the identifying attribute (or Name), then TechnicalName, then ToIdString
      // when both are missing or null.
      return (ValueHolder(identifyingAttribute ?? "Name")?._Value ?? ValueHolder("TechnicalName")?._Value)?.ToString() ?? ToIdString();
    }

    /// <summary>
    /// Without a Loid only the same instance is equal; the same Loid in different tables is not
    /// equal.
    /// </summary>
    public override bool Equals(object obj) => ReferenceEquals(this, obj) || obj is Object other && Loid != null && other.TableName == TableName && other.Loid == Loid;

    /// <summary>
    /// The hash uses only the table name, which stays constant while a Loid is assigned later, so
    /// objects that are equal always share a hash.
    /// </summary>
    public override int GetHashCode() => TableName.GetHashCode();
  }

  public delegate void VoidIntMethod(int count);

  /// <summary>
  /// Process-wide object services: the number of objects with unsaved changes.
  /// </summary>
  public static class ObjectService {
    /// <summary>
    /// Compares by reference, so two instances of the same row are tracked separately even though
    /// Equals says they are equal.
    /// </summary>
    static readonly HashSet<Object> amendedObjects = new HashSet<Object>(new ReferenceComparer());

    public static event VoidIntMethod AmendedValuesCountChanged;

    public static void StartBehaviorExecution() { }

    public static void StopBehaviorExecution() { }

    internal static void Register(Object obj) => change(() => amendedObjects.Add(obj));

    internal static void Unregister(Object obj) => change(() => amendedObjects.Remove(obj));

    /// <summary>
    /// Raises the event only when the set really changed, and outside the lock, with the count
    /// taken while the lock was held.
    /// </summary>
    static void change(Func<bool> action) {
      int count;
      lock (amendedObjects) {
        if (!action())
          return;
        count = amendedObjects.Count;
      }
      AmendedValuesCountChanged?.Invoke(count);
    }

    class ReferenceComparer : IEqualityComparer<Object> {
      public bool Equals(Object x, Object y) => ReferenceEquals(x, y);

      public int GetHashCode(Object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }
  }
}
