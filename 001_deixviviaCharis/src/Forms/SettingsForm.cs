/*
 * Lets the user pick a user database (SQL Server host, name and credentials, or an SQLite file)
 * and a coding folder, and then starts the application. Every edit is written at once into the
 * shared Settings singleton. On load the form subscribes to two Settings events and copies the
 * stored values into the controls with initOngoing set, so the change handlers do not write them
 * back. Start validates the settings, checks the database, then applies them inside a ProgressForm
 * worker. Any failure shows an ExceptionForm and resets DialogResult to keep the dialog open.
 * Settings events are marshalled onto the UI thread before they touch controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTab;

using Serilog;

using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.Objects;

namespace de.ixvivia.Charis.Forms
{
    public partial class SettingsForm : XtraForm
    {
        /// <summary>
        /// Assigned in Load before restoreSettings runs; each handle* method writes one control
        /// value into it.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// True only while restoreSettings fills the controls, so each handle* method returns early
        /// instead of echoing restored values back into settings.
        /// </summary>
        private bool initOngoing;

        /// <summary>
        /// These flags track whether each combo list is open, so KeyDown can let Return close the
        /// list rather than fire the AcceptButton (Start). KeyPreview is on, so the form sees keys
        /// first.
        /// </summary>
        private bool databaseHostNameComboBoxDroppedDown;
        private bool userDatabaseNameComboBoxDroppedDown;



        public SettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Size and labels depend only on Product, so they come first; subscribing before
        /// restoreSettings means database updates raised by the restore are not missed.
        /// </summary>
        private void settingsForm_Load(object sender, EventArgs e)
        {
            initSize();
            initLabels();

            settings = Settings.Singleton;
            settings.UserDatabaseCheckFailed += userDatabaseCheckFailed;
            settings.AvailableUserDatabasesUpdated += availableUserDatabasesUpdated;
            restoreSettings();
        }

        private void databaseTabControl_SelectedPageChanged(object sender, TabPageChangedEventArgs e)
        {
            handleDatabaseTabPageIndexChanged();
        }

        private void databaseHostNameComboBox_TextChanged(object sender, EventArgs e)
        {
            handleDatabaseHostNameChanged();
        }

        /// <summary>
        /// Autocomplete is switched off while the list is open. DropDownClosed turns SuggestAppend
        /// back on and stores whatever text the list left behind.
        /// </summary>
        private void databaseHostNameComboBox_DropDown(object sender, EventArgs e)
        {
            databaseHostNameComboBoxDroppedDown = true;
            databaseHostNameComboBox.AutoCompleteMode = AutoCompleteMode.None;
        }

        private void databaseHostNameComboBox_DropDownClosed(object sender, EventArgs e)
        {
            databaseHostNameComboBoxDroppedDown = false;
            databaseHostNameComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            handleDatabaseHostNameChanged();
        }

        private void userDatabaseNameComboBox_TextChanged(object sender, EventArgs e)
        {
            handleUserDatabaseNameChanged();
        }

        private void userDatabaseNameComboBox_DropDown(object sender, EventArgs e)
        {
            userDatabaseNameComboBoxDroppedDown = true;
            userDatabaseNameComboBox.AutoCompleteMode = AutoCompleteMode.None;
        }

        private void userDatabaseNameComboBox_DropDownClosed(object sender, EventArgs e)
        {
            userDatabaseNameComboBoxDroppedDown = false;
            userDatabaseNameComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            handleUserDatabaseNameChanged();
        }

        private void userDatabaseFileNameTextBox_TextChanged(object sender, EventArgs e)
        {
            handleUserDatabaseFileNameChanged();
        }

        private void integratedSecurityCheckbox_EditValueChanged(object sender, EventArgs e)
        {
            handleIntegratedSecurityChanged();
        }

        private void savePasswordCheckbox_EditValueChanged(object sender, EventArgs e)
        {
            handleSavePasswordChanged();
        }

        private void usernameTextEdit_EditValueChanged(object sender, EventArgs e)
        {
            handleUsernameChanged();
        }

        private void passwordTextEdit_EditValueChanged(object sender, EventArgs e)
        {
            handlePasswordChanged();
        }

        private void codingFolderTextBox_TextChanged(object sender, EventArgs e)
        {
            handleCodingFolderChanged();
        }

        private void StartButton_Click(object sender, EventArgs e)
        {
            startApplication();
        }

        private void CreateShortcutButton_Click(object sender, EventArgs e)
        {
            createShortcut();
        }

        /// <summary>
        /// Return is consumed only while a combo list is open; otherwise it passes through to the
        /// AcceptButton. Escape always closes the form.
        /// </summary>
        private void SettingsForm_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Return:
                    if (databaseHostNameComboBoxDroppedDown)
                    {
                        databaseHostNameComboBox.DroppedDown = false;
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                    else if (userDatabaseNameComboBoxDroppedDown)
                    {
                        userDatabaseNameComboBox.DroppedDown = false;
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                    break;

                case Keys.Escape:
                    Close();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        /// <summary>
        /// When the call comes from another thread, it re-posts itself with BeginInvoke and
        /// returns; the second pass runs on the UI thread and shows the message modally.
        /// </summary>
        private void userDatabaseCheckFailed(object sender, string message)
        {
            if (InvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                BeginInvoke(new MethodInvoker(() => userDatabaseCheckFailed(sender, message)));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            new ExceptionForm(new Exception(message)).ShowDialog(this);
        }

        /// <summary>
        /// Both the items and the autocomplete source are cleared before refilling, so the lists
        /// mirror the latest set without duplicates from earlier updates.
        /// </summary>
        private void availableUserDatabasesUpdated(object sender, System.Collections.Generic.IList<string> availableUserDatabases)
        {
            if (InvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                BeginInvoke(new MethodInvoker(() => availableUserDatabasesUpdated(sender, availableUserDatabases)));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            userDatabaseNameComboBox.Items.Clear();
            userDatabaseNameComboBox.AutoCompleteCustomSource.Clear();

            foreach (var userDatabaseName in availableUserDatabases)
            {
                userDatabaseNameComboBox.Items.Add(userDatabaseName);
                userDatabaseNameComboBox.AutoCompleteCustomSource.Add(userDatabaseName);
            }
        }



        private void handleDatabaseTabPageIndexChanged()
        {
            if (initOngoing) return;
            settings.DatabaseTabPageIndex = databaseTabControl.SelectedTabPageIndex;
        }

        private void handleDatabaseHostNameChanged()
        {
            if (initOngoing) return;
            settings.DatabaseHostName = databaseHostNameComboBox.Text;
        }

        /// <summary>
        /// After storing the name, the coding folder's last segment is re-derived from it.
        /// </summary>
        private void handleUserDatabaseNameChanged()
        {
            if (initOngoing) return;
            settings.UserDatabaseName = userDatabaseNameComboBox.Text;

            updateCodingFolder();
        }

        /// <summary>
        /// Core product only. The method keeps the parent of the current folder text and appends
        /// the database name passed through RemoveSuffix. For example, "C:\Code\Old" gives the
        /// parent "C:\Code" and the new last segment. It makes no change if the folder text is
        /// blank or a root, or if no name is set. Setting Text raises TextChanged, which stores the
        /// result in settings.
        /// </summary>
        private void updateCodingFolder()
        {
            if (!Product.IsCore) return;

            var parent = directoryOf(codingFolderTextBox.Text);

            if (string.IsNullOrEmpty(parent)) return;
            if (string.IsNullOrEmpty(settings.UserDatabaseName)) return;

            codingFolderTextBox.Text = System.IO.Path.Combine(
                path1: parent,
                path2: settings.UserDatabaseName.RemoveSuffix());
        }

        private void handleUserDatabaseFileNameChanged()
        {
            if (initOngoing) return;
            settings.UserDatabaseFileName = userDatabaseFileNameTextBox.Text;
        }

        /// <summary>
        /// Switching integrated security on clears username, password and save-password. Those
        /// assignments fire their own handlers, which write the cleared values into settings. The
        /// enabled flags are set in both directions, so unchecking re-enables the fields.
        /// </summary>
        private void handleIntegratedSecurityChanged()
        {
            if (initOngoing) return;
            settings.IntegratedSecurity = integratedSecurityCheckbox.Checked;

            if (settings.IntegratedSecurity)
            {
                usernameTextEdit.Text = null;
                passwordTextEdit.Text = null;
                savePasswordCheckbox.Checked = false;
            }

            usernameTextEdit.Enabled = !settings.IntegratedSecurity;
            passwordTextEdit.Enabled = !settings.IntegratedSecurity;
            savePasswordCheckbox.Enabled = !settings.IntegratedSecurity;
        }

        private void handleSavePasswordChanged()
        {
            if (initOngoing) return;
            settings.SavePassword = savePasswordCheckbox.Checked;
        }

        private void handleUsernameChanged()
        {
            if (initOngoing) return;
            settings.Username = usernameTextEdit.Text;
        }

        private void handlePasswordChanged()
        {
            if (initOngoing) return;
            settings.Password = passwordTextEdit.Text;
        }

        private void handleCodingFolderChanged()
        {
            if (initOngoing) return;
            settings.CodingFolderName = codingFolderTextBox.Text;
        }

        /// <summary>
        /// Start has DialogResult OK, which would close the form after Click, so each failure path
        /// sets None to keep the form open. There are three gates: validation, the database check,
        /// then the apply steps run by ProgressForm. A result of OK returns and lets the form
        /// close.
        /// </summary>
        private void startApplication()
        {
            if (!settings.IsValid)
            {
                new ExceptionForm(settings.ValidationMessage).ShowDialog(this);
                DialogResult = DialogResult.None;
                return;
            }

            try
            {
                settings.CheckUserDatabase();
            }
            catch (Exception exception)
            {
                new ExceptionForm(exception).ShowDialog(this);
                DialogResult = DialogResult.None;
                return;
            }

            using (var progressForm = new ProgressForm(this, startApplication))
            {
                if (progressForm.ShowDialog() == DialogResult.OK) return;

                using (var exceptionForm = new ExceptionForm(progressForm.Exception))
                    exceptionForm.ShowDialog(this);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Page index 0 is the SQL Server page, the first tab added. With integrated security the
        /// username and password are passed as null. Any other page selects the SQLite file with
        /// isLiteDb true. The coding settings are applied after either branch.
        /// </summary>
        private void startApplication(BackgroundWorker worker)
        {
            if (databaseTabControl.SelectedTabPageIndex == 0)
                RuntimeSettings.ApplyUserDatabaseSettings(
                    settings: new DatabaseSettings(
                        databaseName: settings.UserDatabaseName,
                        host: settings.DatabaseHostName,
                        username: settings.IntegratedSecurity ? null : settings.Username,
                        password: settings.IntegratedSecurity ? null : settings.Password),
                    worker: worker);

            else
                RuntimeSettings.ApplyUserDatabaseSettings(
                    settings: new DatabaseSettings(
                        databaseName: null,
                        host: null,
                        fileName: settings.UserDatabaseFileName,
                        isLiteDb: true),
                    worker: worker);

            RuntimeSettings.ApplyCodingSettings(settings.CodingFolderName);
        }

        /// <summary>
        /// Builds name=value; pairs for the non-blank values of the active tab plus the coding
        /// folder. For example, host "srv\inst" with userDatabase "Data.X" and no folder gives
        /// "databaseHost=srv\inst;userDatabase=Data.X;". The shortcut targets the entry assembly's
        /// location.
        /// </summary>
        private void createShortcut()
        {
            var arguments = new System.Text.StringBuilder();

            if (databaseTabControl.SelectedTabPageIndex == 0)
            {
                appendIfGiven(arguments, "databaseHost", settings.DatabaseHostName);
                appendIfGiven(arguments, "userDatabase", settings.UserDatabaseName);
            }
            else
            {
                appendIfGiven(arguments, "userDatabaseFileName", settings.UserDatabaseFileName);
            }

            appendIfGiven(arguments, "codingFolder", settings.CodingFolderName);

            var targetPath = Product.EntryAssembly?.Location;

            // The shortcut is named after UserDatabaseName, or on the SQLite tab after the file.
            var name = databaseTabControl.SelectedTabPageIndex == 0
                ? settings.UserDatabaseName
                : System.IO.Path.GetFileNameWithoutExtension(settings.UserDatabaseFileName);
            if (!createShortcutOnDesktop(
                name: name,
                arguments: arguments.ToString(),
                targetPath: targetPath))
                return;

            XtraMessageBox.Show(
                "Shortcut \"" + name + "\" has been created.",
                Product.Name,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// The coding controls sit at y 306 and below in a panel only 300 high. Growing the form
        /// lets the all-side-anchored contentPanel stretch, and the bottom-anchored buttonsPanel
        /// moves down to reveal them.
        /// </summary>
        private void initSize()
        {
            if (!Product.IsCore) return;

            makeCodingFolderAreaVisible();
        }

        /// <summary>
        /// Non-core builds keep the coding folder disabled and read-only, as the designer set it;
        /// core builds relabel the database fields and make the folder editable.
        /// </summary>
        private void initLabels()
        {
            Text = $"Settings for {Product.Identification}";
            welcomeLabel.Text = $"Welcome to {Product.Name}!";

            if (!Product.IsCore) return;

            userDatabaseNameLabel.Text = "Model Database:";
            userDatabaseNameHintLabel.Text = "e.g. de.ixvivia.MySolution";

            codingFolderTextBox.Enabled = true;
            codingFolderTextBox.ReadOnly = false;
        }

        /// <summary>
        /// The host list is rebuilt from RecentlyUsedDatabaseHosts before the text is set. The
        /// finally block clears initOngoing even on an exception, then reapplies the
        /// integrated-security enablement and the derived coding folder. It clears the flag first,
        /// because both methods do nothing or skip storing while it is set.
        /// </summary>
        private void restoreSettings()
        {
            initOngoing = true;

            try
            {
                databaseTabControl.SelectedTabPageIndex = settings.DatabaseTabPageIndex;
                databaseHostNameComboBox.Items.Clear();
                databaseHostNameComboBox.AutoCompleteCustomSource.Clear();

                foreach (var databaseHostName in settings.RecentlyUsedDatabaseHosts)
                {
                    databaseHostNameComboBox.Items.Add(databaseHostName);
                    databaseHostNameComboBox.AutoCompleteCustomSource.Add(databaseHostName);
                }

                databaseHostNameComboBox.Text = settings.DatabaseHostName;
                userDatabaseNameComboBox.Text = settings.UserDatabaseName;
                userDatabaseFileNameTextBox.Text = settings.UserDatabaseFileName;
                integratedSecurityCheckbox.Checked = settings.IntegratedSecurity;
                usernameTextEdit.Text = settings.Username;
                passwordTextEdit.Text = settings.Password;
                savePasswordCheckbox.Checked = settings.SavePassword;
                codingFolderTextBox.Text = settings.CodingFolderName;
            }
            finally
            {
                initOngoing = false;
                handleIntegratedSecurityChanged();
                updateCodingFolder();
            }
        }

        /// <summary>
        /// Adds 105 pixels of height and moves the form up by 52, about half of that, so it stays
        /// roughly centered.
        /// </summary>
        private void makeCodingFolderAreaVisible()
        {
            Size = new Size(Width, Height + 105);
            Location = new Point(Location.X, Location.Y - 52);
        }



        /// <summary>
        /// A pair is skipped when either its value or its name is null, empty or whitespace.
        /// </summary>
        private static void appendIfGiven(System.Text.StringBuilder arguments, string name, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            if (string.IsNullOrWhiteSpace(name)) return;

            append(arguments, name, value);
        }

        private static void append(System.Text.StringBuilder arguments, string name, string value)
        {
            arguments.Append($"{name}={value};");
        }

        /// <summary>
        /// The shortcut path is "&lt;Desktop&gt;\name.lnk". If that file exists the user is asked
        /// first: any answer but Yes returns false with nothing changed, and Yes deletes the old
        /// file. The COM object is created from the CLSID and called late-bound through dynamic.
        /// The working directory is the target's folder. Returns true after Save, and exceptions
        /// propagate to the caller.
        /// </summary>
        private static bool createShortcutOnDesktop(string name, string arguments, string targetPath)
        {
            var shortcutAddress = System.IO.Path.Combine(
                path1: Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                path2: $"{name}.lnk");

            if (System.IO.File.Exists(shortcutAddress))
            {
                if (XtraMessageBox.Show(
                        "Overwrite existing file?",
                        Product.Name,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) != DialogResult.Yes)
                    return false;

                System.IO.File.Delete(shortcutAddress);
            }

            dynamic wsh = Activator.CreateInstance(
                Type.GetTypeFromCLSID(
                    clsid: Guid.Parse("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

            var shortcut = wsh.CreateShortcut(shortcutAddress);
            shortcut.TargetPath = targetPath;
            shortcut.Arguments = arguments;
            shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(targetPath);

            shortcut.Save();

            return true;
        }

        /// <summary>
        /// Returns null for blank input; otherwise it trims the path and returns its parent. For
        /// example, " C:\Code\Old " gives "C:\Code", while a root such as "C:\" yields null from
        /// GetDirectoryName.
        /// </summary>
        private static string directoryOf(string folderPath)
        {
            return string.IsNullOrWhiteSpace(folderPath)
                ? null
                : System.IO.Path.GetDirectoryName(folderPath.Trim());
        }
    }
}
