/*
 * Startup dialog where the user picks one of three database modes: a team password, a local SQLite
 * file, or a SQL Server connection. On Load the last choices are read back through RegistryProxy.
 * On Start they are saved and the chosen database settings are handed to
 * RuntimeSettings.ApplyUserDatabaseSettings inside a ProgressForm. The three mode check boxes act
 * as mutually exclusive; their handlers share the ongoing flag and all end in updateControls,
 * which enables, clears or fills the dependent fields. The team mode takes two lookups: the typed
 * password loads the use cases, and picking one loads the credentials. When skipping is active the
 * form minimizes on Load and clicks Start itself on Shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Interfaces;

namespace de.ixvivia.Charis.Forms {

    public partial class UserSettingsForm : DevExpress.XtraEditors.XtraForm {

        /// <summary>
        /// Set while code changes check boxes on purpose, so the CheckedChanged handlers skip their
        /// cross-clearing and the integrated-security handler skips its update; restoreSettings
        /// holds it for the whole restore.
        /// </summary>
        private Boolean ongoing;
        /// <summary>
        /// Credentials for the selected use case, filled only by updateCredentials and reset to
        /// null whenever the password, the use case or the list changes;
        /// startApplicationUsingTeamPassword refuses to start while it is null.
        /// </summary>
        private Credentials credentials;

        public UserSettingsForm() {
            InitializeComponent();
        }

        /// <summary>
        /// True only if the box is ticked and Shift is not held at the moment of reading, so
        /// holding Shift during startup brings the dialog back; Load, Shown and startApplication
        /// each read it anew.
        /// </summary>
        public Boolean SkipSettings {
            get {
                return skipSettingsCheckEdit.Checked && !ModifierKeys.HasFlag(Keys.Shift);
            }
        }

        /// <summary>
        /// Instance "Prod" shows the bare product name; any other instance is appended, e.g.
        /// instance "Test" gives "Name (Test)".
        /// </summary>
        private void UserSettingsForm_Load(Object sender, EventArgs e) {

            // Lade Titel

            this.solutionNameLabel.Text = Object.Equals("Prod", Conf.Product.Instance) ? Conf.Product.Name : Conf.Product.Name + " ("+ Conf.Product.Instance + ")";
            this.versionLabel.Text = "Version " + Conf.Product.Version;

            // Lade Einstellungen

            restoreSettings();
            // Runs again after the restore because guarded handlers skipped work during it; e.g.
            // with integrated security restored as checked, this call clears and disables the
            // restored user and password fields.
            updateControls();

            // Keeps the form out of view when Shown is about to start the application on its own.
            if(SkipSettings) {
                this.WindowState = FormWindowState.Minimized;
            }
        }

        private void UserSettingsForm_Shown(object sender, EventArgs e) {

            if(!SkipSettings) {
                return;
            }

            // Goes through the same Click path as a manual press, so saving and the progress
            // dialog happen exactly as usual.
            this.startButton.PerformClick();
        }

        /// <summary>
        /// Escape closes the dialog without saving anything or starting the application.
        /// </summary>
        private void UserSettingsForm_KeyDown(Object sender, KeyEventArgs e) {
            if(e.KeyData == Keys.Escape) {
                this.Close();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Checking one mode unchecks the other two; unchecking is allowed, so all three can end
        /// unchecked, which saveSettings stores as an empty mode and startApplication rejects.
        /// </summary>
        private void joinTeamCheckbox_CheckedChanged(Object sender, EventArgs e) {

            try {

                // Unchecking needs no cross-clearing, but the outer finally still runs
                // updateControls to clear this mode's fields.
                if(!joinTeamCheckbox.Checked) {
                    return;
                }

                // Unchecking the other boxes below re-enters their handlers; those return early
                // because their box is now unchecked, and this flag also stops any further
                // cross-clearing from running.
                if(ongoing) {
                    return;
                }

                ongoing = true;

                try {

                    standaloneCheckbox.Checked = false;
                    sqlServerCheckbox.Checked = false;
                    
                } finally {
                    ongoing = false;
                }

            } finally {
                // Runs on every path, including the early returns, so the field states always
                // follow the final check box states.
                updateControls();
            }
        }

        /// <summary>
        /// Same pattern as joinTeamCheckbox_CheckedChanged, for the local file mode.
        /// </summary>
        private void standaloneCheckbox_CheckedChanged(Object sender, EventArgs e) {

            try {

                if(!standaloneCheckbox.Checked) {
                    return;
                }

                if(ongoing) {
                    return;
                }

                ongoing = true;

                try {

                    joinTeamCheckbox.Checked = false;
                    sqlServerCheckbox.Checked = false;

                } finally {
                    ongoing = false;
                }

            } finally {
                updateControls();
            }
        }

        /// <summary>
        /// Same pattern as joinTeamCheckbox_CheckedChanged, for the SQL Server mode.
        /// </summary>
        private void sqlServerCheckbox_CheckedChanged(Object sender, EventArgs e) {

            try {

                if(!sqlServerCheckbox.Checked) {
                    return;
                }

                if(ongoing) {
                    return;
                }

                ongoing = true;

                try {

                    joinTeamCheckbox.Checked= false;
                    standaloneCheckbox.Checked = false;

                } finally {
                    ongoing = false;
                }

            } finally {
                updateControls();
            }
        }

        /// <summary>
        /// Cancelling the dialog leaves the current path unchanged.
        /// </summary>
        private void filePathButton_Click(object sender, EventArgs e) {

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Sqlite (*.sqlite3)|*.sqlite3|Alle Dateien (*.*)|*.*";

            if(openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }

            this.filePathTextEdit.Text = openFileDialog.FileName;
        }

        private void startButton_Click(Object sender, EventArgs e) {
            startApplication();
        }

        /// <summary>
        /// Every edit discards the previous verification (credentials, tick mark, selection and
        /// list) before a fresh lookup, which runs on each keystroke once both keys are non-empty;
        /// trimming makes " abc " and "abc" look up the same group.
        /// </summary>
        private void teamPasswordTextEdit_TextChanged(Object sender, EventArgs e) {

            this.credentials = null;
            this.teamPasswordVerifiedLabel.Visible = false;

            this.useCaseLookUpEdit.EditValue = null;
            this.useCaseLookUpEdit.Properties.DataSource = null;

            String applicationKey = RuntimeSettings.ApplicationKey;
            String groupKey = this.teamPasswordTextEdit.Text?.Trim();

            if(String.IsNullOrEmpty(applicationKey)) {
                return;
            }

            if(String.IsNullOrEmpty(groupKey)) {
                return;
            }

            updateUseCases(applicationKey, groupKey);
        }

		/// <summary>
		/// Also fires when updateUseCases sets a default or the selection is cleared; a null or
		/// non-string value leaves credentials null.
		/// </summary>
		private void useCaseLookUpEdit_EditValueChanged(Object sender, EventArgs e) {

			this.credentials = null;

			String applicationKey = RuntimeSettings.ApplicationKey;
			String groupKey = this.teamPasswordTextEdit.Text?.Trim();
			String instanceKey = this.useCaseLookUpEdit.EditValue as String;

			if(String.IsNullOrEmpty(applicationKey)) {
				return;
			}

			if(String.IsNullOrEmpty(groupKey)) {
				return;
			}

			if(String.IsNullOrEmpty(instanceKey)) {
				return;
			}

			updateCredentials(applicationKey, groupKey, instanceKey);
		}

		/// <summary>
		/// Loads the use cases for the group into the drop-down and picks a default, which in turn
		/// raises the credential lookup.
		/// </summary>
		private void updateUseCases(String applicationKey, String groupKey) {

            this.credentials = null;

            try {

                IList<String> useCases = RuntimeSettings.RetrieveUseCases(applicationKey, groupKey);

                // A null or empty result leaves the list unset, so the tick mark stays hidden.
                if(useCases == null || !useCases.Any()) {

                    this.useCaseLookUpEdit.Properties.DataSource = null;
                    return;
                }

                this.useCaseLookUpEdit.Properties.DataSource = useCases;
                // Shows at most 20 rows: 3 entries give 3 rows, 50 entries give 20.
                this.useCaseLookUpEdit.Properties.DropDownRows = Math.Min(useCases.Count, 20);
                // A single entry is always chosen; otherwise the entry equal to
                // Conf.Product.Instance, or null if none matches, e.g. ["Prod","Test"] with
                // instance "Test" selects "Test".
                this.useCaseLookUpEdit.EditValue = useCases.Count == 1 ? useCases[0] : useCases.FirstOrDefault(x => Object.Equals(x, Conf.Product.Instance));

            } catch(Exception) {

            } finally {

                // The tick mark appears exactly when a list was assigned, also after an exception
                // thrown past that assignment.
                this.teamPasswordVerifiedLabel.Visible = this.useCaseLookUpEdit.Properties.DataSource != null;
            }

        }


        /// <summary>
        /// If the lookup throws, credentials stay null, and starting then reports the team password
        /// as invalid.
        /// </summary>
        private void updateCredentials(String applicationKey, String groupKey, String instanceKey) {

            this.credentials = null;

            try {
                this.credentials = RuntimeSettings.RetrieveCredentials(applicationKey, groupKey, instanceKey);
            } catch(Exception) {

            }
        }

        /// <summary>
        /// Splits input typed as server and instance: "db01\inst" becomes server "db01" and
        /// instance "inst", while "db01\" only sets the server. A leading backslash as in "\inst"
        /// makes "inst" the server, and parts beyond the second are dropped.
        /// </summary>
        private void sqlServerServerTextEdit_Leave(object sender, EventArgs e) {

            String server = this.sqlServerServerTextEdit.Text;
            
            if(String.IsNullOrWhiteSpace(server)) {
                return;
            }

            if(!server.Contains(@"\")) {
                return;
            }

            String[] components = server.Split(new Char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // Input made only of backslashes splits into nothing and is left as typed.
            if(components.Length == 0) {
                return;
            }

            this.sqlServerServerTextEdit.Text = components[0];

            if(components.Length > 1) {
                this.sqlServerInstanzTextEdit.Text = components[1];
            }
        }

        /// <summary>
        /// Skipped during restore; the updateControls call in Load applies the restored state
        /// afterwards.
        /// </summary>
        private void sqlServerIntegrierteSicherheitCheckEdit_CheckedChanged(object sender, EventArgs e) {

            if(this.ongoing) {
                return;
            }

            updateSqlServerControls();
        }

        /// <summary>
        /// Saves first, so the choices persist even if the start fails. ProgressForm then calls
        /// startApplication(BackgroundWorker); its owner is null when skipping, because this form
        /// is minimized then.
        /// </summary>
        private void startApplication() {

            saveSettings();

            using(ProgressForm progressForm = new ProgressForm(this.SkipSettings ? null : this, startApplication)) {

                // Success returns with the Start button's OK result, so this dialog closes.
                if(progressForm.ShowDialog() == DialogResult.OK) {
                    return;
                }


                using(ExceptionForm exceptionForm = new ExceptionForm(progressForm.Exception)) {
                    exceptionForm.ShowDialog(this);
                }

                // Reaktiviere das Settings-Form 

                this.DialogResult = DialogResult.None;
                // Resetting DialogResult to None just above keeps the dialog open after a failure;
                // restoring Normal undoes the minimize from Load so the user can correct the
                // settings.
                this.WindowState = FormWindowState.Normal;

            }
        }

        /// <summary>
        /// Starts the one checked mode; if none is checked it throws, and the message ends up in
        /// the ExceptionForm.
        /// </summary>
        private void startApplication(BackgroundWorker worker) {

            if(this.joinTeamCheckbox.Checked) {
                startApplicationUsingTeamPassword(worker);
                return;
            }

            if(this.sqlServerCheckbox.Checked) {
                startApplicationUsingSqlServer(worker);
                return;
            }
            

            if(this.standaloneCheckbox.Checked) {
                startApplicationUsingSqliteFile(worker);
                return;
            }

            throw new Exception("no valid start option selected");
        }

        /// <summary>
        /// Needs a selected use case and loaded credentials. The server name is "host\instance", or
        /// just the host when the instance is empty, e.g. host "srv" with no instance gives "srv".
        /// Integrated security passes null user and password.
        /// </summary>
        private void startApplicationUsingTeamPassword(BackgroundWorker worker) {

            if(this.useCaseLookUpEdit.EditValue == null) {
                throw new Exception("Es ist keine Verwendung ausgewählt.");
            }

            if(this.credentials == null) {
                throw new Exception("Das Team-Passwort ist ungültig.");
            }

            String databaseServerAddress = credentials.Host;
            String databaseServerInstance = credentials.Instance;
            String databaseName = credentials.Database;

            String databaseServer = String.IsNullOrEmpty(databaseServerInstance) ? databaseServerAddress : databaseServerAddress + "\\" + databaseServerInstance;
            Boolean databaseServerIntegratedSecurity = credentials.Integrated;

            String databaseServerUser = credentials.User;
            String databaseServerPassword = credentials.Password;

            RuntimeSettings.ApplyUserDatabaseSettings(new Conf.DatabaseSettings(databaseName, databaseServer,
                                                                username:databaseServerIntegratedSecurity ? null : databaseServerUser,
                                                                password:databaseServerIntegratedSecurity ? null : databaseServerPassword), worker);
        }

        /// <summary>
        /// Creates the folder of the chosen file if it is missing; a bare file name has an empty
        /// directory part, so no folder is created for it.
        /// </summary>
        private void startApplicationUsingSqliteFile(BackgroundWorker worker) {

            // Verzeichnis anlegen (falls benötigt)

            String filePath = this.filePathTextEdit.Text;
            String path = System.IO.Path.GetDirectoryName(filePath);

            if(!String.IsNullOrEmpty(path) && !Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            RuntimeSettings.ApplyUserDatabaseSettings(new Conf.DatabaseSettings(null, null, fileName: filePath, isLiteDb: true), worker);
        }

        /// <summary>
        /// Like the team mode, but from the text fields: server "srv" and instance "inst" give
        /// "srv\inst". User and password are dropped under integrated security.
        /// </summary>
        private void startApplicationUsingSqlServer(BackgroundWorker worker) {

            // baue Servername und Instance zusammen (falls nötig)

            String databaseServerAddress = this.sqlServerServerTextEdit.Text;
            String databaseServerInstance = this.sqlServerInstanzTextEdit.Text;
            String databaseName = this.sqlServerDatenbankTextEdit.Text;

            String databaseServer = String.IsNullOrEmpty(databaseServerInstance) ? databaseServerAddress : databaseServerAddress + "\\" + databaseServerInstance;
            Boolean databaseServerIntegratedSecurity = this.sqlServerIntegrierteSicherheitCheckEdit.Checked;
            String databaseServerUser = this.sqlServerBenutzerTextEdit.Text;
            String databaseServerPassword = this.sqlServerPasswortTextEdit.Text;

            RuntimeSettings.ApplyUserDatabaseSettings(new Conf.DatabaseSettings(databaseName, databaseServer,
                                                                username:databaseServerIntegratedSecurity ? null : databaseServerUser,
                                                                password:databaseServerIntegratedSecurity ? null : databaseServerPassword), worker);
        }

        private void saveSettings() {

            // Team wins over Standalone, which wins over SqlServer; the handlers keep at most one
            // checked, and none checked stores "".
            String usageMode = this.joinTeamCheckbox.Checked ? "Team" : this.standaloneCheckbox.Checked ? "Standalone" : this.sqlServerCheckbox.Checked ? "SqlServer" : "";

            RegistryProxy.SetSolutionValue("UsageMode", usageMode);

            // Only the active mode's values are written, so values stored earlier for the other
            // modes stay in place for later restores.
            switch(usageMode) {

                case "Team":
                    RegistryProxy.SetSolutionValue("TeamPassword", this.teamPasswordTextEdit.Text);
                    RegistryProxy.SetSolutionValue("UseCase", this.useCaseLookUpEdit.EditValue);
                    break;

                case "Standalone":
                    RegistryProxy.SetSolutionValue("StandaloneFilePath", this.filePathTextEdit.Text);
                    break;

                case "SqlServer":
                    RegistryProxy.SetSolutionValue("SqlServerServer", this.sqlServerServerTextEdit.Text);
                    RegistryProxy.SetSolutionValue("SqlServerInstance", this.sqlServerInstanzTextEdit.Text);
                    RegistryProxy.SetSolutionValue("SqlServerIntegratedSecurity", this.sqlServerIntegrierteSicherheitCheckEdit.Checked? "1" : "0");
                    RegistryProxy.SetSolutionValue("SqlServerUser", this.sqlServerBenutzerTextEdit.Text);
                    RegistryProxy.SetSolutionValue("SqlServerPassword", this.sqlServerPasswortTextEdit.Text);
                    RegistryProxy.SetSolutionValue("SqlServerDatabase", this.sqlServerDatenbankTextEdit.Text);
                    break;

            }

            RegistryProxy.SetSolutionValue("SkipSettings", this.skipSettingsCheckEdit.Checked ? "1" : "0");
        }

        /// <summary>
        /// Without a stored mode it falls back to Team. An unknown or empty mode leaves every box
        /// unchecked, and a non-string value skips the mode block entirely.
        /// </summary>
        private void restoreSettings() {

            this.ongoing = true;

            try {

                if(RegistryProxy.GetSolutionValue("UsageMode", "Team") is String usageMode) {

                    switch(usageMode) {

                        case "Team":

                            // The handler returns early because ongoing is set, but its finally
                            // still runs updateControls.
                            this.joinTeamCheckbox.Checked = true;

                            // Setting the text raises TextChanged, which loads the use-case list;
                            // the stored use case is applied after that, overriding the default
                            // picked there and raising the credential lookup.
                            this.teamPasswordTextEdit.Text = RegistryProxy.GetSolutionValue("TeamPassword", "") as String;

                            String useCase = RegistryProxy.GetSolutionValue("UseCase", "") as String;

                            if(!String.IsNullOrEmpty(useCase)) {
                                this.useCaseLookUpEdit.EditValue = useCase;
                            }

                            break;

                        case "Standalone":

                            // Its updateControls run already calls initFilePath, which may fill
                            // the path before the explicit assignment below.
                            this.standaloneCheckbox.Checked = true;

                            String filePath = RegistryProxy.GetSolutionValue("StandaloneFilePath", "") as String;

                            if(!String.IsNullOrEmpty(filePath)) {
                                this.filePathTextEdit.Text = filePath;
                            }

                            break;

                        case "SqlServer":

                            this.sqlServerCheckbox.Checked = true;

                            this.sqlServerServerTextEdit.Text = RegistryProxy.GetSolutionValue("SqlServerServer", "")     as String;
                            this.sqlServerInstanzTextEdit.Text = RegistryProxy.GetSolutionValue("SqlServerInstance", "")  as String;
                            // Only the exact string "1" counts as checked; the change handler is
                            // skipped here because ongoing is set.
                            this.sqlServerIntegrierteSicherheitCheckEdit.Checked = Object.Equals(RegistryProxy.GetSolutionValue("SqlServerIntegratedSecurity", "") as String, "1");
                            this.sqlServerBenutzerTextEdit.Text = RegistryProxy.GetSolutionValue("SqlServerUser", "")     as String;
                            this.sqlServerPasswortTextEdit.Text = RegistryProxy.GetSolutionValue("SqlServerPassword", "") as String;
                            this.sqlServerDatenbankTextEdit.Text = RegistryProxy.GetSolutionValue("SqlServerDatabase", "") as String;

                            break;
                    }
                }

                // Read in every mode; only "1" enables skipping on the next start.
                this.skipSettingsCheckEdit.Checked = Object.Equals(RegistryProxy.GetSolutionValue("SkipSettings", "") as String, "1");

            } finally {
                this.ongoing = false;
            }
        }

        /// <summary>
        /// Enables the active mode's fields and clears and disables the others, so switching modes
        /// discards the typed values of the old mode on screen, though stored values remain.
        /// </summary>
        private void updateControls() {

            if(joinTeamCheckbox.Checked) {

                this.teamPasswordTextEdit.Enabled = true;
                this.teamPasswordVerifiedLabel.Visible = this.useCaseLookUpEdit.Properties.DataSource != null;
                this.useCaseLookUpEdit.Enabled = true;
            } else {

                this.teamPasswordTextEdit.Enabled = false;
                // Clearing the password raises TextChanged, which also resets credentials and the
                // tick mark.
                this.teamPasswordTextEdit.Text = null;
                this.teamPasswordVerifiedLabel.Visible = false;

                this.useCaseLookUpEdit.Enabled = false;
                this.useCaseLookUpEdit.EditValue = null;
                this.useCaseLookUpEdit.Properties.DataSource = null;
            }

            if(standaloneCheckbox.Checked) {

                this.filePathTextEdit.Enabled = true;
                // Fills a path only when the field is empty, so a path chosen by the user is kept.
                this.initFilePath();
                this.filePathButton.Enabled = true;
                this.filePathButton.Visible = true;
            } else {

                this.filePathTextEdit.Enabled = false;
                this.filePathTextEdit.Text = null;
                this.filePathButton.Enabled = false;
                this.filePathButton.Visible = false;
            }

            if(sqlServerCheckbox.Checked) {

                this.sqlServerServerTextEdit.Enabled = true;
                this.sqlServerInstanzTextEdit.Enabled = true;
                this.sqlServerIntegrierteSicherheitCheckEdit.Enabled = true;
                this.sqlServerBenutzerTextEdit.Enabled = true;
                this.sqlServerPasswortTextEdit.Enabled = true;
                this.sqlServerDatenbankTextEdit.Enabled = true;

                updateSqlServerControls();
            } else {

                this.sqlServerServerTextEdit.Text = null;
                this.sqlServerInstanzTextEdit.Text = null;
                this.sqlServerIntegrierteSicherheitCheckEdit.Checked = false;
                this.sqlServerBenutzerTextEdit.Text = null;
                this.sqlServerPasswortTextEdit.Text = null;
                this.sqlServerDatenbankTextEdit.Text = null;

                this.sqlServerServerTextEdit.Enabled = false;
                this.sqlServerInstanzTextEdit.Enabled = false;
                this.sqlServerIntegrierteSicherheitCheckEdit.Enabled = false;
                this.sqlServerBenutzerTextEdit.Enabled = false;
                this.sqlServerPasswortTextEdit.Enabled = false;
                this.sqlServerDatenbankTextEdit.Enabled = false;

                // Here it only disables the user and password fields, which are already cleared
                // above.
                updateSqlServerControls();
            }
        }

        /// <summary>
        /// User and password are editable only in SQL Server mode with integrated security off; in
        /// every other case they are cleared.
        /// </summary>
        private void updateSqlServerControls() {

            if(sqlServerCheckbox.Checked) {

                if(this.sqlServerIntegrierteSicherheitCheckEdit.Checked) {

                    this.disableCredentials();

                } else {
                    
                    this.enableCredentials();
                }

            } else {

                this.disableCredentials();
            }
        }

        private void enableCredentials() {

            this.sqlServerBenutzerTextEdit.Enabled = true;
            this.sqlServerPasswortTextEdit.Enabled = true;
        }

        /// <summary>
        /// Clears the fields as well as disabling them, so turning integrated security off again
        /// starts with empty fields.
        /// </summary>
        private void disableCredentials() {

            this.sqlServerBenutzerTextEdit.Text = null;
            this.sqlServerPasswortTextEdit.Text = null;

            this.sqlServerBenutzerTextEdit.Enabled = false;
            this.sqlServerPasswortTextEdit.Enabled = false;
        }

        /// <summary>
        /// Order of preference: the current text, then the stored StandaloneFilePath, then a new
        /// name under LocalApplicationData\Manufacturer\AssemblyName.sqlite3. No file or folder is
        /// created here; startApplicationUsingSqliteFile creates the folder.
        /// </summary>
        private void initFilePath() {

            if(!String.IsNullOrWhiteSpace(this.filePathTextEdit.Text)) {
                return;
            }

            // Versuche die letzte verwendete Datei zu laden

			if(RegistryProxy.GetSolutionValue("StandaloneFilePath", "") is String value && !String.IsNullOrEmpty(value)) {

				this.filePathTextEdit.Text = value;
				return;
			}

            // Initialisiere einen neuen Dateinamen 

			String directory = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				Conf.Product.Manufacturer);

			this.filePathTextEdit.Text = Path.Combine(directory, Conf.Product.AssemblyName + ".sqlite3");
		}

    }
}
