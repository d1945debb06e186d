/*
 * Resolves properties and methods by name at run time. Properties caches each type's public
 * properties, and FindProperty serves GetProperty, SetProperty and Object.ValueHolder from it.
 * Dynamic calls go through invoke: fits picks the first overload the arguments match, starting
 * from the most derived declaring type, and fit converts the arguments with Object.ConvertTo.
 * InvokeStaticMethod first tries Object's generic finders closed over the given type.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using de.ixvivia.Charis.Objects.Values;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// Reflection helpers on objects and types: properties by name (a hidden property resolves to the most derived one;
  /// "v_&lt;Attribute&gt;" to the value holder of a Charis object), methods by name (missing trailing arguments take their
  /// defaults), and value holders.
  /// </summary>
  public static class Reflection {
    /// <summary>
    /// Includes non-public members, so the Invoke… helpers also reach private and protected
    /// instance methods.
    /// </summary>
    const BindingFlags instance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    static readonly ConcurrentDictionary<Type, IDictionary<string, PropertyInfo>> properties = new ConcurrentDictionary<Type, IDictionary<string, PropertyInfo>>();

    /// <summary>
    /// Counts the chain of base types: System.Object has depth 1, Abstract.Object 2, and a class
    /// derived from it 3.
    /// </summary>
    static int depth(Type type) => type == null ? 0 : 1 + depth(type.BaseType);

    /// <summary>
    /// Public instance properties without indexers are grouped by name; when a property is hidden
    /// with "new", the most derived one is kept.
    /// </summary>
    public static IDictionary<string, PropertyInfo> Properties(Type type) => properties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
      .Where(p => p.GetIndexParameters().Length == 0)
      .GroupBy(p => p.Name)
      .ToDictionary(g => g.Key, g => g.OrderByDescending(p => depth(p.DeclaringType)).First(), StringComparer.OrdinalIgnoreCase));

    public static PropertyInfo FindProperty(Type type, string propertyName) => propertyName != null && Properties(type).TryGetValue(propertyName, out var property) ? property : null;

    /// <summary>The map widgets' colours, which an IMapObject may leave out: a missing one reads as null.</summary>
    static readonly string[] optional = { "ItemColor", "HighlightedColor", "SelectedColor" };

    /// <summary>
    /// An unknown name throws MissingMemberException, which TryGetAttribute catches.
    /// </summary>
    static PropertyInfo property(object obj, string propertyName) => FindProperty(obj.GetType(), propertyName) ?? throw new MissingMemberException(obj.GetType().FullName, propertyName);

    public static object GetProperty(this object obj, string propertyName) {
      if (obj == null || string.IsNullOrEmpty(propertyName))
        return null;
      // The "v_" route applies only when no real property has that name. The prefix is stripped to
      // find the holder, and an unknown holder throws.
      if (obj is Abstract.Object charisObject && propertyName.StartsWith("v_") && FindProperty(obj.GetType(), propertyName) == null)
        return charisObject.ValueHolder(propertyName.Substring(2)) ?? throw new MissingMemberException(obj.GetType().FullName, propertyName);
      // These names may be missing and then read as null instead of throwing.
      if (optional.Contains(propertyName) && FindProperty(obj.GetType(), propertyName) == null)
        return null;
      return property(obj, propertyName).GetValue(obj);
    }

    public static void SetProperty(this object obj, string propertyName, object value) {
      if (string.IsNullOrEmpty(propertyName)) // no attribute named (a map without a layer attribute), as GetProperty reads it
        return;
      var p = property(obj, propertyName);
      // GetSetMethod() returns only a public setter, so a property with a non-public setter is
      // rejected too.
      if (!p.CanWrite || p.GetSetMethod() == null)
        throw new NoSetterException($"{obj.GetType().Name}.{propertyName} has no setter");
      // The value is converted to the property type first, e.g. "42" to an int? property stores
      // 42.
      p.SetValue(obj, Abstract.Object.ConvertTo(value, p.PropertyType));
    }

    public static void SetPropertyValue(this object obj, string propertyName, object value) => SetProperty(obj, propertyName, value);

    public static T TryGetAttribute<T>(this object obj, string propertyName) where T : class {
      try {
        return GetProperty(obj, propertyName) as T;
      } catch (MissingMemberException) {
        return null;
      }
    }

    static object[] fit(MethodBase method, object[] args) {
      args = args ?? new object[0];
      var parameters = method.GetParameters();
      // Example: M(int a, string b = "x") called with ["5"] gets [5, "x"]. Missing parameters take
      // their default, or null when there is none.
      return parameters.Select((p, i) => i < args.Length ? Abstract.Object.ConvertTo(args[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
    }

    static bool fits(MethodBase method, object[] args) {
      var parameters = method.GetParameters();
      var count = args?.Length ?? 0;
      // Arguments must already be instances of the parameter types, with null matching anything
      // and nullable parameters accepting their underlying type; "5" does not match an int
      // parameter even though fit could convert it.
      return count <= parameters.Length && parameters.Skip(count).All(p => p.IsOptional)
        && parameters.Take(count).Select((p, i) => args[i] == null || p.ParameterType.IsInstanceOfType(args[i]) || Nullable.GetUnderlyingType(p.ParameterType)?.IsInstanceOfType(args[i]) == true).All(x => x);
    }

    static object invoke(Type type, object target, string methodName, Type typeArgument, object[] args, bool mustExist = true) {
      // A null target means static lookup, which includes public static methods of base types.
      var flags = target == null ? BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy : instance;
      // Generic definitions are used only when a type argument is given. Candidates are ordered by
      // declaring-type depth, and the first that fits is called.
      var method = type.GetMethods(flags).Where(m => m.Name == methodName && m.IsGenericMethodDefinition == (typeArgument != null))
        .Select(m => typeArgument == null ? m : m.MakeGenericMethod(typeArgument))
        .OrderByDescending(m => depth(m.DeclaringType)).FirstOrDefault(m => fits(m, args));
      if (method == null) {
        if (mustExist)
          throw new MissingMethodException(type.FullName, methodName);
        return null;
      }
      return method.Invoke(target, fit(method, args));
    }

    public static string InvokeVoidMethod(this object obj, string methodName, params object[] args) => invoke(obj.GetType(), obj, methodName, null, args)?.ToString();

    public static bool InvokeBooleanMethod(this object obj, string methodName, params object[] args) => invoke(obj.GetType(), obj, methodName, null, args) is bool b && b;

    public static void InvokeVoidMethodIfExists(this object obj, string methodName, params object[] args) => invoke(obj.GetType(), obj, methodName, null, args, false);

    public static object InvokeGenericMethod(this object obj, string methodName, Type typeArgument, params object[] args) => invoke(obj.GetType(), obj, methodName, typeArgument, args);

    /// <summary>
    /// For a Charis object type, the generic finders of Abstract.Object (NewObject&lt;T&gt;, AllObjects&lt;T&gt;, ObjectByLoid&lt;T&gt; ...)
    /// are taken with T = type, so a derived class gets objects of its own type.
    /// </summary>
    public static object InvokeStaticMethod(Type type, string methodName, params object[] args) {
      // Example: InvokeStaticMethod(typeof(Person), "AllObjects") calls AllObjects<Person>(null).
      // Abstract types, and names that are not generic methods of Object, fall through to the
      // type's own static methods.
      if (typeof(Abstract.Object).IsAssignableFrom(type) && !type.IsAbstract) {
        var finder = typeof(Abstract.Object).GetMethods(BindingFlags.Public | BindingFlags.Static)
          .Where(m => m.Name == methodName && m.IsGenericMethodDefinition).Select(m => m.MakeGenericMethod(type)).FirstOrDefault(m => fits(m, args));
        if (finder != null)
          return finder.Invoke(null, fit(finder, args));
      }
      return invoke(type, null, methodName, null, args);
    }

    public static T InvokeStaticMethod<T>(this Type type, string methodName, params object[] args) => (T)InvokeStaticMethod(type, methodName, args);

    public static object InvokeGenericStaticMethod(this Type type, string methodName, Type typeArgument, params object[] args) => invoke(type, null, methodName, typeArgument, args);

    public static object GetStaticStringProperty(Type type, string propertyName) => type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);

    public static object GetValue(this object valueHolder) => (valueHolder as Value)?._Value;

    public static void SetValue(this object valueHolder, object value) => (valueHolder as Value)?._Value = value;

    public static void SetId(this object valueHolder, int? id) => (valueHolder as ReferenceValue)?.SetKey(id);

    public static void SetLoid(this object valueHolder, Guid? loid) => (valueHolder as ReferenceValue)?.SetKey(loid);

    /// <summary>
    /// Gives the Id of a Charis object or reference holder, a boxed int as is, and null for
    /// anything else.
    /// </summary>
    public static int? GetIdAsInt(this object obj) => obj is Abstract.Object o ? o.Id : obj is ReferenceValue r ? r.Id : obj as int?;

    public static Guid? GetLoiddAsGuid(this object obj) => obj is Abstract.Object o ? o.Loid : obj is ReferenceValue r ? r.Loid : obj as Guid?;

    public static IList GetObjects(this object obj, string attributeName) => GetProperty(obj, attributeName) as IList;

    /// <summary>
    /// What the property refers to (for "v_&lt;Attribute&gt;" the value holder), or null when there is no such property.
    /// </summary>
    public static object GetReferencedObject(this object obj, string valuePropertyName) => TryGetAttribute<object>(obj, valuePropertyName);

    public static IEnumerable<string> GetStrings(this object obj, string attributeName) {
      var value = GetProperty(obj, attributeName);
      // A string counts as an enumerable too, so it is tested first and split into lines, dropping
      // empty ones: "a\r\n\r\nb" gives "a" and "b". Other enumerables give their non-empty texts;
      // any other value gives null.
      return value is string s ? s.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
        : (value as IEnumerable)?.Cast<object>().Select(x => x?.ToString()).Where(x => !string.IsNullOrEmpty(x));
    }
  }

}
