/*
 * Runs application start-up and reports progress through an optional BackgroundWorker. Run
 * performs four steps in fixed order: it configures the solution folder, warms up the phone number
 * library, installs factories, and validates the user database. Progress for each step is a
 * percentage of maxSteps, taken from a shared static step counter. For SQL Server, validation is
 * skipped when the DatabaseProperty table already holds the current version of every objects
 * assembly. Otherwise the database is created if needed, tables, columns, model data, built-in
 * entities and the current user are assured, and pending migration tasks run one by one, each
 * confirmed in a dialog. All state lives in static fields shared by these methods, and Run records
 * failures in a field for RunWithSplash to rethrow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Bootstrap;
using de.ixvivia.Charis.Objects.Objects;
using static de.ixvivia.Charis.Objects.Reflection;
using de.ixvivia.Charis.Tools;
using Humanizer;
using PhoneNumbers;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;
using RegionInfo = System.Globalization.RegionInfo;

namespace de.ixvivia.Charis.Bootstrap {

  /// <summary>
  /// Static class that also hosts the private extension methods on Entity used while building the
  /// user and privilege entities.
  /// </summary>
  public static class Bootstrapper {

    #region fields

    /// <summary>
    /// Worker stored by Run; every progress report uses ?. because Run may be given null.
    /// </summary>
    static BackgroundWorker backgroundWorker;

    /// <summary>
    /// Matches the four step methods that increment step. After validateUserDatabase, step stays at
    /// 5, so later reports pass 5 of 4.
    /// </summary>
    const    int                maxSteps              = 4;
    /// <summary>
    /// Reset to 1 by Run. configureSolutionFolder reports 1, initPhoneNumberLibrary 2,
    /// initFactories 3 and validateUserDatabase 4, each post-incrementing. Nested steps then report
    /// the current value without changing it.
    /// </summary>
    static   int                step;
    /// <summary>
    /// Written only by Run's catch block and read by RunWithSplash after the splash dialog closes.
    /// </summary>
    static   Exception          exception;
    static   SplashForm         form;
    /// <summary>
    /// Hands the task to run to the one-argument runDataMigration callback, because ProgressForm
    /// passes that callback only a worker. Data migration tasks are stored here too, so
    /// DataMigrationTask is assignable to MigrationTask.
    /// </summary>
    static   MigrationTask      currentMigrationTask;
    /// <summary>
    /// Becomes true once RunAll is ticked in any MigrationForm and never resets. All later model
    /// and data migration dialogs are then skipped.
    /// </summary>
    static   bool               runAllDataMigrationTasks;
    /// <summary>
    /// Set by assureDatabase when it has to create the SQL Server database. It stays unchanged for
    /// SQLite, where assureDatabase returns early.
    /// </summary>
    static   bool               isNewUserDatabase;

    #endregion

    #region methods

    /// <summary>
    /// Shows the splash form modally, then rethrows whatever Run stored. Run itself never throws,
    /// so this is where a start-up failure surfaces on the calling thread.
    /// </summary>
    public static void RunWithSplash() {
      form = new SplashForm();
      form.ShowDialog();
      if (exception != null)
        throw exception;
    }

    /// <summary>
    /// Returns the elapsed milliseconds whether it succeeds or fails. A failure is caught and kept
    /// in the exception field, so a caller learns of it only through that field.
    /// </summary>
    public static int Run(BackgroundWorker worker) {
      // The one-second pause happens before start is taken, so it is not part of the reported
      // duration.
      Thread.Sleep(1000);
      backgroundWorker = worker;
      var start = DateTime.Now;
      try {
        // Resetting step lets a repeated Run report progress from the first step again.
        step = 1;
        configureSolutionFolder();
        initPhoneNumberLibrary();
        initFactories();
        validateUserDatabase();
        // Casting truncates: 1234.9 ms becomes 1234, logged as 1,234 with the current culture's
        // group separator.
        var duration = (int)(DateTime.Now - start).TotalMilliseconds;
        Serilog.Log.Debug($"bootstrapping: finished in {duration:#,##0} ms.");
        Logging.LogSettings();
        Serilog.Log.Debug(Product.Identification + " ready - have fun!");
        // The final report uses a fixed 100 rather than a value derived from step.
        backgroundWorker?.ReportProgress(100, "bootstrapping completed");
        return duration;
      } catch (Exception e) {
        exception = e;
        return (int)(DateTime.Now - start).TotalMilliseconds;
      }
    }

    /// <summary>
    /// Installs the three factory implementations into the static Interfaces.Factories slots. The
    /// progress label is the method name run through Humanizer.
    /// </summary>
    static void initFactories() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step++, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      Interfaces.Factories.ObjectAdministration = new FormFactory();
      Interfaces.Factories.Widget               = new WidgetFactory();
      Interfaces.Factories.ColumnHeader         = new ColumnHeaderFactory();
    }

    /// <summary>
    /// Starts the phone number warm-up as a fire-and-forget thread-pool task and does not wait for
    /// it, so bootstrapping continues at once. A core model skips it entirely.
    /// </summary>
    static void initPhoneNumberLibrary() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step++, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      if (DatabaseSettings.ModelIsCore)
        return;

      var _ = System.Threading.Tasks.Task.Run(initPhoneNumberLibraryAsync);
    }

    /// <summary>
    /// Parses one sample number against the current region's two-letter code. This makes the first
    /// PhoneNumberUtil.GetInstance and Parse calls, and their loading work, happen here instead of
    /// at the first real use; the result is discarded.
    /// </summary>
    static void initPhoneNumberLibraryAsync() {
      var start = DateTime.Now;
      PhoneNumberUtil.GetInstance().Parse("+4930123456789", RegionInfo.CurrentRegion.TwoLetterISORegionName);
      Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
    }

    /// <summary>
    /// Applies only to a core model whose SolutionFolder is still empty. This step reports progress
    /// without a label.
    /// </summary>
    static void configureSolutionFolder() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step++, maxSteps));
      if (!DatabaseSettings.ModelIsCore)
        return;

      if (!string.IsNullOrEmpty(SourceCodeSettings.SolutionFolder))
        return;

      if (string.IsNullOrEmpty(SourceCodeSettings.SolutionFolder))
        SourceCodeSettings.SolutionFolder = RuntimeSettings.CodingFolder;

      // Second fallback: if CodingFolder was empty as well, the folder becomes Product.Name inside
      // the user's Personal (Documents) folder.
      if (string.IsNullOrEmpty(SourceCodeSettings.SolutionFolder))
        SourceCodeSettings.SolutionFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Product.Name);

      Serilog.Log.Debug("bootstrapping: source code solution folder: " + SourceCodeSettings.SolutionFolder);
    }

    /// <summary>
    /// Takes a fast path when the stored assembly versions match. Otherwise it runs the full check
    /// and records the new versions. Any failure in the full path is rethrown wrapped, with the
    /// database settings in the message.
    /// </summary>
    static void validateUserDatabase() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step++, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());

      // Loaded once because both the version check and the final version update need the same
      // list.
      var assemblies = getObjectsAssemblies();
      // Only SQL Server can take the fast path; a SQLite user database always goes through the
      // full check. On the fast path only the current user is assured.
      if (DatabaseSettings.UserDatabase.IsSqlServer && validatedUsing(assemblies)) {
        assureCurrentUser();
        return;
      }

      var settings = DatabaseSettings.UserDatabase;
      try {
        assureDatabase();
        // Clears the cached table list, since assureDatabase may just have created an empty
        // database.
        BootstrapEntity.ResetExistingTables();
        // Three cases: core model with core user, core model with non-core user, and any non-core
        // model, which gets the data database checks.
        if (DatabaseSettings.ModelIsCore) {
          if (DatabaseSettings.UserIsCore)
            checkCoreAsUserDatabase();
          else
            checkModelAsUserDatabase();
        } else {
          checkDataAsUserDatabase();
        }

        Serilog.Log.Debug("bootstrapping: user database ok");

        // Versions are written only after every check has passed, so a failed validation is
        // repeated in full at the next start.
        if (DatabaseSettings.UserDatabase.IsSqlServer)
          updateUserDatabaseValidation(assemblies);
      } catch (Exception e) {
        // The message reads "Could not Validate user database", then a new line with the settings
        // text; the original exception is kept as inner exception.
        throw new Exception("Could not " + MethodBase.GetCurrentMethod()?.Name.Humanize() + Environment.NewLine + $"{settings}", e);
      }
    }

    /// <summary>
    /// Always contains the product's own Objects assembly, loaded by name. When a coding folder is
    /// set, every *.Objects.dll at the top level of the shadow copy is added as well, loaded from
    /// the copied path rather than the build output.
    /// </summary>
    static IList<System.Reflection.Assembly> getObjectsAssemblies() {
      var assemblies = new List<System.Reflection.Assembly> {
        System.Reflection.Assembly.Load(Product.Name + ".Objects")
      };
      if (string.IsNullOrEmpty(RuntimeSettings.CodingFolder))
        return assemblies;

      // shadowCopySolutionAssemblies returns its target folder even when nothing was copied, so an
      // empty folder simply yields no files here.
      var objectsAssemblyFiles = System.IO.Directory.GetFiles(shadowCopySolutionAssemblies(SourceCodeSettings.FormsProjectFolder), "*.Objects.dll", System.IO.SearchOption.TopDirectoryOnly);
      if (objectsAssemblyFiles.Length == 0)
        return assemblies;

      assemblies.AddRange(objectsAssemblyFiles.Select(System.Reflection.Assembly.LoadFile));
      return assemblies;
    }

    /// <summary>
    /// Source is bin\Debug under the given project folder. Target is
    /// LocalApplicationData\Manufacturer\AssemblyName\UserDatabaseName. The target is deleted and
    /// recreated on every call, so no file from an earlier run remains; it is returned empty when
    /// the source folder does not exist.
    /// </summary>
    static string shadowCopySolutionAssemblies(string sourceBasePath) {
      var sourcePath = System.IO.Path.Combine(sourceBasePath, "bin", "Debug");
      var targetPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product.Manufacturer, Product.AssemblyName, DatabaseSettings.UserDatabaseName);
      if (System.IO.Directory.Exists(targetPath))
        System.IO.Directory.Delete(targetPath, true);

      System.IO.Directory.CreateDirectory(targetPath);
      if (!System.IO.Directory.Exists(sourcePath))
        return targetPath;

      shadowCopySolutionAssemblies(sourcePath, targetPath);
      return targetPath;
    }

    /// <summary>
    /// Rebuilds the directory tree first so File.Copy always finds its destination folder.
    /// File.Copy does not overwrite, which works because the target was emptied just before. The
    /// duration is logged in finally even when copying fails, while the file count is logged only
    /// on success.
    /// </summary>
    static void shadowCopySolutionAssemblies(string sourceFolder, string targetFolder) {
      var start       = DateTime.Now;
      var copiedFiles = 0;
      try {
        var sourceFolders = System.IO.Directory.GetDirectories(sourceFolder, "*", System.IO.SearchOption.AllDirectories);
        foreach (var folder in sourceFolders)
          System.IO.Directory.CreateDirectory(folder.Replace(sourceFolder, targetFolder));

        var sourceFiles = System.IO.Directory.GetFiles(sourceFolder, "*.*", System.IO.SearchOption.AllDirectories);
        foreach (var sourceFile in sourceFiles) {
          var fileName = System.IO.Path.GetFileName(sourceFile);
          // Matching is case-sensitive and by prefix. For example, System.Data.dll is skipped,
          // while Foo.Objects.dll is copied and later picked up by getObjectsAssemblies.
          if (fileName.StartsWith("de.ixvivia.Charis") || fileName.StartsWith("DevExpress.") || fileName.StartsWith("System.") || fileName.StartsWith("Microsoft."))
            continue;

          // Maps a file into the target tree by swapping the source folder prefix, for example
          // bin\Debug\sub\a.dll to target\sub\a.dll.
          var destFile = sourceFile.Replace(sourceFolder, targetFolder);
          System.IO.File.Copy(sourceFile, destFile);
          copiedFiles++;
        }

        Serilog.Log.Information(MethodBase.GetCurrentMethod().Fullname() + " " + $"{copiedFiles} file(s) copied to: {targetFolder}");
      } finally {
        Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    /// <summary>
    /// Deleting then inserting per assembly name leaves exactly one row per key, holding the
    /// current version.
    /// </summary>
    static void updateUserDatabaseValidation(IList<System.Reflection.Assembly> assemblies) {
      assureDatabasePropertyTable();
      deleteDatabaseValidation(assemblies);
      insertDatabaseValidation(assemblies);
    }

    /// <summary>
    /// A missing full version is stored as an empty string. Single quotes are doubled for the SQL
    /// literal, so a name O'x is written as 'O''x'.
    /// </summary>
    static void insertDatabaseValidation(IEnumerable<System.Reflection.Assembly> assemblies) {
      foreach (var assembly in assemblies) {
        var version = new AssemblyInformation(assembly).VersionFull ?? "";
        Database.ExecuteNonQuery("insert into [DatabaseProperty] ([Key], [Value]) values ('" + assembly.GetName().Name?.Replace("'", "''") + "', '" + version.Replace("'", "''") + "')");
      }
    }

    /// <summary>
    /// Removes rows keyed by each assembly name, with the same quote doubling as the insert.
    /// </summary>
    static void deleteDatabaseValidation(IEnumerable<System.Reflection.Assembly> assemblies) {
      foreach (var assembly in assemblies)
        Database.ExecuteNonQuery("delete from [DatabaseProperty] where [Key]='" + assembly.GetName().Name?.Replace("'", "''") + "'");
    }

    /// <summary>
    /// Both columns are nvarchar(4000), and only Value may be null.
    /// </summary>
    static void assureDatabasePropertyTable() {
      try {
        Database.ExecuteNonQuery("create table [DatabaseProperty]([Key] [nvarchar](4000) NOT NULL, [Value] [nvarchar](4000) NULL)");
      } catch (Exception) {
        // already exists
      }
    }

    static bool validatedUsing(IEnumerable<System.Reflection.Assembly> assemblies) {
      if (DatabaseSettings.UserDatabase.IsNew || isNewUserDatabase)
        return false;

      assureDatabasePropertyTable();
      foreach (var assembly in assemblies) {
        var version           = new AssemblyInformation(assembly).VersionFull ?? "";
        var command           = "select [Value] from [DatabaseProperty] where [Key]='" + assembly.GetName().Name?.Replace("'", "''") + "'";
        var property          = Database.Fetch1Row(DatabaseSettings.UserDatabase.ConnectionString(), command);
        if (property == null)
          return false;

        // as string turns a null or non-string Value into null, which never equals the version
        // string, even when that is empty.
        var propertyValue     = property["Value"] as string;
        if (!Equals(version, propertyValue))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Core user database path: property table, then tables and columns, then the current user,
    /// then pending model migrations.
    /// </summary>
    static void checkCoreAsUserDatabase() {
      assureDatabasePropertyTable();
      assureAllTablesAndColumns();
      assureCurrentUser();
      runModelMigrations();
    }

    /// <summary>
    /// For a new database the init script replaces all the assure steps, and only the current user
    /// is added.
    /// </summary>
    static void checkModelAsUserDatabase() {
      if (DatabaseSettings.UserDatabase.IsNew || isNewUserDatabase) {
        initNewModelDatabase();
        assureCurrentUser();
        return;
      }

      // Tables and columns for model data are assured before assureModelData copies rows into
      // them. The built-in entities and the current user follow, and migrations run last.
      assureDatabasePropertyTable();
      assureAllTablesAndColumns();
      assureAllTablesAndColumnsForModelData();
      assureModelData();
      assureUserPrivilegeEntities();
      assureDataMigrationTaskEntities();
      assureCurrentUser();
      runModelMigrations();
    }

    /// <summary>
    /// Uses the archive's init script when there is one, otherwise the embedded resource. GO is a
    /// batch separator for SQL tools rather than a server statement, so ";\r\nGO\r\n" (with Windows
    /// line endings) becomes ";\r\n" and the script runs as one command. A GO line not preceded by
    /// ";" is left as it is.
    /// </summary>
    static void initNewModelDatabase() {
      var sql = (ArchiveHelper.GetInitModelScript() ?? Properties.Resources.initModelDatabase).Replace(";" + Environment.NewLine + "GO" + Environment.NewLine, ";" + Environment.NewLine);
      Database.ExecuteNonQuery(DatabaseSettings.UserDatabase.ConnectionString(), sql, "init model database");
    }

    /// <summary>
    /// First converts old execution rows to Loid references so the pending-task query can match
    /// them. It then runs each pending task in SortKey order with a 1-based counter; with three
    /// tasks, the forms get 1, 2 and 3 of 3.
    /// </summary>
    static void runModelMigrations() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      migrateMigrationTaskExecutions();
      var migrationTasks = getNewMigrationTasks();
      if (migrationTasks == null || !migrationTasks.Any())
        return;

      var tasksMaxCount = migrationTasks.Count;
      var taskCount = 1;
      foreach (var migrationTask in migrationTasks)
        runMigration(taskCount++, tasksMaxCount, migrationTask);
    }

    /// <summary>
    /// Unless the database is new or RunAll was chosen earlier, a MigrationForm asks before each
    /// task, and any result other than OK ends the process with Environment.Exit(0).
    /// </summary>
    static void runMigration(int taskCount, int tasksMaxCount, MigrationTask migrationTask) {
      var migrationForm = new MigrationForm {
        TaskCount       = taskCount,
        TasksMaxCount   = tasksMaxCount,
        MigrationTask   = migrationTask
      };
      if (!DatabaseSettings.UserDatabase.IsNew && !runAllDataMigrationTasks && migrationForm.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
        Environment.Exit(0);
        return;
      }

      runAllDataMigrationTasks |= migrationForm.RunAll;
      // The execution row is written with only a start time before the task runs. If the run
      // fails, the row keeps a null ExecutionFinishedOn, and getNewMigrationTasks still treats the
      // task as pending.
      var migrationTaskExecution = MigrationTaskExecution.NewObject();
      migrationTaskExecution.MigrationTaskRef = migrationTask;
      migrationTaskExecution.ExecutionStartedOn = DateTime.Now;
      migrationTaskExecution.WriteToDatabase();

      currentMigrationTask = migrationTask;
      // The method group resolves to the runDataMigration overload that takes a BackgroundWorker.
      // That overload runs whatever currentMigrationTask holds, so this also works for model
      // migration tasks.
      using (var progressForm = new ProgressForm(null, runDataMigration)) {
        // On a non-OK result the failure is logged and rethrown with the task in the message,
        // which aborts the rest of validation.
        if (progressForm.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
          var exception = progressForm.Exception;
          var message = $"failed to run migration task \"{migrationTask}\"";
          Serilog.Log.Error(exception, message);
          throw new Exception(message, exception);
        }
      }

      // The finish time is set only after the progress dialog returned OK, which marks the task as
      // done for future starts.
      migrationTaskExecution.ExecutionFinishedOn = DateTime.Now;
      migrationTaskExecution.WriteToDatabase();
    }

    /// <summary>
    /// Same flow as runModelMigrations, using the data migration tables and entities.
    /// </summary>
    static void runDataMigrations() {
      migrateDataMigrationTaskExecutions();
      var dataMigrationTasks = getNewDataMigrationTasks();
      if (dataMigrationTasks == null || !dataMigrationTasks.Any())
        return;

      var tasksMaxCount = dataMigrationTasks.Count;
      var taskCount = 1;
      foreach (var dataMigrationTask in dataMigrationTasks)
        runDataMigration(taskCount++, tasksMaxCount, dataMigrationTask);
    }

    /// <summary>
    /// Unlike runMigration, this does not bypass the dialog for a new database; only the RunAll
    /// choice skips it.
    /// </summary>
    static void runDataMigration(int taskCount, int tasksMaxCount, DataMigrationTask dataMigrationTask) {
      var migrationForm = new MigrationForm {
        TaskCount = taskCount,
        TasksMaxCount = tasksMaxCount,
        MigrationTask = dataMigrationTask
      };
      if (!runAllDataMigrationTasks && migrationForm.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
        Environment.Exit(0);
        return;
      }

      runAllDataMigrationTasks |= migrationForm.RunAll;
      var dataMigrationTaskExecution = DataMigrationTaskExecution.NewObject();
      dataMigrationTaskExecution.DataMigrationTaskRef = dataMigrationTask;
      dataMigrationTaskExecution.ExecutionStartedOn = DateTime.Now;
      dataMigrationTaskExecution.WriteToDatabase();

      currentMigrationTask = dataMigrationTask;
      using (var progressForm = new ProgressForm(null, runDataMigration)) {
        if (progressForm.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
          var exception = progressForm.Exception;
          var message = $"failed to run data migration task \"{dataMigrationTask}\"";
          Serilog.Log.Error(exception, message);
          throw new Exception(message, exception);
        }
      }

      dataMigrationTaskExecution.ExecutionFinishedOn = DateTime.Now;
      dataMigrationTaskExecution.WriteToDatabase();
    }

    /// <summary>
    /// Progress callback for ProgressForm: reports 0 with the task name, then runs the task held in
    /// the shared field.
    /// </summary>
    static void runDataMigration(BackgroundWorker worker) {
      worker.ReportProgress(0, currentMigrationTask.Name);
      currentMigrationTask.Run();
    }

    /// <summary>
    /// Moves old executions that point to their task by Id onto the Loid reference and clears the
    /// Id. For example, a row with MigrationTask 7 and no ref gets the Loid of task 7. Rows that
    /// already have a ref, or whose Id matches no task, are left unchanged, and every error is
    /// swallowed.
    /// </summary>
    static void migrateMigrationTaskExecutions() {
      try {
        var migrationTaskEntityName = Objects.Names.Entities.MigrationTask;
        var migrationTaskExecutionEntityName = Objects.Names.Entities.MigrationTaskExecution;
        var refAttributeName = Objects.Names.Attributes.MigrationTaskExecution.MigrationTaskRef;
        var idAttributeName = Objects.Names.Attributes.MigrationTaskExecution.MigrationTask;
        Database.ExecuteNonQuery("update mte set mte." + refAttributeName + "=mt.Loid, mte." + idAttributeName + "=null from " + migrationTaskExecutionEntityName + " mte inner join " + migrationTaskEntityName + " mt on mt.Id=mte." + idAttributeName + " where mte." + idAttributeName + " is not null and mte." + refAttributeName + " is null");
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Same Id-to-Loid conversion for data migration task executions, again swallowing every error.
    /// </summary>
    static void migrateDataMigrationTaskExecutions() {
      try {
        var dataMigrationTaskEntityName = Objects.Names.Entities.DataMigrationTask;
        var dataMigrationTaskExecutionEntityName = Objects.Names.Entities.DataMigrationTaskExecution;
        var refAttributeName = Objects.Names.Attributes.DataMigrationTaskExecution.DataMigrationTaskRef;
        var idAttributeName = Objects.Names.Attributes.DataMigrationTaskExecution.DataMigrationTask;
        Database.ExecuteNonQuery("update dmte set dmte." + refAttributeName + "=dmt.Loid, dmte." + idAttributeName + "=null from " + dataMigrationTaskExecutionEntityName + " dmte inner join " + dataMigrationTaskEntityName + " dmt on dmt.Id=dmte." + idAttributeName + " where dmte." + idAttributeName + " is not null and dmte." + refAttributeName + " is null");
      } catch (Exception) {
      }
    }

    /// <summary>
    /// A task is pending when none of its executions has a finish time. SQLite additionally keeps
    /// only tasks created after the database file timestamp, or after now when that is unknown,
    /// compared as text in yyyy-MM-dd HH:mm:ss form. Results are ordered by SortKey, which sets the
    /// run order.
    /// </summary>
    static IList<MigrationTask> getNewMigrationTasks() {
      var settings = DatabaseSettings.UserDatabase;
      var fileTimestamp = settings.FileTimestamp ?? DateTime.Now;
      var sql = settings.IsSqlite
        ? "select mt.* from MigrationTask mt " + $"where mt.CreatedOn>'{fileTimestamp:yyyy-MM-dd} {fileTimestamp:HH:mm:ss}' "
                + "and mt.Loid not in (select mt2.Loid from MigrationTask mt2 inner join MigrationTaskExecution mte on mte.MigrationTaskRef=mt2.Loid where mte.ExecutionFinishedOn is not null) order by mt.SortKey"
        : "select mt.* from MigrationTask mt where mt.Loid not in (select mt2.Loid from MigrationTask mt2 inner join MigrationTaskExecution mte on mte.MigrationTaskRef=mt2.Loid where mte.ExecutionFinishedOn is not null) order by mt.SortKey";
      return Object.ObjectsUsingSql<MigrationTask>(sql, settings);
    }

    /// <summary>
    /// Same selection as getNewMigrationTasks for data migration tasks and their executions.
    /// </summary>
    static IList<DataMigrationTask> getNewDataMigrationTasks() {
      var settings = DatabaseSettings.UserDatabase;
      var fileTimestamp = settings.FileTimestamp ?? DateTime.Now;
      var sql = settings.IsSqlite
        ? "select mt.* from DataMigrationTask mt " + $"where mt.CreatedOn>'{fileTimestamp:yyyy-MM-dd} {fileTimestamp:HH:mm:ss}' "
                + "and mt.Loid not in (select mt2.Loid from DataMigrationTask mt2 inner join DataMigrationTaskExecution mte on mte.DataMigrationTaskRef=mt2.Loid where mte.ExecutionFinishedOn is not null) order by mt.SortKey"
        : "select mt.* from DataMigrationTask mt where mt.Loid not in (select mt2.Loid from DataMigrationTask mt2 inner join DataMigrationTaskExecution mte on mte.DataMigrationTaskRef=mt2.Loid where mte.ExecutionFinishedOn is not null) order by mt.SortKey";
      return Object.ObjectsUsingSql<DataMigrationTask>(sql, settings);
    }

    /// <summary>
    /// Data database path: property table, File table, tables and columns, current user and model
    /// data come before data migrations. The table and column pass is repeated after the migrations
    /// when ReassureAllTablesAndColumns is set.
    /// </summary>
    static void checkDataAsUserDatabase() {
      assureDatabasePropertyTable();
      assureTableFile();
      assureAllTablesAndColumns();
      assureCurrentUser();
      assureModelData();
      runDataMigrations();
      if (RuntimeSettings.ReassureAllTablesAndColumns)
        assureAllTablesAndColumns();
    }

    /// <summary>
    /// SQLite has no server database to create, so it is skipped. For SQL Server, db_id run on the
    /// master connection returns null for an unknown name, and then the database is created.
    /// </summary>
    static void assureDatabase() {
      var settings = DatabaseSettings.UserDatabase;
      if (settings.IsSqlite)
        return;

      var databaseName = settings.Name;
      var sql = "select db_id('" + databaseName?.Replace("'", "''") + "')";
      var databaseExists = Database.ExecuteScalarInt(DatabaseSettings.UserMasterConnectionString(), sql, "db_id") != null;
      if (databaseExists) {
        isNewUserDatabase = false;
        return;
      }

      isNewUserDatabase = true;
      // Inside brackets a ] is doubled, so a name a]b becomes [a]]b].
      sql = "create database [" + databaseName?.Replace("]", "]]") + "]";
      Database.ExecuteNonQuery(DatabaseSettings.UserMasterConnectionString(), sql, "create database");
    }

    /// <summary>
    /// Creates each entity only if its TechnicalName is missing in the user database. The task
    /// entity comes first because the execution entity looks it up for its reference attribute. The
    /// SQL then sets the task's Description widget to LabelOnTop=1 and Rows=4.
    /// </summary>
    static void assureDataMigrationTaskEntities() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      if (dataMigrationTaskEntity() == null) {
        var entity = addEntityDataMigrationTask();
        entity.AssureUsable();
        entity.WriteToDatabase();
        Database.ExecuteNonQuery("update fvw set fvw.LabelOnTop=1, fvw.Rows=4 from FormViewWidget fvw inner join Attribute a on a.Id=fvw.Attribute inner join Entity e on e.Id=a.Entity where e.TechnicalName='DataMigrationTask' and a.TechnicalName='Description'");
      }

      if (dataMigrationTaskExecutionEntity() == null) {
        var entity = addEntityDataMigrationTaskExecution();
        entity.AssureUsable();
        entity.WriteToDatabase();
      }
    }

    /// <summary>
    /// Does nothing when all three entities exist. Otherwise any existing ones are deleted and all
    /// three are rebuilt together. The entities are created first, then the cross references, then
    /// refresh, AssureUsable and widget tweaks, and the user entity is written last.
    /// </summary>
    static void assureUserPrivilegeEntities() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      var privilege     = privilegeEntity();
      var user          = userEntity();
      var userPrivilege = userPrivilegeEntity();

      if (privilege != null && user != null && userPrivilege != null)
        return;

      cleanUpUserPrivilegeEntities();

      privilege           = addEntityPrivilege();
      user                = addEntityUser();
      userPrivilege       = addEntityUserPrivilege();
      userPrivilege.addUserPrivilegeAttributes(user, privilege);
      user.addUserAttributes(userPrivilege);
      userPrivilege.Refresh();
      user.Refresh();
      privilege.AssureUsable();
      user.AssureUsable();
      user.customizePasswordWidgets();
      user.customizePrivilegesWidget(userPrivilege);

      user.CreateInheritedBooleanAttribute("Versteckt", "Hidden");
      user.WriteToDatabase();
    }

    /// <summary>
    /// The null-conditional calls delete only the entities that exist, in the order privilege,
    /// user-privilege, user.
    /// </summary>
    static void cleanUpUserPrivilegeEntities() {
      privilegeEntity()?.DeleteInDatabase();
      userPrivilegeEntity()?.DeleteInDatabase();
      userEntity()?.DeleteInDatabase();
    }

    /// <summary>
    /// The table name is checked case-insensitively against the cached list of existing tables.
    /// </summary>
    static void assureTableFile() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      if (BootstrapEntity.GetExistingTablesCache(DatabaseSettings.UserDatabase).ContainsIgnoreCase("File"))
        return;

      Serilog.Log.Debug("bootstrapping: creating database table for file");
      createFileTable(DatabaseSettings.UserDatabase);
    }

    /// <summary>
    /// An existing user gets names from the domain only while it is not yet set up. When there is
    /// no current user, one is created for the Windows user name.
    /// </summary>
    static void assureCurrentUser() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      var user = Object.CurrentUser();
      if (user != null) {
        if (!user.IsSetup())
          updateCurrentUser(user);
        return;
      }

      Serilog.Log.Debug("bootstrapping: creating new user " + UserEnvironment.CurrentUserName());
      createCurrentUser();
    }

    /// <summary>
    /// Definitions come from the model database and are applied to the user database. All tables
    /// are assured before any column so that every column has its table. The table cache is reset
    /// afterwards, and the duration is logged in finally even on failure.
    /// </summary>
    static void assureAllTablesAndColumns() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      var start = DateTime.Now;
      try {
        var settings   = DatabaseSettings.ModelDatabase;
        var entities   = Objects.Bootstrap.Bootstrapper.GetEntities(settings);
        var attributes = Objects.Bootstrap.Bootstrapper.GetAttributes(settings);

        var userDatabaseSettings = DatabaseSettings.UserDatabase;
        foreach (var entity in entities) {
          var task = "assure table: " + entity.TechnicalName;
          backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), task);
          entity.AssureDatabaseTable(userDatabaseSettings);
        }

        foreach (var attribute in attributes) {
          var task = "assure column: " + attribute.TableName + "." + attribute.TechnicalName;
          backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), task);
          attribute.AssureDatabaseColumn(userDatabaseSettings);
        }

        BootstrapEntity.ResetExistingTables();
      } finally {
        Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    /// <summary>
    /// Same table and column pass, but with definitions read from the user database itself, using
    /// the extra true argument.
    /// </summary>
    static void assureAllTablesAndColumnsForModelData() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      var start = DateTime.Now;
      try {
        var settings = DatabaseSettings.UserDatabase;
        var entities = Objects.Bootstrap.Bootstrapper.GetEntities(settings, true);
        var attributes = Objects.Bootstrap.Bootstrapper.GetAttributes(settings, true);
        foreach (var entity in entities) {
          var task = "assure table: " + entity.TechnicalName;
          backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), task);
          entity.AssureDatabaseTable(settings);
        }

        foreach (var attribute in attributes) {
          var task = "assure column: " + attribute.TableName + "." + attribute.TechnicalName;
          backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), task);
          attribute.AssureDatabaseColumn(settings);
        }

        BootstrapEntity.ResetExistingTables();
      } finally {
        Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      } 
    }

    /// <summary>
    /// For each entity returned for the model database with both flags set, copies model data only
    /// when modelDataUpdateRequired reports a difference. An empty or null list returns early, and
    /// the duration is still logged.
    /// </summary>
    static void assureModelData() {
      backgroundWorker?.ReportProgress(IntegerExtension.PercentageFrom(step, maxSteps), MethodBase.GetCurrentMethod()?.Name.Humanize());
      var start = DateTime.Now;
      try {
        var entities = Objects.Bootstrap.Bootstrapper.GetEntities(DatabaseSettings.ModelDatabase, true, true);
        if (entities == null || !entities.Any())
          return;

        foreach (var entity in entities) {
          if (modelDataUpdateRequired(DatabaseSettings.ModelDatabase, DatabaseSettings.UserDatabase, entity.DatabaseTableName))
            assureAllModelData(DatabaseSettings.ModelDatabase, DatabaseSettings.UserDatabase, entity);
        }
      } finally {
        Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    /// <summary>
    /// For SQLite the DDL is built inline, with primary key columns chosen by
    /// getPrimaryKeyColumnsForSqlite. For SQL Server a resource script is picked by
    /// LoidAsPrimaryKey and its GO lines are removed. The cache is reset afterwards so the new File
    /// table becomes visible.
    /// </summary>
    static void createFileTable(DatabaseSettings settings) {
      if (settings.IsSqlite) {
        var sql = "create table [File] ("
                   + getPrimaryKeyColumnsForSqlite(settings)
                   + "[CreatedOn] datetime default (current_timestamp) not null, [UpdatedOn] datetime default (current_timestamp) not null, [SortKey] int null, [Name] nvarchar(4000) null collate nocase, [Extension] nvarchar(4000) null collate nocase, [Size] nvarchar(4000) null collate nocase, [Fullname] nvarchar(4000) null collate nocase, [Content] image null)";
        Database.ExecuteNonQuery(settings.ConnectionString(), sql, "sql initFile");
      } else {
        var sql = settings.LoidAsPrimaryKey ? Properties.Resources.initFileByLoid : Properties.Resources.initFileById;
        sql = sql.Replace(Environment.NewLine + "GO" + Environment.NewLine, ";" + Environment.NewLine);
        Database.ExecuteNonQuery(settings.ConnectionString(), sql, "script initFile");
      }

      BootstrapEntity.ResetExistingTables();
    }

    /// <summary>
    /// Returns the leading column definitions, each ending in ", " so the fixed columns can follow
    /// directly. In Loid mode only a non-null Loid column is added.
    /// </summary>
    static string getPrimaryKeyColumnsForSqlite(DatabaseSettings settings) {
      return settings.LoidAsPrimaryKey
        ? "[Loid] uniqueidentifier not null, "
        : "[Id] integer primary key autoincrement not null, [Loid] uniqueidentifier not null, ";
    }

    /// <summary>
    /// The user row is written before updateCurrentUser so it exists even if the domain lookup
    /// fails. If this is the only user, it is then marked Hidden; a second user created later stays
    /// visible.
    /// </summary>
    static void createCurrentUser() {
      var user = Object.NewObject<User>(DatabaseSettings.UserDatabase);
      user.UserName = UserEnvironment.CurrentUserName();
      user.WriteToDatabase();
      updateCurrentUser(user);

      if (User.AllObjects().Count > 1)
        return;

      user.Hidden = true;
      user.WriteToDatabase();
    }

    /// <summary>
    /// Sets the principal policy so Thread.CurrentPrincipal is a WindowsPrincipal, then looks that
    /// identity up in the domain and copies given name and surname. Every error, including a
    /// machine that is not in a domain, is swallowed and leaves the user unchanged.
    /// </summary>
    static void updateCurrentUser(User user) {
      try {
        AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
        var principal = Thread.CurrentPrincipal as System.Security.Principal.WindowsPrincipal;
        if (principal == null)
          return;

        using (var context = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain)) {
          var userPrincipal = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(context, principal.Identity.Name);
          if (userPrincipal == null)
            return;

          user.FirstName = userPrincipal.GivenName;
          user.LastName = userPrincipal.Surname;
        }

        user.WriteToDatabase();
      } catch (Exception) {
      }
    }

    /// <summary>
    /// An empty table name means no update. Otherwise Loid and UpdatedOn are read from the same
    /// table in both databases, and an update is needed unless every source row is present in the
    /// target.
    /// </summary>
    static bool modelDataUpdateRequired(DatabaseSettings sourceSettings, DatabaseSettings targetSettings, string tableName) {
      if (string.IsNullOrEmpty(tableName))
        return false;

      var sql = "select x.Loid, x.UpdatedOn from " + tableName + " x";
      var sourceData = Database.FetchAllRows(sourceSettings.ConnectionString(), sql);
      var targetData = Database.FetchAllRows(targetSettings.ConnectionString(), sql);
      return !isSubsetOf(sourceData, targetData);
    }

    /// <summary>
    /// Both null, or only source null, counts as a subset; a null target does not. More source rows
    /// than target rows fails at once. Extra target rows are allowed, and each source row needs a
    /// target row with equal Loid and the same UpdatedOn to the second.
    /// </summary>
    static bool isSubsetOf(IList<IDictionary<string, object>> sourceRows, IList<IDictionary<string, object>> targetRows) {
      if (sourceRows == null && targetRows == null)
        return true;

      if (sourceRows == null)
        return true;

      if (targetRows == null)
        return false;

      if (sourceRows.Count > targetRows.Count)
        return false;

      foreach (var sourceRow in sourceRows) {
        var sourceLoid = sourceRow["Loid"];
        var sourceUpdatedOn = sourceRow["UpdatedOn"];
        var targetRow = targetRows.FirstOrDefault(x => x["Loid"].Equals(sourceLoid)
                                                    && sameDateTime(sourceUpdatedOn, x["UpdatedOn"]));
        if (targetRow == null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Returns false unless both values are DateTime. The comparison uses text to whole seconds,
    /// which cuts off fractions: 12:00:00.999 and 12:00:00.001 are equal, while 12:00:00.999 and
    /// 12:00:01.000 are not.
    /// </summary>
    static bool sameDateTime(object first, object second) {
      DateTime one;
      if (first is DateTime time)
        one = time;
      else
        return false;

      DateTime other;
      if (second is DateTime dateTime)
        other = dateTime;
      else 
        return false;

      return Equals(one.ToString("yyyy-MM-dd HH:mm:ss"), other.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    /// <summary>
    /// Strict two-way comparison: counts must match, and every row must have a partner with equal
    /// Loid and exactly equal UpdatedOn in both directions. Only two nulls compare equal.
    /// </summary>
    static bool equals(IList<IDictionary<string, object>> sourceRows, IList<IDictionary<string, object>> targetRows) {
      if (sourceRows == null && targetRows == null)
        return true;

      if (sourceRows == null)
        return false;

      if (targetRows == null)
        return false;

      if (sourceRows.Count != targetRows.Count)
        return false;

      foreach (var sourceRow in sourceRows) {
        var sourceLoid = sourceRow["Loid"];
        var sourceUpdatedOn = sourceRow["UpdatedOn"];
        var targetRow = targetRows.FirstOrDefault(x => x["Loid"].Equals(sourceLoid) && x["UpdatedOn"].Equals(sourceUpdatedOn));
        if (targetRow == null)
          return false;
      }

      foreach (var targetRow in targetRows) {
        var targetLoid = targetRow["Loid"];
        var targetUpdatedOn = targetRow["UpdatedOn"];
        var sourceRow = sourceRows.FirstOrDefault(x => x["Loid"].Equals(targetLoid) && x["UpdatedOn"].Equals(targetUpdatedOn));
        if (sourceRow == null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// SQLite has no truncate table, so it uses delete; SQL Server uses truncate. The table name is
    /// bracketed.
    /// </summary>
    static void deleteAllModelData(DatabaseSettings settings, string entityName) {
      var sql = settings.IsSqlite
        ? "delete from [" + entityName + "]"
        : "truncate table [" + entityName + "]";
      Database.ExecuteNonQuery(settings.ConnectionString(), sql, "truncate model data table " + entityName);
    }

    /// <summary>
    /// When both sides are SQL Server it uses the set-based path. Otherwise it loads every source
    /// object through the type's static AllObjects method. For each object it deletes the target
    /// row by Loid or Id, depending on RuntimeSettings, and inserts a copy with the source
    /// UpdatedOn, so a later modelDataUpdateRequired finds matching timestamps.
    /// </summary>
    static void assureAllModelData(DatabaseSettings sourceSettings, DatabaseSettings targetSettings, BootstrapEntity entity) {
      if (sourceSettings.IsSqlServer && targetSettings.IsSqlServer) {
        assureAllModelDataSqlServer2SqlServer(sourceSettings, targetSettings, entity);
        return;
      }

      var tableName = entity?.DatabaseTableName;
      var entityName = entity?.TechnicalName;
      if (string.IsNullOrEmpty(tableName))
        return;

      var objects = InvokeStaticMethod(entityName.CodeType(sourceSettings.NameWithoutSuffix), "AllObjects", sourceSettings) as System.Collections.IList;
      if (objects == null || objects.Count == 0)
        return;

      foreach (var item in objects) {
        var sourceObject = item as Object;
        if (sourceObject == null)
          continue;

        var deleteQuery = RuntimeSettings.LoidAsPrimaryKey
          ? $"delete from {tableName} where Loid='{sourceObject.Loid}'"
          : $"delete from {tableName} where Id={sourceObject.Id}";
        Database.ExecuteNonQuery(targetSettings.ConnectionString(), deleteQuery, "delete model data row");
        var instance = Activator.CreateInstance(entityName.CodeType(sourceSettings.Name)) as Object;
        if (instance != null) {
          instance.DbSettings = targetSettings;
          instance.CopyValuesFrom(sourceObject);
          instance.UpdatedOn = sourceObject.UpdatedOn;
          instance.ForceCoreInsertIntoDatabase(targetSettings);
        }
      }
    }

    /// <summary>
    /// Same object-by-object copy as assureAllModelData, but without deleting target rows first and
    /// without carrying over UpdatedOn.
    /// </summary>
    static void copyAllModelData(DatabaseSettings sourceSettings, DatabaseSettings targetSettings, BootstrapEntity entity) {
      if (sourceSettings.IsSqlServer && targetSettings.IsSqlServer) {
        copyAllModelDataSqlServer2SqlServer(sourceSettings, targetSettings, entity);
        return;
      }

      var tableName = entity?.DatabaseTableName;
      var entityName = entity?.TechnicalName;
      if (string.IsNullOrEmpty(tableName))
        return;

      var objects = InvokeStaticMethod(entityName.CodeType(sourceSettings.NameWithoutSuffix), "AllObjects", sourceSettings) as System.Collections.IList;
      if (objects == null || objects.Count == 0)
        return;

      foreach (var item in objects) {
        var sourceObject = item as Object;
        if (sourceObject == null)
          continue;

        var instance = Activator.CreateInstance(entityName.CodeType(sourceSettings.Name)) as Object;
        if (instance != null) {
          instance.DbSettings = targetSettings;
          instance.CopyValuesFrom(sourceObject);
          instance.ForceCoreInsertIntoDatabase(targetSettings);
        }
      }
    }

    /// <summary>
    /// The column list comes from the entity type's static ColumnNames. The model table is named
    /// through the source database, so both databases must be reachable from the target connection:
    /// dbo.Foo becomes [Model].[dbo].[Foo], and Foo becomes [Model].dbo.[Foo]. Rows with matching
    /// Id are deleted first, and identity_insert allows the explicit Id values to be inserted.
    /// </summary>
    static void assureAllModelDataSqlServer2SqlServer(DatabaseSettings sourceSettings, DatabaseSettings targetSettings, BootstrapEntity entity) {
      var targetConnectionString = targetSettings.ConnectionString();
      var tableName = entity?.DatabaseTableName;
      var entityName = entity?.TechnicalName;
      if (string.IsNullOrEmpty(tableName))
        return;

      var columnNames = (GetStaticStringProperty(entityName.CodeType(sourceSettings.Name), "ColumnNames") as string[]).ToCommaSeparatedString();
      var modelTableName = tableName.Contains(".")
        ? "[" + sourceSettings.Name + "].[" + tableName.Replace(".", "].[") + "]"
        : "[" + sourceSettings.Name + "].dbo.[" + tableName + "]";
      var deleteQuery = "delete from [" + tableName + "] where Id in (select Id from " + modelTableName + ")";
      Database.ExecuteNonQuery(targetConnectionString, deleteQuery, "delete model data " + tableName);
      var insertQuery = "set identity_insert [" + tableName + "] on;" + Environment.NewLine
                      + "insert into [" + tableName + "] (" + columnNames + ") select " + columnNames + " from " + modelTableName + ";" + Environment.NewLine
                      + "set identity_insert [" + tableName + "] off";
      Database.ExecuteNonQuery(targetConnectionString, insertQuery, "insert model data " + tableName);
    }

    /// <summary>
    /// Same cross-database insert as assureAllModelDataSqlServer2SqlServer, but without deleting
    /// matching rows first.
    /// </summary>
    static void copyAllModelDataSqlServer2SqlServer(DatabaseSettings sourceSettings, DatabaseSettings targetSettings, BootstrapEntity entity) {
      var tableName = entity?.DatabaseTableName;
      var entityName = entity?.TechnicalName;
      if (string.IsNullOrEmpty(tableName))
        return;

      var columnNames = (GetStaticStringProperty(entityName.CodeType(sourceSettings.Name), "ColumnNames") as string[]).ToCommaSeparatedString();
      var modelTableName = tableName.Contains(".")
        ? "[" + sourceSettings.Name + "].[" + tableName.Replace(".", "].[") + "]"
        : "[" + sourceSettings.Name + "].dbo.[" + tableName + "]";
      var insertQuery = "set identity_insert [" + tableName + "] on;" + Environment.NewLine
                      + "insert into [" + tableName + "] (" + columnNames + ") select " + columnNames + " from " + modelTableName + ";" + Environment.NewLine
                      + "set identity_insert [" + tableName + "] off";
      Database.ExecuteNonQuery(targetSettings.ConnectionString(), insertQuery, "truncate model data table " + tableName);
    }

    /// <summary>
    /// This lookup and the four after it find an Entity row in the user database by TechnicalName.
    /// They return null when it is missing, which their callers use as an existence check.
    /// </summary>
    static Entity dataMigrationTaskEntity() {
      return Object.ObjectByValue<Entity>(Database.ToSqlEqualCondition("TechnicalName", "DataMigrationTask", DatabaseSettings.UserDatabase), DatabaseSettings.UserDatabase);
    }

    static Entity dataMigrationTaskExecutionEntity() {
      return Object.ObjectByValue<Entity>(Database.ToSqlEqualCondition("TechnicalName", "DataMigrationTaskExecution", DatabaseSettings.UserDatabase), DatabaseSettings.UserDatabase);
    }

    static Entity privilegeEntity() {
      return Object.ObjectByValue<Entity>(Database.ToSqlEqualCondition("TechnicalName", "Privilege", DatabaseSettings.UserDatabase), DatabaseSettings.UserDatabase);
    }

    static Entity userPrivilegeEntity() {
      return Object.ObjectByValue<Entity>(Database.ToSqlEqualCondition("TechnicalName", "UserPrivilege", DatabaseSettings.UserDatabase), DatabaseSettings.UserDatabase);
    }

    static Entity userEntity() {
      return Object.ObjectByValue<Entity>(Database.ToSqlEqualCondition("TechnicalName", "User", DatabaseSettings.UserDatabase), DatabaseSettings.UserDatabase);
    }

    /// <summary>
    /// The entity is written before its attributes are created, and written again once the Name
    /// attribute is set as identifying. Labels use the first text when UserIsCore and the second
    /// otherwise. It is hidden and marked as model data that is copied.
    /// </summary>
    static Entity addEntityDataMigrationTask() {
      var entity          = Object.NewObject<Entity>();
      var isCore          = DatabaseSettings.UserIsCore;
      entity.Name         = isCore ? "data migration task" : "Datenmigrationsaufgabe";
      entity.NameForPlural= isCore ? "data migration tasks" : "Datenmigrationsaufgaben";
      entity.TechnicalName= "DataMigrationTask";
      entity.SuperClass   = "de.ixvivia.Charis.Objects.Objects.DataMigrationTask";
      entity.Hidden       = true;
      entity.ModelData    = true;
      entity.CopyModelData= true;
      entity.WriteToDatabase();

      var identifierAttribute = entity.CreateStringAttribute(isCore ? "name" : "Bezeichnung", "Name", true);
      entity.IdentifyingAttribute = identifierAttribute;
      entity.WriteToDatabase();
      entity.CreateStringAttribute(isCore ? "technical name" : "Technischer Name", "TechnicalName", true);
      entity.CreateStringAttribute(isCore ? "class name" : "Klassenname", "ClassName", true);
      entity.CreateStringAttribute(isCore ? "description" : "Beschreibung", "Description", true);
      return entity;
    }

    /// <summary>
    /// Needs the DataMigrationTask entity to exist already, because it is looked up here as the
    /// target of the reference attribute.
    /// </summary>
    static Entity addEntityDataMigrationTaskExecution() {
      var dataMigrationTask = dataMigrationTaskEntity();
      var entity            = Object.NewObject<Entity>();
      var isCore            = DatabaseSettings.UserIsCore;
      entity.Name           = isCore ? "data migration task execution" : "Datenmigrationsaufgabenausführung";
      entity.NameForPlural  = isCore ? "data migration task executions" : "Datenmigrationsaufgabenausführungen";
      entity.TechnicalName  = "DataMigrationTaskExecution";
      entity.SuperClass     = "de.ixvivia.Charis.Objects.Objects.DataMigrationTaskExecution";
      entity.Hidden         = true;
      entity.WriteToDatabase();

      entity.CreateReferenceByIdAttribute(isCore ? "data migration task" : "Datenmigrationsaufgabe", "DataMigrationTask", dataMigrationTask, 1, false, true);
      entity.CreateInstantAttribute(isCore ? "execution started on" : "Ausführung gestartet um", "ExecutionStartedOn", true);
      entity.CreateInstantAttribute(isCore ? "execution finished on" : "Ausführung beendet um", "ExecutionFinishedOn", true);
      return entity;
    }

    /// <summary>
    /// Like the data migration task entity: hidden, copied model data, with a Name attribute that
    /// becomes the identifying attribute after a second write.
    /// </summary>
    static Entity addEntityPrivilege() {
      var entity          = Object.NewObject<Entity>();
      var isCore          = DatabaseSettings.UserIsCore;
      entity.Name         = isCore ? "privilege" : "Berechtigung";
      entity.NameForPlural= isCore ? "privileges" : "Berechtigungen";
      entity.TechnicalName= "Privilege";
      entity.SuperClass   = "de.ixvivia.Charis.Objects.Objects.Privilege";
      entity.Comment      = isCore ? "a privilege in this solution" : "Eine Berechtigung in der Lösung";
      entity.Hidden       = true;
      entity.ModelData    = true;
      entity.CopyModelData= true;
      entity.WriteToDatabase();

      var identifierAttribute = entity.CreateStringAttribute(isCore ? "name" : "Bezeichnung", "Name", true);
      entity.IdentifyingAttribute = identifierAttribute;
      entity.WriteToDatabase();
      return entity;
    }

    /// <summary>
    /// No superclass and no attributes here. Its User and Privilege references are added by
    /// addUserPrivilegeAttributes once both target entities exist.
    /// </summary>
    static Entity addEntityUserPrivilege() {
      var entity          = Object.NewObject<Entity>();
      var isCore          = DatabaseSettings.UserIsCore;
      entity.Name         = isCore ? "user-privilege" : "BenutzerBerechtigung";
      entity.NameForPlural= isCore ? "user-privileges" : "BenutzerBerechtigungen";
      entity.TechnicalName= "UserPrivilege";
      entity.Comment      = isCore ? "a link between a user and a privilege" : "Eine Verknüpfung zwischen einem Benutzer und einer Berechtigung";
      entity.Hidden       = true;
      entity.ModelData    = false;
      entity.CopyModelData= false;
      entity.WriteToDatabase();
      return entity;
    }

    /// <summary>
    /// All attributes are inherited strings. Password is made transient and triggers code on
    /// change, and it is written again after those flags are set; hash and salt are stored
    /// attributes.
    /// </summary>
    static Entity addEntityUser() {
      var entity        = Object.NewObject<Entity>();
      var isCore        = DatabaseSettings.UserIsCore;
      entity.Name       = isCore ? "user" : "Benutzer";
      entity.NameForPlural = isCore ? "users" : "Benutzer";
      entity.TechnicalName = "User";
      entity.SuperClass = "de.ixvivia.Charis.Objects.Objects.User";
      entity.Comment    = isCore ? "a user of the solution" : "Ein Benutzer der Lösung";
      entity.Hidden     = true;
      entity.ModelData  = false;
      entity.CopyModelData = false;
      entity.WriteToDatabase();

      entity.CreateInheritedStringAttribute(isCore ? "first name" : "Vorname", "FirstName");
      entity.CreateInheritedStringAttribute(isCore ? "last name" : "Nachname", "LastName");
      entity.CreateInheritedStringAttribute(isCore ? "fullname" : "Vollständiger Name", "Fullname");
      entity.CreateInheritedStringAttribute(isCore ? "user name" : "Benutzername", "UserName");
      entity.CreateInheritedStringAttribute(isCore ? "comment" : "Bemerkung", "Comment");
      var passwordAttribute = entity.CreateInheritedStringAttribute(isCore ? "password" : "Passwort", "Password");
      passwordAttribute.Transient = true;
      passwordAttribute.RunCodeWhenChanged = true;
      passwordAttribute.WriteToDatabase();
      entity.CreateInheritedStringAttribute(isCore ? "password hash" : "Passwort-Hash", "PasswordHash");
      entity.CreateInheritedStringAttribute(isCore ? "password salt" : "Passwort-Salt", "PasswordSalt");
      return entity;
    }

    /// <summary>
    /// Gives the link entity two reference attributes, one to User and one to Privilege, both
    /// passing 1.
    /// </summary>
    static void addUserPrivilegeAttributes(this Entity userPrivilege, Entity user, Entity privilege) {
      var isCore = DatabaseSettings.UserIsCore;
      userPrivilege.CreateReferenceByIdAttribute(isCore ? "user" : "Benutzer", "User", user, 1);
      userPrivilege.CreateReferenceByIdAttribute(isCore ? "privilege" : "Berechtigung", "Privilege", privilege, 1);
    }

    /// <summary>
    /// Adds the Privileges reference from User to the link entity, marks it Inherited, and writes
    /// it again so the flag is stored.
    /// </summary>
    static void addUserAttributes(this Entity user, Entity userPrivilege) {
      var isCore = DatabaseSettings.UserIsCore;
      var attribute = user.CreateReferenceByIdAttribute(isCore ? "privileges" : "Berechtigungen", "Privileges", userPrivilege, null, true);
      attribute.Inherited = true;
      attribute.WriteToDatabase();
    }

    /// <summary>
    /// Works on the entity's first form view only. The salt widget becomes read-only with 2 rows
    /// and the hash widget read-only with 4 rows; any missing view or widget is simply skipped.
    /// </summary>
    static void customizePasswordWidgets(this Entity user) {
      if (user == null)
        return;

      user.Refresh();
      var formView = user.FormViews.FirstOrDefault();
      if (formView == null)
        return;

      formView.Refresh();
      var widget = formView.Widgets.FirstOrDefault(x => "PasswordSalt".Equals(x.Attribute?.TechnicalName));
      if (widget != null) {
        widget.Refresh();
        widget.ReadOnly = true;
        widget.Rows = 2;
        widget.WriteToDatabase();
      }

      widget = formView.Widgets.FirstOrDefault(x => "PasswordHash".Equals(x.Attribute?.TechnicalName));
      if (widget != null) {
        widget.Refresh();
        widget.ReadOnly = true;
        widget.Rows = 4;
        widget.WriteToDatabase();
      }
    }

    /// <summary>
    /// Finds the first form view's widget for the Privileges attribute and switches it to the
    /// CheckboxGroup widget type, targeting UserPrivilege.Privilege. It returns without changes
    /// when there is no form view or no such widget.
    /// </summary>
    static void customizePrivilegesWidget(this Entity user, Entity userPrivilege) {
      if (user == null)
        return;

      user.Refresh();
      var widgetAttribute = user.Attributes.FirstOrDefault(x => "Privileges".Equals(x.TechnicalName));
      var privilegeAttribute = userPrivilege.Attributes.FirstOrDefault(x => "Privilege".Equals(x.TechnicalName));
      var widgetType = WidgetType.AllObjects()?.FirstOrDefault(x => "CheckboxGroup".Equals(x.TechnicalName));
      var formView = user.FormViews.FirstOrDefault();
      if (formView == null)
        return;

      formView.Refresh();
      var widget = formView.Widgets.FirstOrDefault(x => Equals(widgetAttribute, x.Attribute));
      if (widget == null)
        return;

      widget.Refresh();
      widget.WidgetType = widgetType;
      widget.TargetAttribute = privilegeAttribute;
      widget.WriteToDatabase();
    }

    #endregion

  }

}
