/*
 * Holds string constants for entity, table and attribute names. Each value comes from nameof, so
 * it is exactly the constant's own identifier, and renaming a constant changes the text it
 * carries. The nested classes group attribute names by the entity they belong to, so the same
 * text, such as Name, can appear under several entities without clashing.
 */
namespace de.ixvivia.Charis.Objects.Names {
  public static class Entities {
    public const string MigrationTask = nameof(MigrationTask);
    public const string MigrationTaskExecution = nameof(MigrationTaskExecution);
    public const string DataMigrationTask = nameof(DataMigrationTask);
    public const string DataMigrationTaskExecution = nameof(DataMigrationTaskExecution);
  }

  public static class DatabaseTables {
    public const string ColumnConfiguration = nameof(ColumnConfiguration);
  }

  public static class Attributes {
    public static class UserEntryPoint {
      public const string Name = nameof(Name);
    }

    public static class FormViewWidget {
      public const string Name = nameof(Name);
    }

    public static class TableViewColumn {
      public const string Name = nameof(Name);
    }

    public static class ColumnConfiguration {
      public const string UserLoid = nameof(UserLoid);
      public const string TableLoid = nameof(TableLoid);
    }

    /// <summary>
    /// The execution's task has two separate attribute names here, one ending in Ref and one
    /// without.
    /// </summary>
    public static class MigrationTaskExecution {
      public const string MigrationTaskRef = nameof(MigrationTaskRef);
      public const string MigrationTask = nameof(MigrationTask);
    }

    public static class DataMigrationTaskExecution {
      public const string DataMigrationTaskRef = nameof(DataMigrationTaskRef);
      public const string DataMigrationTask = nameof(DataMigrationTask);
    }
  }
}
