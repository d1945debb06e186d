using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Attributes;

namespace de.ixvivia.Charis.Objects.Objects {
  public abstract class UserBase : Object<User> {
    public string UserName { get => Get<string>(); set => Set(value); }
    public string FirstName { get => Get<string>(); set => Set(value); }
    public string LastName { get => Get<string>(); set => Set(value); }
    public string Fullname { get => Get<string>(); set => Set(value); }
    public string Comment { get => Get<string>(); set => Set(value); }
    /// <summary>
    /// Not stored (RunCodeWhenChanged in the model): setting it gives the user a new random salt and the password's hash with it.
    /// </summary>
    [Transient] public string Password {
      get => Get<string>();
      set {
        Set(value);
        using (var hash = new System.Security.Cryptography.Rfc2898DeriveBytes(value, 16)) {
          PasswordSalt = Convert.ToBase64String(hash.Salt);
          PasswordHash = Convert.ToBase64String(hash.GetBytes(32));
        }
      }
    }
    public string PasswordHash { get => Get<string>(); set => Set(value); }
    public string PasswordSalt { get => Get<string>(); set => Set(value); }
    public bool? Hidden { get => Get<bool?>(); set => Set(value); }

    public IList<UserPrivilege> Privileges => Children<UserPrivilege>(nameof(UserPrivilege.User));
  }

  /// <summary>
  /// A user of the solution, with the entry points of the main window.
  /// </summary>
  public class User : UserBase {
    /// <summary>
    /// Set up means the names are known (from the directory or typed in).
    /// </summary>
    public bool IsSetup() => !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName);

    public IList<UserEntryPoint> GetUserEntryPoints() => entryPoints("([ModelData] is null or [ModelData]=0)");

    public IList<UserEntryPoint> GetModelDataEntryPoints() => entryPoints("[ModelData]=1");

    IList<UserEntryPoint> entryPoints(string condition) => ObjectsUsingSql<UserEntryPoint>($"select * from [UserEntryPoint] where ([User] is null or [User]=@p0) and {condition} order by [SortKey]", DbSettings, Id);
  }

  public class Privilege : Object<Privilege> {
    public string Name { get => Get<string>(); set => Set(value); }
  }

  public class UserPrivilege : Object<UserPrivilege> {
    public User User { get => Get<User>(); set => Set(value); }
    public Privilege Privilege { get => Get<Privilege>(); set => Set(value); }
  }

  /// <summary>
  /// A tile of the main window: it opens its form view on its starting object, and may show a quantity of that object as badge.
  /// </summary>
  public class UserEntryPoint : Object<UserEntryPoint> {
    Abstract.Object startingObject;
    int? quantity;

    public event VoidNullMethod QuantityAmended;

    public string Name { get => Get<string>(); set => Set(value); }
    public User User { get => Get<User>(); set => Set(value); }
    public FormView FormView { get => Get<FormView>(); set => Set(value); }
    public Guid? StartingObjectLoid { get => Get<Guid?>(); set => Set(value); }
    public Attribute QuantityAttribute { get => Get<Attribute>(); set => Set(value); }
    public int? ImageIndex { get => Get<int?>(); set => Set(value); }
    public File Image { get => Get<File>(); set => Set(value); }
    public bool? AutoStart { get => Get<bool?>(); set => Set(value); }
    public bool? ModelData { get => Get<bool?>(); set => Set(value); }

    public int? Quantity => quantity;

    /// <summary>
    /// The row of the form view's entity with StartingObjectLoid, or else its first row, created when there is none.
    /// </summary>
    public Abstract.Object StartingObject() {
      if (startingObject != null)
        return startingObject;
      var type = FormView?.Entity?.CodeType;
      if (type == null)
        return null;
      startingObject = StartingObjectLoid != null
        ? ObjectByLoid(type, StartingObjectLoid, DbSettings)
        : (Reflection.InvokeStaticMethod(type, nameof(AllObjects), DbSettings) as IList)?.Cast<Abstract.Object>().FirstOrDefault();
      if (startingObject == null && StartingObjectLoid == null) {
        startingObject = (Abstract.Object)Reflection.InvokeStaticMethod(type, nameof(NewObject), DbSettings);
        startingObject.WriteToDatabase();
      }
      return startingObject;
    }

    public void Activate() => FormView?.Show(StartingObject());

    /// <summary>
    /// Counts the quantity attribute's value of the starting object (a list, or a number) and raises QuantityAmended.
    /// </summary>
    public void ObjectAmended(object sender, EventArgs e) {
      var value = QuantityAttribute?.TechnicalName == null ? null : StartingObject()?.GetProperty(QuantityAttribute.TechnicalName);
      quantity = value is ICollection list ? list.Count : value == null ? (int?)null : Convert.ToInt32(value);
      QuantityAmended?.Invoke();
    }
  }

  /// <summary>
  /// A migration step: runs the Run() method of its class.
  /// </summary>
  public class MigrationTask : Object<MigrationTask> {
    public string Name { get => Get<string>(); set => Set(value); }
    public string TechnicalName { get => Get<string>(); set => Set(value); }
    public string ClassName { get => Get<string>(); set => Set(value); }
    public string Description { get => Get<string>(); set => Set(value); }

    public void Run(IObjectAdministration admin = null) {
      var type = string.IsNullOrEmpty(ClassName) ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ClassName)).FirstOrDefault(t => t != null);
      if (type == null)
        throw new Exception($"migration task {Name}: class \"{ClassName}\" not found");
      Activator.CreateInstance(type).InvokeVoidMethod(nameof(Run));
    }
  }

  public class DataMigrationTask : MigrationTask { }

  public class MigrationTaskExecution : Object<MigrationTaskExecution> {
    [LoidReference] public MigrationTask MigrationTaskRef { get => Get<MigrationTask>(); set => Set(value); }
    public int? MigrationTask { get => Get<int?>(); set => Set(value); }
    public DateTime? ExecutionStartedOn { get => Get<DateTime?>(); set => Set(value); }
    public DateTime? ExecutionFinishedOn { get => Get<DateTime?>(); set => Set(value); }
  }

  public class DataMigrationTaskExecution : Object<DataMigrationTaskExecution> {
    [LoidReference] public DataMigrationTask DataMigrationTaskRef { get => Get<DataMigrationTask>(); set => Set(value); }
    public int? DataMigrationTask { get => Get<int?>(); set => Set(value); }
    public DateTime? ExecutionStartedOn { get => Get<DateTime?>(); set => Set(value); }
    public DateTime? ExecutionFinishedOn { get => Get<DateTime?>(); set => Set(value); }
  }

  /// <summary>
  /// A stored file: name, extension (with its dot) and content.
  /// </summary>
  public class File : Object<File> {
    public string Name { get => Get<string>(); set => Set(value); }
    public string Extension { get => Get<string>(); set => Set(value); }
    public string Size { get => Get<string>(); set => Set(value); }
    public string Fullname { get => Get<string>(); set => Set(value); }
    public byte[] Content { get => Get<byte[]>(); set => Set(value); }

    public static File FromPath(string path, DatabaseSettings settings) {
      var file = NewObject(settings);
      file.Name = Path.GetFileNameWithoutExtension(path);
      file.Extension = Path.GetExtension(path);
      file.Fullname = Path.GetFullPath(path);
      file.Content = System.IO.File.ReadAllBytes(path);
      file.Size = file.Content.Length.ToString();
      file.WriteToDatabase();
      return file;
    }

    /// <summary>
    /// Lets the user choose a local file of at most maxSize bytes; its path, or null.
    /// </summary>
    public static string CreateLocalFile(IObjectAdministration admin, long maxSize) {
      using (var dialog = new OpenFileDialog()) {
        if (dialog.ShowDialog(admin as IWin32Window) != DialogResult.OK)
          return null;
        if (new FileInfo(dialog.FileName).Length <= maxSize)
          return dialog.FileName;
        MessageBox.Show($"{dialog.FileName}: more than {maxSize:#,##0} bytes", Product.Name);
        return null;
      }
    }

    /// <summary>
    /// Writes the content to a file named like this one in a temp folder of its own and returns that path.
    /// </summary>
    public string GetLocalCopyAsync(IObjectAdministration admin) {
      var folder = Path.Combine(Path.GetTempPath(), Product.Name, Loid?.ToString("N") ?? Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      var path = Path.Combine(folder, (Name ?? "file") + Extension);
      System.IO.File.WriteAllBytes(path, Content ?? new byte[0]);
      return path;
    }

    /// <summary>
    /// The content as image, or null when it is none; copy detaches the image from the content's stream.
    /// </summary>
    public Image GetImage(bool copy) {
      if (Content == null || Content.Length == 0)
        return null;
      try {
        var stream = new MemoryStream(Content);
        var image = Image.FromStream(stream);
        if (!copy)
          return image;
        using (image)
          return new Bitmap(image);
      } catch (ArgumentException) {
        return null;
      }
    }

    /// <summary>
    /// Ends with the Id, by which the file widgets tell the stored file from a newly chosen path.
    /// </summary>
    public override string ToString() => $"{Name}{Extension} #{v_Id.ToTechnicalString()}";
  }

  /// <summary>
  /// The saved width and position of a grid column for one user and table view.
  /// </summary>
  public class ColumnConfiguration : Object<ColumnConfiguration> {
    public Guid? UserLoid { get => Get<Guid?>(); set => Set(value); }
    public Guid? TableLoid { get => Get<Guid?>(); set => Set(value); }
    public string Fieldname { get => Get<string>(); set => Set(value); }
    public int? Width { get => Get<int?>(); set => Set(value); }
    public string UserName { get => Get<string>(); set => Set(value); }
    public string TableViewName { get => Get<string>(); set => Set(value); }
    public string EntityNameOfTableView { get => Get<string>(); set => Set(value); }

    public static string GetColumnNamesAsString(string tableAlias) => string.Join(", ", ColumnNames.Select(x => $"{tableAlias}.[{x}]"));

    /// <summary>
    /// Deletes the current user's column configurations of the table view.
    /// </summary>
    public static void Delete(TableViewBase tableView) {
      var user = CurrentUser();
      if (user == null || tableView == null)
        return;
      Database.Execute(DatabaseSettings.UserDatabase.ConnectionString(), "delete from [ColumnConfiguration] where [UserLoid]=@p0 and [TableLoid]=@p1", "delete column configurations", user.Loid, tableView.Loid);
    }
  }
}
