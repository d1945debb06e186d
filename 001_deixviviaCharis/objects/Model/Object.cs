using System;
using System.Collections.Generic;
using de.ixvivia.Charis.Conf;

namespace de.ixvivia.Charis.Objects.Objects {
  /// <summary>
  /// Base of the framework's own (generated-style) classes.
  /// </summary>
  public abstract class Object : Abstract.Object { }

  /// <summary>
  /// Gives each class T its typed static finders.
  /// </summary>
  public abstract class Object<T> : Object where T : Object<T>, new() {
    public static T NewObject(DatabaseSettings settings = null) => NewObject<T>(settings);

    public static IList<T> AllObjects(DatabaseSettings settings = null) => AllObjects<T>(settings);

    public static T ObjectById(int? id, DatabaseSettings settings = null) => ObjectById<T>(id, settings);

    public static T ObjectByLoid(Guid? loid, DatabaseSettings settings = null) => ObjectByLoid<T>(loid, settings);

    public static string[] ColumnNames => ColumnNamesOf(typeof(T));
  }

  /// <summary>
  /// An item of a look-up list: its text and Id.
  /// </summary>
  public class BaseItem {
    public string AsString { get; set; }

    public int? Id { get; set; }
  }
}
