namespace de.ixvivia.Charis.Forms
{
    partial class SettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.contentPanel = new DevExpress.XtraEditors.SidePanel();
            this.databaseTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.sqlServerTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.userDatabaseNameLabel = new DevExpress.XtraEditors.LabelControl();
            this.userDatabaseNameComboBox = new System.Windows.Forms.ComboBox();
            this.userDatabaseNameHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.savePasswordCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.integratedSecurityCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.passwordLabel = new DevExpress.XtraEditors.LabelControl();
            this.passwordTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.usernameLabel = new DevExpress.XtraEditors.LabelControl();
            this.usernameTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.databaseHostLabel = new DevExpress.XtraEditors.LabelControl();
            this.databaseHostNameComboBox = new System.Windows.Forms.ComboBox();
            this.databaseHostHintlabel = new DevExpress.XtraEditors.LabelControl();
            this.databaseHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.sqliteTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.userDatabaseFileNamelabel = new DevExpress.XtraEditors.LabelControl();
            this.userDatabaseFileNameTextBox = new DevExpress.XtraEditors.TextEdit();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.welcomeLabel = new DevExpress.XtraEditors.LabelControl();
            this.welcomeTextBox = new DevExpress.XtraEditors.LabelControl();
            this.codingLabel = new DevExpress.XtraEditors.LabelControl();
            this.codingFolderLabel = new DevExpress.XtraEditors.LabelControl();
            this.codingFolderTextBox = new DevExpress.XtraEditors.TextEdit();
            this.codingFolderHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.codingHintLabel = new DevExpress.XtraEditors.LabelControl();
            this.buttonsPanel = new DevExpress.XtraEditors.SidePanel();
            this.startButton = new DevExpress.XtraEditors.SimpleButton();
            this.createShortcutButton = new DevExpress.XtraEditors.SimpleButton();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.databaseTabControl)).BeginInit();
            this.databaseTabControl.SuspendLayout();
            this.sqlServerTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.savePasswordCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.integratedSecurityCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.usernameTextEdit.Properties)).BeginInit();
            this.sqliteTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userDatabaseFileNameTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.codingFolderTextBox.Properties)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.contentPanel.Controls.Add(this.databaseTabControl);
            this.contentPanel.Controls.Add(this.pictureBox);
            this.contentPanel.Controls.Add(this.welcomeLabel);
            this.contentPanel.Controls.Add(this.welcomeTextBox);
            this.contentPanel.Controls.Add(this.codingLabel);
            this.contentPanel.Controls.Add(this.codingFolderLabel);
            this.contentPanel.Controls.Add(this.codingFolderTextBox);
            this.contentPanel.Controls.Add(this.codingFolderHintLabel);
            this.contentPanel.Controls.Add(this.codingHintLabel);
            this.contentPanel.Location = new System.Drawing.Point(0, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Size = new System.Drawing.Size(543, 300);
            this.contentPanel.TabIndex = 0;
            // 
            // databaseTabControl
            // 
            this.databaseTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.databaseTabControl.Location = new System.Drawing.Point(12, 110);
            this.databaseTabControl.Name = "databaseTabControl";
            this.databaseTabControl.SelectedTabPage = this.sqlServerTabPage;
            this.databaseTabControl.Size = new System.Drawing.Size(519, 175);
            this.databaseTabControl.TabIndex = 2;
            this.databaseTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.sqlServerTabPage,
            this.sqliteTabPage});
            this.databaseTabControl.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.databaseTabControl_SelectedPageChanged);
            // 
            // sqlServerTabPage
            // 
            this.sqlServerTabPage.Controls.Add(this.userDatabaseNameLabel);
            this.sqlServerTabPage.Controls.Add(this.userDatabaseNameComboBox);
            this.sqlServerTabPage.Controls.Add(this.userDatabaseNameHintLabel);
            this.sqlServerTabPage.Controls.Add(this.savePasswordCheckbox);
            this.sqlServerTabPage.Controls.Add(this.integratedSecurityCheckbox);
            this.sqlServerTabPage.Controls.Add(this.passwordLabel);
            this.sqlServerTabPage.Controls.Add(this.passwordTextEdit);
            this.sqlServerTabPage.Controls.Add(this.usernameLabel);
            this.sqlServerTabPage.Controls.Add(this.usernameTextEdit);
            this.sqlServerTabPage.Controls.Add(this.databaseHostLabel);
            this.sqlServerTabPage.Controls.Add(this.databaseHostNameComboBox);
            this.sqlServerTabPage.Controls.Add(this.databaseHostHintlabel);
            this.sqlServerTabPage.Controls.Add(this.databaseHintLabel);
            this.sqlServerTabPage.Name = "sqlServerTabPage";
            this.sqlServerTabPage.Size = new System.Drawing.Size(517, 146);
            this.sqlServerTabPage.Text = "Microsoft SQL-Server";
            // 
            // userDatabaseNameLabel
            // 
            this.userDatabaseNameLabel.Location = new System.Drawing.Point(12, 93);
            this.userDatabaseNameLabel.Name = "userDatabaseNameLabel";
            this.userDatabaseNameLabel.Size = new System.Drawing.Size(89, 13);
            this.userDatabaseNameLabel.TabIndex = 9;
            this.userDatabaseNameLabel.Text = "User Database:";
            // 
            // userDatabaseNameComboBox
            // 
            this.userDatabaseNameComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userDatabaseNameComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.userDatabaseNameComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.userDatabaseNameComboBox.Location = new System.Drawing.Point(117, 90);
            this.userDatabaseNameComboBox.Name = "userDatabaseNameComboBox";
            this.userDatabaseNameComboBox.Size = new System.Drawing.Size(210, 21);
            this.userDatabaseNameComboBox.TabIndex = 10;
            this.userDatabaseNameComboBox.DropDown += new System.EventHandler(this.userDatabaseNameComboBox_DropDown);
            this.userDatabaseNameComboBox.DropDownClosed += new System.EventHandler(this.userDatabaseNameComboBox_DropDownClosed);
            this.userDatabaseNameComboBox.TextChanged += new System.EventHandler(this.userDatabaseNameComboBox_TextChanged);
            // 
            // userDatabaseNameHintLabel
            // 
            this.userDatabaseNameHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.userDatabaseNameHintLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.userDatabaseNameHintLabel.Appearance.Options.UseForeColor = true;
            this.userDatabaseNameHintLabel.Location = new System.Drawing.Point(333, 93);
            this.userDatabaseNameHintLabel.Name = "userDatabaseNameHintLabel";
            this.userDatabaseNameHintLabel.Size = new System.Drawing.Size(119, 13);
            this.userDatabaseNameHintLabel.TabIndex = 11;
            this.userDatabaseNameHintLabel.Text = "e.g. Data.MySolution";
            // 
            // savePasswordCheckbox
            // 
            this.savePasswordCheckbox.Location = new System.Drawing.Point(333, 64);
            this.savePasswordCheckbox.Name = "savePasswordCheckbox";
            this.savePasswordCheckbox.Properties.Caption = "Save Password";
            this.savePasswordCheckbox.Size = new System.Drawing.Size(165, 20);
            this.savePasswordCheckbox.TabIndex = 8;
            this.savePasswordCheckbox.EditValueChanged += new System.EventHandler(this.savePasswordCheckbox_EditValueChanged);
            // 
            // integratedSecurityCheckbox
            // 
            this.integratedSecurityCheckbox.Location = new System.Drawing.Point(333, 38);
            this.integratedSecurityCheckbox.Name = "integratedSecurityCheckbox";
            this.integratedSecurityCheckbox.Properties.Caption = "Integrated Security";
            this.integratedSecurityCheckbox.Size = new System.Drawing.Size(165, 20);
            this.integratedSecurityCheckbox.TabIndex = 5;
            this.integratedSecurityCheckbox.EditValueChanged += new System.EventHandler(this.integratedSecurityCheckbox_EditValueChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.passwordLabel.Appearance.Options.UseForeColor = true;
            this.passwordLabel.Location = new System.Drawing.Point(13, 67);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(59, 13);
            this.passwordLabel.TabIndex = 6;
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextEdit
            // 
            this.passwordTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.passwordTextEdit.Location = new System.Drawing.Point(117, 64);
            this.passwordTextEdit.Name = "passwordTextEdit";
            this.passwordTextEdit.Properties.UseSystemPasswordChar = true;
            this.passwordTextEdit.Size = new System.Drawing.Size(210, 20);
            this.passwordTextEdit.TabIndex = 7;
            this.passwordTextEdit.EditValueChanged += new System.EventHandler(this.passwordTextEdit_EditValueChanged);
            // 
            // usernameLabel
            // 
            this.usernameLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.usernameLabel.Appearance.Options.UseForeColor = true;
            this.usernameLabel.Location = new System.Drawing.Point(13, 41);
            this.usernameLabel.Name = "usernameLabel";
            this.usernameLabel.Size = new System.Drawing.Size(63, 13);
            this.usernameLabel.TabIndex = 3;
            this.usernameLabel.Text = "Username:";
            // 
            // usernameTextEdit
            // 
            this.usernameTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.usernameTextEdit.Location = new System.Drawing.Point(117, 38);
            this.usernameTextEdit.Name = "usernameTextEdit";
            this.usernameTextEdit.Size = new System.Drawing.Size(210, 20);
            this.usernameTextEdit.TabIndex = 4;
            this.usernameTextEdit.EditValueChanged += new System.EventHandler(this.usernameTextEdit_EditValueChanged);
            // 
            // databaseHostLabel
            // 
            this.databaseHostLabel.Location = new System.Drawing.Point(12, 14);
            this.databaseHostLabel.Name = "databaseHostLabel";
            this.databaseHostLabel.Size = new System.Drawing.Size(88, 13);
            this.databaseHostLabel.TabIndex = 0;
            this.databaseHostLabel.Text = "Database Host:";
            // 
            // databaseHostNameComboBox
            // 
            this.databaseHostNameComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.databaseHostNameComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.databaseHostNameComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.databaseHostNameComboBox.Location = new System.Drawing.Point(117, 11);
            this.databaseHostNameComboBox.Name = "databaseHostNameComboBox";
            this.databaseHostNameComboBox.Size = new System.Drawing.Size(210, 21);
            this.databaseHostNameComboBox.TabIndex = 1;
            this.databaseHostNameComboBox.DropDown += new System.EventHandler(this.databaseHostNameComboBox_DropDown);
            this.databaseHostNameComboBox.DropDownClosed += new System.EventHandler(this.databaseHostNameComboBox_DropDownClosed);
            this.databaseHostNameComboBox.TextChanged += new System.EventHandler(this.databaseHostNameComboBox_TextChanged);
            // 
            // databaseHostHintlabel
            // 
            this.databaseHostHintlabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.databaseHostHintlabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.databaseHostHintlabel.Appearance.Options.UseForeColor = true;
            this.databaseHostHintlabel.Location = new System.Drawing.Point(333, 14);
            this.databaseHostHintlabel.Name = "databaseHostHintlabel";
            this.databaseHostHintlabel.Size = new System.Drawing.Size(115, 13);
            this.databaseHostHintlabel.TabIndex = 2;
            this.databaseHostHintlabel.Text = "e.g. server\\instance";
            // 
            // databaseHintLabel
            // 
            this.databaseHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.databaseHintLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.databaseHintLabel.Appearance.Options.UseForeColor = true;
            this.databaseHintLabel.Location = new System.Drawing.Point(12, 117);
            this.databaseHintLabel.Name = "databaseHintLabel";
            this.databaseHintLabel.Size = new System.Drawing.Size(344, 13);
            this.databaseHintLabel.TabIndex = 12;
            this.databaseHintLabel.Text = "If a database by this name does not exist, it will be created.";
            // 
            // sqliteTabPage
            // 
            this.sqliteTabPage.Controls.Add(this.userDatabaseFileNamelabel);
            this.sqliteTabPage.Controls.Add(this.userDatabaseFileNameTextBox);
            this.sqliteTabPage.Name = "sqliteTabPage";
            this.sqliteTabPage.Size = new System.Drawing.Size(517, 146);
            this.sqliteTabPage.Text = "SQLite";
            // 
            // userDatabaseFileNamelabel
            // 
            this.userDatabaseFileNamelabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.userDatabaseFileNamelabel.Appearance.Options.UseForeColor = true;
            this.userDatabaseFileNamelabel.Location = new System.Drawing.Point(12, 14);
            this.userDatabaseFileNamelabel.Name = "userDatabaseFileNamelabel";
            this.userDatabaseFileNamelabel.Size = new System.Drawing.Size(82, 13);
            this.userDatabaseFileNamelabel.TabIndex = 6;
            this.userDatabaseFileNamelabel.Text = "Database File:";
            // 
            // userDatabaseFileNameTextBox
            // 
            this.userDatabaseFileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userDatabaseFileNameTextBox.Location = new System.Drawing.Point(100, 11);
            this.userDatabaseFileNameTextBox.Name = "userDatabaseFileNameTextBox";
            this.userDatabaseFileNameTextBox.Size = new System.Drawing.Size(402, 20);
            this.userDatabaseFileNameTextBox.TabIndex = 7;
            this.userDatabaseFileNameTextBox.TextChanged += new System.EventHandler(this.userDatabaseFileNameTextBox_TextChanged);
            // 
            // pictureBox
            // 
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
            this.pictureBox.Location = new System.Drawing.Point(14, 14);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(105, 90);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 21;
            this.pictureBox.TabStop = false;
            // 
            // welcomeLabel
            // 
            this.welcomeLabel.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.welcomeLabel.Appearance.Options.UseFont = true;
            this.welcomeLabel.Location = new System.Drawing.Point(126, 14);
            this.welcomeLabel.Name = "welcomeLabel";
            this.welcomeLabel.Size = new System.Drawing.Size(110, 13);
            this.welcomeLabel.TabIndex = 0;
            this.welcomeLabel.Text = "Welcome to Charis!";
            // 
            // welcomeTextBox
            // 
            this.welcomeTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.welcomeTextBox.Appearance.Options.UseTextOptions = true;
            this.welcomeTextBox.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.welcomeTextBox.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.welcomeTextBox.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.welcomeTextBox.Location = new System.Drawing.Point(126, 31);
            this.welcomeTextBox.Name = "welcomeTextBox";
            this.welcomeTextBox.Size = new System.Drawing.Size(401, 73);
            this.welcomeTextBox.TabIndex = 1;
            this.welcomeTextBox.Text = "We will be storing lots of valuable information. Everything will be stored in an SQL-database. So, before we start please tell us, which database you want to use.";
            // 
            // codingLabel
            // 
            this.codingLabel.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.codingLabel.Appearance.ForeColor = System.Drawing.Color.DimGray;
            this.codingLabel.Appearance.Options.UseFont = true;
            this.codingLabel.Appearance.Options.UseForeColor = true;
            this.codingLabel.Location = new System.Drawing.Point(14, 306);
            this.codingLabel.Name = "codingLabel";
            this.codingLabel.Size = new System.Drawing.Size(161, 13);
            this.codingLabel.TabIndex = 3;
            this.codingLabel.Text = "C# Coding (.Net Framework)";
            // 
            // codingFolderLabel
            // 
            this.codingFolderLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.codingFolderLabel.Appearance.Options.UseForeColor = true;
            this.codingFolderLabel.Location = new System.Drawing.Point(14, 332);
            this.codingFolderLabel.Name = "codingFolderLabel";
            this.codingFolderLabel.Size = new System.Drawing.Size(40, 13);
            this.codingFolderLabel.TabIndex = 4;
            this.codingFolderLabel.Text = "Folder:";
            // 
            // codingFolderTextBox
            // 
            this.codingFolderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.codingFolderTextBox.Enabled = false;
            this.codingFolderTextBox.Location = new System.Drawing.Point(66, 329);
            this.codingFolderTextBox.Name = "codingFolderTextBox";
            this.codingFolderTextBox.Properties.ReadOnly = true;
            this.codingFolderTextBox.Size = new System.Drawing.Size(461, 20);
            this.codingFolderTextBox.TabIndex = 5;
            this.codingFolderTextBox.TextChanged += new System.EventHandler(this.codingFolderTextBox_TextChanged);
            // 
            // codingFolderHintLabel
            // 
            this.codingFolderHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.codingFolderHintLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.codingFolderHintLabel.Appearance.Options.UseForeColor = true;
            this.codingFolderHintLabel.Location = new System.Drawing.Point(12, 357);
            this.codingFolderHintLabel.Name = "codingFolderHintLabel";
            this.codingFolderHintLabel.Size = new System.Drawing.Size(198, 13);
            this.codingFolderHintLabel.TabIndex = 6;
            this.codingFolderHintLabel.Text = "folder containing the project folder";
            // 
            // codingHintLabel
            // 
            this.codingHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.codingHintLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.codingHintLabel.Appearance.Options.UseForeColor = true;
            this.codingHintLabel.Location = new System.Drawing.Point(14, 376);
            this.codingHintLabel.Name = "codingHintLabel";
            this.codingHintLabel.Size = new System.Drawing.Size(260, 13);
            this.codingHintLabel.TabIndex = 7;
            this.codingHintLabel.Text = "If this folder does not exist, it will be created.";
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonsPanel.Controls.Add(this.startButton);
            this.buttonsPanel.Controls.Add(this.createShortcutButton);
            this.buttonsPanel.Location = new System.Drawing.Point(0, 300);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(543, 40);
            this.buttonsPanel.TabIndex = 1;
            // 
            // startButton
            // 
            this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.startButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.startButton.Location = new System.Drawing.Point(441, 6);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(87, 23);
            this.startButton.TabIndex = 1;
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.StartButton_Click);
            // 
            // createShortcutButton
            // 
            this.createShortcutButton.Location = new System.Drawing.Point(14, 6);
            this.createShortcutButton.Name = "createShortcutButton";
            this.createShortcutButton.Size = new System.Drawing.Size(187, 23);
            this.createShortcutButton.TabIndex = 0;
            this.createShortcutButton.Text = "Create shortcut on desktop";
            this.createShortcutButton.Visible = false;
            this.createShortcutButton.Click += new System.EventHandler(this.CreateShortcutButton_Click);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.startButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(543, 340);
            this.Controls.Add(this.buttonsPanel);
            this.Controls.Add(this.contentPanel);
            this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Glow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("SettingsForm.IconOptions.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "settings";
            this.Load += new System.EventHandler(this.settingsForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsForm_KeyDown);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.databaseTabControl)).EndInit();
            this.databaseTabControl.ResumeLayout(false);
            this.sqlServerTabPage.ResumeLayout(false);
            this.sqlServerTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.savePasswordCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.integratedSecurityCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.usernameTextEdit.Properties)).EndInit();
            this.sqliteTabPage.ResumeLayout(false);
            this.sqliteTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.userDatabaseFileNameTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.codingFolderTextBox.Properties)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.SidePanel contentPanel;
        private DevExpress.XtraEditors.LabelControl welcomeLabel;
        private System.Windows.Forms.PictureBox pictureBox;
        private DevExpress.XtraEditors.LabelControl welcomeTextBox;
        private DevExpress.XtraEditors.SidePanel buttonsPanel;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraEditors.SimpleButton createShortcutButton;
        private DevExpress.XtraEditors.LabelControl codingHintLabel;
        private DevExpress.XtraEditors.LabelControl codingFolderHintLabel;
        private DevExpress.XtraEditors.LabelControl codingLabel;
        private DevExpress.XtraEditors.TextEdit codingFolderTextBox;
        private DevExpress.XtraEditors.LabelControl codingFolderLabel;
        private DevExpress.XtraTab.XtraTabControl databaseTabControl;
        private DevExpress.XtraTab.XtraTabPage sqlServerTabPage;
        private DevExpress.XtraTab.XtraTabPage sqliteTabPage;
        private DevExpress.XtraEditors.LabelControl databaseHostLabel;
        private System.Windows.Forms.ComboBox databaseHostNameComboBox;
        private DevExpress.XtraEditors.LabelControl databaseHostHintlabel;
        private DevExpress.XtraEditors.LabelControl databaseHintLabel;
        private DevExpress.XtraEditors.LabelControl userDatabaseFileNamelabel;
        private DevExpress.XtraEditors.TextEdit userDatabaseFileNameTextBox;
        private DevExpress.XtraEditors.LabelControl passwordLabel;
        private DevExpress.XtraEditors.TextEdit passwordTextEdit;
        private DevExpress.XtraEditors.LabelControl usernameLabel;
        private DevExpress.XtraEditors.TextEdit usernameTextEdit;
        private DevExpress.XtraEditors.CheckEdit integratedSecurityCheckbox;
        private DevExpress.XtraEditors.CheckEdit savePasswordCheckbox;
        private DevExpress.XtraEditors.LabelControl userDatabaseNameLabel;
        private System.Windows.Forms.ComboBox userDatabaseNameComboBox;
        private DevExpress.XtraEditors.LabelControl userDatabaseNameHintLabel;
    }
}
