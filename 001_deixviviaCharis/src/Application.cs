/*
 * Starts the desktop application and holds its process-wide settings. Main loads the embedded
 * image and model database settings. When there are no command-line arguments it takes them from
 * activation data, then hands off to Run. Run parses 'key=value;…' arguments through
 * ArgumentParser into RuntimeSettings, asks for settings by dialog while they are still
 * uninitialized, takes the single-instance mutex on a plain start, and shows the entry-points
 * form. The static constructor wires exception handlers that log and show an ExceptionForm.
 * Further static helpers supply colours, behaviour and widget images, a confirmation prompt and a
 * mouse-wheel filter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Skins;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Forms.Tools;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.WidgetLayout;
using Serilog;
using DevExpress.Utils.Drawing;
using TabControl = System.Windows.Forms.TabControl;

namespace de.ixvivia.Charis {
  /// <summary>
  /// Parses arguments of the form 'key=value;key2=value2' into a dictionary with lower-cased keys,
  /// so lookups ignore case. Each argument may hold several pairs separated by ';'. A later pair
  /// with the same key replaces an earlier one. A key with no '=' is stored with a null value, so
  /// ContainsKey is true while GetValue returns null.
  /// </summary>
  class ArgumentParser {
    public string
    GetValue(string key) {
      if (string.IsNullOrWhiteSpace(key)) {
        return null;
      }
      // Keys are stored lower-cased, so 'DatabaseHost' and 'databasehost' find the same entry.
      string k = key.ToLower();
      if (!values.ContainsKey(k)) {
        return null;
      }
      return values[k];
    }

    public bool ContainsKey(string key) { return !string.IsNullOrWhiteSpace(key) && values.ContainsKey(key.ToLower()); }

    readonly IDictionary<string, string> values = new Dictionary<string, string>();

    public ArgumentParser(IReadOnlyList<string> args) {
      if (args == null || !args.Any()) {
        return;
      }
      foreach (string a in args) {
        if (string.IsNullOrWhiteSpace(a)) {
          continue;
        }
        parseKeyValuePairs(a);
      }
    }

    void parseKeyValuePairs(string keyValuePairs) {
      if (string.IsNullOrWhiteSpace(keyValuePairs)) {
        return;
      }
      string[] tuples = keyValuePairs.Split(';');
      foreach (string t in tuples) {
        parseKeyValue(t);
      }
    }

    void parseKeyValue(string keyValue) {
      if (string.IsNullOrWhiteSpace(keyValue)) {
        return;
      }
      // Only the first two parts are used: 'a=b=c' stores key 'a' with value 'b', and 'a=' stores
      // 'a' with an empty value.
      string[] kv = keyValue.Split('=');
      if (kv.Length == 0) {
        return;
      }
      if (kv.Length == 1) {
        addKey(kv[0]);
        return;
      }
      addKeyValue(kv[0], kv[1]);
    }

    void addKey(string key) => addKeyValue(key, null);

    void addKeyValue(string key, string value) {
      if (string.IsNullOrWhiteSpace(key)) {
        return;
      }
      string k = key.ToLower();
      // Removing first lets a repeated key overwrite the earlier value instead of making Add
      // throw.
      if (values.ContainsKey(k)) {
        values.Remove(k);
      }
      values.Add(k, value);
    }
  }

  public class Application {
    public static Image Image;
    
    public static bool InBehaviorExecution;
    
    static MyEntryPointsForm myEntryPointsForm;

    public static MyEntryPointsForm MyEntryPointsForm { get { return myEntryPointsForm; } }

    static Icon icon;

    /// <summary>
    /// Extracted once and cached. When Product.EntryAssembly is null, the icon comes from the
    /// executing assembly's file instead.
    /// </summary>
    public static Icon Icon {
      get {
        if (icon != null) {
          return icon;
        }
        Assembly entryAssembly = Product.EntryAssembly;
        if (entryAssembly == null) {
          return icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
        }
        return icon = Icon.ExtractAssociatedIcon(entryAssembly.Location);
      }
    }

    public static Color? AccentColor1 { get; set; }

    public static Color? AccentColor2 { get; set; }

    [STAThread]
    public static void Main(string[] args) {
      // The stream is left open, as GDI+ reads from it for the image's whole life.
      Image = Image.FromStream(new MemoryStream(Properties.Resources.charis_application_image));
      // Model database settings come from an embedded resource and are applied before any user
      // arguments are parsed.
      RuntimeSettings.ApplyModelDatabaseSettings(Properties.Resources.modelDatabaseFile);
      // Without command-line arguments, the query string of the activation data is used; when none
      // is found, null is passed on.
      if(args == null || args.Length == 0) args = GetActivationData();
      Run(args);
    }

    static string[] GetActivationData() {
      try {
        // A null ActivationArguments yields null here, while a null ActivationData array throws
        // and is caught below, also giving null.
        string activationData = AppDomain.CurrentDomain?.SetupInformation?.ActivationArguments?.ActivationData[0];
        if (activationData == null) {
          return null;
        }
        // The value after 'password=' up to the next '&' or ';' is masked before logging.
        Log.Verbose($"{MethodBase.GetCurrentMethod()?.Fullname()}: {Regex.Replace(activationData, "(password=)[^&;]*", "$1***", RegexOptions.IgnoreCase)}");
        if (string.IsNullOrEmpty(activationData)) {
          return null;
        }
        if (!activationData.Contains("?")) {
          return null;
        }
        // Empty pieces are dropped before the second one is taken, e.g. 'app?host=x&user=y' gives
        // 'host=x&user=y'. With nothing before the '?', no second piece is left, so the index
        // throws and the catch returns null.
        string queryString = activationData.Split('?').Where(o => !string.IsNullOrEmpty(o)).ToArray()[1];
        if (string.IsNullOrEmpty(queryString)) {
          return null;
        }
        queryString = Uri.UnescapeDataString(queryString);
        // Replacing '&' with ';' lets ArgumentParser split the query pairs the same way as
        // command-line pairs.
        return new[] { queryString?.Replace("&", ";") };
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Callers may pass a user database and credentials directly; otherwise the arguments or a
    /// settings dialog decide them. Every failure except an InstanceMutexException is shown to the
    /// user and ends the message loop.
    /// </summary>
    public static void Run(string[] args, string userDatabase = null, string databaseUser = null, string databasePassword = null) {
      // The filter stays registered for the whole run and is removed in the outer finally, even
      // when startup throws.
      MessageFilter messageFilter = new MessageFilter();
      System.Windows.Forms.Application.AddMessageFilter(messageFilter);
      try {
        Objects.Bootstrap.Bootstrapper.ConfigureLogger(null, null, null);
        try {
          ApplySettings(args);
          // A true result means the settings dialog left the runtime uninitialized, so startup
          // stops without showing the main form.
          if(initUserDatabase(args, userDatabase, databaseUser, databasePassword)) return; 
          // The mutex is taken only on a plain start; runs given arguments or a user database skip
          // it.
          if(!argumentsGiven(args, userDatabase)) InstanceMutex.Assure();
          myEntryPointsForm = new MyEntryPointsForm();
          Bootstrap.Bootstrapper.RunWithSplash();
          RuntimeSettings.AutoSave = true;
          System.Windows.Forms.Application.Run(myEntryPointsForm);
        } finally {
          // This inner finally runs before the outer catch blocks, so the mutex is released before
          // any error dialog is shown.
          InstanceMutex.Release();
        }
      }  catch (InstanceMutexException e) {
        // This exception is only logged at information level; no dialog is shown.
        Log.Information(MethodBase.GetCurrentMethod().Fullname()+": "+e.Message);
      } 
      catch (Exception e) {
        showErrorMessage(e.Message, e);
        System.Windows.Forms.Application.Exit();
      } finally {
        System.Windows.Forms.Application.RemoveMessageFilter(messageFilter);
        Logging.LogEnd();
      }
    }

    /// <summary>
    /// True when the caller supplied a user database or any argument at all, even one the parser
    /// ignores.
    /// </summary>
    static bool argumentsGiven(string[] args, string userDatabase) {
      if(!string.IsNullOrEmpty(userDatabase)) return true;
      if(args != null && args.Length != 0) return true;
      return false;
    }

    /// <summary>
    /// Returns true only when startup must stop. Settings that are already initialized, e.g. by
    /// ApplySettings in Run, skip everything. A given user database is applied with user and
    /// password only when both are non-empty; otherwise it is applied with the database name alone.
    /// </summary>
    static bool initUserDatabase(string[] args, string userDatabase, string databaseUser, string databasePassword) {
      if (RuntimeSettings.IsInitialized) {
        return false;
      }
      if (string.IsNullOrEmpty(userDatabase)) {
        if(initUserDatabase(args)) return true;
      } else {
        if(!string.IsNullOrEmpty(databaseUser) && !string.IsNullOrEmpty(databasePassword)) RuntimeSettings.ApplyUserDatabaseSettings(new DatabaseSettings(userDatabase, null, databaseUser, databasePassword), null);
        else RuntimeSettings.ApplyUserDatabaseSettings(new DatabaseSettings(userDatabase), null);
      }
      return false;
    }


    /// <summary>
    /// Applies the arguments again, then falls back to the settings dialog. Returns true only if
    /// the runtime is still uninitialized after both.
    /// </summary>
    static bool initUserDatabase(string[] args) {
      if (!RuntimeSettings.IsInitialized) {
        ApplySettings(args);
        if (!RuntimeSettings.IsInitialized) {
          AskForSettings();
          if (!RuntimeSettings.IsInitialized) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Null or empty arguments leave RuntimeSettings as they were. After the arguments are applied,
    /// the user database connection is checked. A failure is rethrown with the 'databaseHost'
    /// argument in the message, which ends empty when no host was given.
    /// </summary>
    public static void ApplySettings(string[] args) {
      if (args == null || args.Length == 0) {
        return;
      }
      ArgumentParser parser = new ArgumentParser(args);
      applyArguments(parser);
      try {
        Database.AssureConnection(DatabaseSettings.UserDatabase.ConnectionString());
      } catch (Exception e) {
        throw new Exception("failed to connect to database " + parser.GetValue("databaseHost"), e);
      }
    }

    /// <summary>
    /// Product.IsCore picks which dialog is shown. Any result but OK ends the process with exit
    /// code 0, so callers never see a cancelled dialog.
    /// </summary>
    public static void AskForSettings() {
      Form settingsForm;
      if(Product.IsCore) settingsForm = new SettingsForm();
      else settingsForm = new UserSettingsForm();
      if (settingsForm.ShowDialog() != DialogResult.OK) {
        System.Environment.Exit(0);
      }
    }

    /// <summary>
    /// Returns only when the user's Windows domain matches; otherwise it shows the message and
    /// throws.
    /// </summary>
    public static void AssureDomain(string domainName) {
      // Users in the "ixvivia" domain always pass, whatever domain name is requested.
      if (IsDomain("ixvivia")) {
        return;
      }
      if (IsDomain(domainName)) {
        return;
      }
      string message = "The usage of this software is restricted to " + domainName + "!";
      showErrorMessage(message);
      throw new Exception(message);
    }

    public static bool IsDomain(string domainName) {
      string domain = System.Environment.UserDomainName;
      // The comparison against Environment.UserDomainName ignores case; a null domainName throws.
      return domainName.Equals(domain, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs before Main, since Main belongs to this class. This matters because
    /// SetUnhandledExceptionMode must be called before any window is created. Exceptions on the UI
    /// thread then reach threadExceptionHandler instead of ending the process, and exceptions on
    /// other threads reach unhandledExceptionHandler.
    /// </summary>
    static Application() {
      System.Windows.Forms.Application.ThreadException += threadExceptionHandler;
      System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      AppDomain.CurrentDomain.UnhandledException += unhandledExceptionHandler;
      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
      WindowsFormsSettings.SmartMouseWheelProcessing = false;
    }

    static void showErrorMessage(string message) {
      MessageBox.Show(message, Product.Identification, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Keys are matched without regard to case. Without 'databaseHost', settings are built from
    /// 'userDatabase' and 'userDatabaseFileName' with no host, and 'username' and 'password' are
    /// ignored. With it, host and credentials are used. Each flag is true only for the text 'true'
    /// in any case; a missing or different value gives false.
    /// </summary>
    static void applyArguments(ArgumentParser parser) {
      string databaseHost = parser.GetValue("databaseHost");
      string userDatabase = parser.GetValue("userDatabase");
      string username = parser.GetValue("username");
      string password = parser.GetValue("password");
      string userDatabaseFileName = parser.GetValue("userDatabaseFileName");
      string codingFolder = parser.GetValue("codingFolder");
      string loidAsPrimaryKey = parser.GetValue("loidAsPrimaryKey");
      string generateAndQuit = parser.GetValue("generateAndQuit");
      DatabaseSettings userDatabaseSettings;
      if(string.IsNullOrEmpty(databaseHost)) userDatabaseSettings = new DatabaseSettings(userDatabase, null, userDatabaseFileName, false);
      else userDatabaseSettings = new DatabaseSettings(userDatabase, databaseHost, username, password);
      RuntimeSettings.ApplyUserDatabaseSettings(userDatabaseSettings, null);
      RuntimeSettings.ApplyCodingSettings(codingFolder);
      RuntimeSettings.LoidAsPrimaryKeyInTarget = "true".Equals(loidAsPrimaryKey, StringComparison.OrdinalIgnoreCase);
      RuntimeSettings.GenerateAndQuit = "true".Equals(generateAndQuit, StringComparison.OrdinalIgnoreCase);
    }

    static void threadExceptionHandler(object sender, ThreadExceptionEventArgs e) {
      Exception exception = e.Exception;
      // The handler's own name becomes the log message, so the log shows which path caught the
      // exception.
      showErrorMessage(MethodBase.GetCurrentMethod()?.Name, exception);
    }

    static void unhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e) {
      Exception exception = e.ExceptionObject as Exception;
      // ExceptionObject is not always an Exception; such objects are neither logged nor shown.
      if (exception == null) {
        return;
      }
      showErrorMessage(MethodBase.GetCurrentMethod()?.Name, exception);
    }

    /// <summary>
    /// Logs the exception with the given text as its message, then blocks in a modal ExceptionForm
    /// until the user closes it.
    /// </summary>
    static void showErrorMessage(string methodName, Exception e) {
      Log.Error(e, methodName);
      new ExceptionForm(e).ShowDialog();
    }
  }

  /// <summary>
  /// Values are fixed once, when ColorPalette is first used, so Application.AccentColor1 must be
  /// set before then to take effect. Color is a struct, so derived entries such as
  /// CheckBoxBackColorFocused keep the old value if AccentColor1 is reassigned later.
  /// </summary>
  public class ColorPalette {
    public static Color White = Color.FromArgb(255, 255, 255);
    public static Color Black = Color.FromArgb(0, 0, 0);

    public static Color AccentColor1;
    public static Color AccentColor2;
    public static Color AccentColor3;
    public static Color AccentColor4;
    public static Color AccentColor5;
    public static Color AccentColor6;
    public static Color LightGray;
    public static Color DarkGray;
  
    public static Color TextOnWhite;
    public static Color TextOnLightGray;
    public static Color GrayTextOnLightGray;
    public static Color TextOnDarkGray;
    public static Color GrayTextOnDarkGray;
    public static Color TextOnAccentColor1;
    public static Color TextOnAccentColor2;
    public static Color TextOnAccentColor3;
    public static Color TextOnAccentColor4;
    public static Color TextOnAccentColor5;
    public static Color TextOnAccentColor6;

    public static Color ContentPanelBackColor;
    public static Color ContentPanelBackColorAmended;
    public static Color ContentPanelBackColorPaniced;
    public static Color ButtonPanelBackColor;
    public static Color CheckBoxBackColor;
    public static Color CheckBoxBackColorFocused;
    public static Color CheckBoxBorderColor;
    public static Color CheckBoxBorderColorFocused;
    public static Color BehaviorButtonForeColor;
    public static Color BehaviorButtonBackColor;
    public static Color BehaviorButtonForeColorHover;
    public static Color BehaviorButtonBackColorHover;
    public static Color ControlBackColor;
    public static Color ListViewBackColor;
    public static Color ListViewBackColorFocused;
    
    public static Color InitialLabelForeColor;
    public static Color InitialLabelBackColor;
    public static Color TitleLabelForeColor;
    public static Color InfoLabelForeColor;
    public static Color LabelForeColor;
    public static Color LabelForeColorAmended;
    public static Color LabelForeColorPaniced;
    public static Color LabelForeColorDisabled;

    /// <summary>
    /// The field initializers for White and Black run before this body, so both can be used here.
    /// </summary>
    static ColorPalette()
    {
       // Falls back to the built-in accent colour when Application.AccentColor1 is null.
       AccentColor1 = Application.AccentColor1 ?? Color.FromArgb(0, 159, 224); 
       AccentColor2 = SystemColors.Control;
       AccentColor3 = Color.FromArgb(140, 198, 62);
       AccentColor4 = Color.FromArgb(235, 29, 124);
       AccentColor5 = Color.FromArgb(49, 187, 174); 
       AccentColor6 = Color.FromArgb(227, 216, 198);
       LightGray = SystemColors.Control;
       DarkGray = SystemColors.ControlDark;
    
       TextOnWhite = Black;
       TextOnLightGray = Black;
       GrayTextOnLightGray = Color.FromArgb(120,120,120);
       TextOnDarkGray = Color.FromArgb(80,80,80);
       GrayTextOnDarkGray = Color.FromArgb(200,200,200);
       TextOnAccentColor1 = White;
       TextOnAccentColor2 = Black;
       TextOnAccentColor3 = White;
       TextOnAccentColor4 = White;
       TextOnAccentColor5 = White;
       TextOnAccentColor6 = Black;

       // Role colours copy the base colours above, so these assignments must stay after them.
       ContentPanelBackColor = LightGray;
       ContentPanelBackColorAmended = AccentColor3;
       ContentPanelBackColorPaniced = AccentColor4;
       ButtonPanelBackColor = DarkGray;
       CheckBoxBackColor = ContentPanelBackColor;
       CheckBoxBackColorFocused = AccentColor1;
       CheckBoxBorderColor = ContentPanelBackColor;
       CheckBoxBorderColorFocused = AccentColor1;
       BehaviorButtonForeColor = TextOnAccentColor2;
       BehaviorButtonBackColor = AccentColor2;
       BehaviorButtonForeColorHover = TextOnAccentColor1;
       BehaviorButtonBackColorHover = AccentColor1;
       ControlBackColor = White;
       ListViewBackColor = ContentPanelBackColor;
       ListViewBackColorFocused = AccentColor1;
    
       InitialLabelForeColor = TextOnAccentColor1;
       InitialLabelBackColor = AccentColor1;
       TitleLabelForeColor = TextOnDarkGray;
       InfoLabelForeColor = GrayTextOnDarkGray;
       LabelForeColor = TextOnLightGray;
       LabelForeColorAmended = TextOnAccentColor3;
       LabelForeColorPaniced = TextOnAccentColor4;
       LabelForeColorDisabled = GrayTextOnLightGray;

    }
  }

  public static class FormsExtension {
    /// <summary>
    /// Returns true without asking when there is no behaviour or no confirmation question.
    /// Otherwise it shows a Yes/No box with No preselected, so pressing Enter declines.
    /// </summary>
    public static bool Confirmed(this ViewBehavior viewBehavior) {
      if (viewBehavior == null) {
        return true;
      }
      string question = viewBehavior.GetConfirmationQuestion();
      if (string.IsNullOrEmpty(question)) {
        return true;
      }
      string caption = viewBehavior.EffectiveCaption;
      DialogResult result = XtraMessageBox.Show(question, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
      return DialogResult.Yes == result;
    }
  }

  public static class BehaviorImageList {
    /// <summary>
    /// Must stay equal to the last case handled in GetImage.
    /// </summary>
    public static int MaxIndex = 38;

    /// <summary>
    /// Indices are positions, not the numbers in the resource names: index 10 returns _100_document
    /// and 36 returns _300_numbering. Any index outside 0 to 38 returns null.
    /// </summary>
    public static Image GetImage(int index) {
      switch (index) {
        case 0:  return Properties.Resources._000_star;
        case 1:  return Properties.Resources._001_menu;
        case 2:  return Properties.Resources._002_monitor;
        case 3:  return Properties.Resources._003_grid;
        case 4:  return Properties.Resources._004_person;
        case 5:  return Properties.Resources._005_rocket;
        case 6:  return Properties.Resources._006_lock;
        case 7:  return Properties.Resources._007_feather;
        case 8:  return Properties.Resources._008_database;
        case 9:  return Properties.Resources._009_product;
        case 10: return Properties.Resources._100_document;
        case 11: return Properties.Resources._101_document_list;
        case 12: return Properties.Resources._102_document_euro;
        case 13: return Properties.Resources._200_family;
        case 14: return Properties.Resources._210_export;
        case 15: return Properties.Resources._211_open_in;
        case 16: return Properties.Resources._220_information_details;
        case 17: return Properties.Resources._221_id_badge;
        case 18: return Properties.Resources._230_add;
        case 19: return Properties.Resources._230_add_dark_sea_green;
        case 20: return Properties.Resources._231_multiply;
        case 21: return Properties.Resources._231_multiply_red;
        case 22: return Properties.Resources._232_trash_can;
        case 23: return Properties.Resources._232_trash_can_gray;
        case 24: return Properties.Resources._232_trash_can_red;
        case 25: return Properties.Resources._240_up;
        case 26: return Properties.Resources._240_up_blue;
        case 27: return Properties.Resources._241_down;
        case 28: return Properties.Resources._241_down_blue;
        case 29: return Properties.Resources._250_gear;
        case 30: return Properties.Resources._251_error;
        case 31: return Properties.Resources._252_checklist;
        case 32: return Properties.Resources._253_machine;
        case 33: return Properties.Resources._254_cube;
        case 34: return Properties.Resources._255_cube_dotted;
        case 35: return Properties.Resources._301_number;
        case 36: return Properties.Resources._300_numbering;
        case 37: return Properties.Resources._104_preview_document;
        case 38: return Properties.Resources._103_copy_document;
      }
      return null;
    }
  }  
  
  /// <summary>
  /// Sends mouse-wheel input to the control under the pointer instead of only the focused one.
  /// </summary>
  public class MessageFilter : IMessageFilter {
    
    [DllImport("user32.dll")]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

    [DllImport("user32.dll")]
    internal static extern IntPtr WindowFromPoint(Point pt);

    /// <summary>
    /// Only 0x20A, the Windows mouse-wheel message, is handled. Its LParam holds screen
    /// coordinates, x in the low 16 bits and y in the high ones; e.g. 0x00C80064 gives x 100, y
    /// 200. A focused control under the pointer gets the message resent directly. Otherwise, the
    /// nearest enclosing WidgetContainer that shows a vertical scrollbar gets it. Returning true
    /// drops the original message; false lets it go on as usual.
    /// </summary>
    public bool PreFilterMessage(ref Message m) {
      if (m.Msg != 0x20A) {
        return false;
      }
      var hWnd = WindowFromPoint(new Point(m.LParam.ToInt32() & 0xffff, m.LParam.ToInt32() >> 16));
      var ctl = Control.FromHandle(hWnd);
      if (ctl != null) {
        if (ctl.Focused) {
          SendMessage(hWnd, m.Msg, m.WParam, m.LParam);
          return true;
        }
        Control parent = scrollingParent(ctl);
        if (parent != null) {
          SendMessage(parent.Handle, m.Msg, m.WParam, m.LParam);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Walks up the parent chain, starting with the control itself. Returns null once the top is
    /// passed without finding a scrolling container.
    /// </summary>
    Control scrollingParent(Control control) {
      if (control == null) {
        return null;
      }
      if (control is WidgetContainer widgetContainer && widgetContainer.VerticalScroll.Visible) {
        return control;
      }
      return scrollingParent(control.Parent);
    }
  }
  public static class WidgetBehaviorImageList {
    /// <summary>
    /// Built on first request and then shared by every caller.
    /// </summary>
    private static ImageList imageList;

    public static ImageList GetImageList() {
      if (imageList != null) {
        return imageList;
      }
      imageList = new ImageList {
        ColorDepth = ColorDepth.Depth32Bit,
        ImageSize = new Size(16, 16),
        TransparentColor = Color.Transparent
      };
      // The bound must match GetImage's cases 0 to 12, so that list positions equal GetImage
      // indices.
      for (int index = 0; index < 13; index++) {
        imageList.Images.Add(GetImage(index));
      }
      return imageList;
    }

    public static Image GetImage(int index) {
      switch (index) {
        case 0: return Properties.Resources.Open_16x16;
        case 1: return Properties.Resources.Add_16x16;
        case 2: return Properties.Resources.Delete_16x16;
        case 3: return Properties.Resources.MoveUp_16x16;
        case 4: return Properties.Resources.MoveDown_16x16;
        case 5: return Properties.Resources.MoveLeft_16x16;
        case 6: return Properties.Resources.MoveRight_16x16;
        case 7: return Properties.Resources.Copy_16x16;
        case 8: return Properties.Resources.Upload_File;
        case 9: return Properties.Resources.Preview_16x16;
        case 10: return Properties.Resources.Download_16x16;
        case 11: return Properties.Resources.Upload_16x16;
        case 12: return Properties.Resources.Edit_16x16;
      }
      return null;
    }
  }
}
