namespace de.ixvivia.Charis.Forms {
    partial class UserSettingsForm {
        /// <summary>
        /// Benötigte Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserSettingsForm));
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.solutionNameLabel = new DevExpress.XtraEditors.LabelControl();
			this.questionTextBox = new DevExpress.XtraEditors.LabelControl();
			this.joinTeamCheckbox = new DevExpress.XtraEditors.CheckEdit();
			this.standaloneCheckbox = new DevExpress.XtraEditors.CheckEdit();
			this.sqlServerCheckbox = new DevExpress.XtraEditors.CheckEdit();
			this.teamPasswordLabel = new DevExpress.XtraEditors.LabelControl();
			this.teamPasswordTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.filePathLabel = new DevExpress.XtraEditors.LabelControl();
			this.filePathTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.teamPasswordVerifiedLabel = new DevExpress.XtraEditors.LabelControl();
			this.filePathButton = new DevExpress.XtraEditors.SimpleButton();
			this.startButton = new DevExpress.XtraEditors.SimpleButton();
			this.sqlServerPanelControl = new DevExpress.XtraEditors.PanelControl();
			this.sqlServerDatenbankLabel = new DevExpress.XtraEditors.LabelControl();
			this.sqlServerDatenbankTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.sqlServerPasswortLabel = new DevExpress.XtraEditors.LabelControl();
			this.sqlServerPasswortTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.sqlServerBenutzerLabel = new DevExpress.XtraEditors.LabelControl();
			this.sqlServerBenutzerTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.sqlServerIntegrierteSicherheitCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.sqlServerInstanzLabel = new DevExpress.XtraEditors.LabelControl();
			this.sqlServerInstanzTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.sqlServerServerLabel = new DevExpress.XtraEditors.LabelControl();
			this.sqlServerServerTextEdit = new DevExpress.XtraEditors.TextEdit();
			this.skipSettingsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.versionLabel = new DevExpress.XtraEditors.LabelControl();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.useCaseLookUpEdit = new DevExpress.XtraEditors.LookUpEdit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.joinTeamCheckbox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.standaloneCheckbox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerCheckbox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.teamPasswordTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.filePathTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerPanelControl)).BeginInit();
			this.sqlServerPanelControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerDatenbankTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerPasswortTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerBenutzerTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerIntegrierteSicherheitCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerInstanzTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerServerTextEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.skipSettingsCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.useCaseLookUpEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
			this.pictureBox.Location = new System.Drawing.Point(0, 12);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(105, 90);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 22;
			this.pictureBox.TabStop = false;
			// 
			// solutionNameLabel
			// 
			this.solutionNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.solutionNameLabel.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.solutionNameLabel.Appearance.Options.UseFont = true;
			this.solutionNameLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.solutionNameLabel.Location = new System.Drawing.Point(111, 12);
			this.solutionNameLabel.Name = "solutionNameLabel";
			this.solutionNameLabel.Size = new System.Drawing.Size(447, 29);
			this.solutionNameLabel.TabIndex = 0;
			this.solutionNameLabel.Text = "<solution> (<instance>)";
			// 
			// questionTextBox
			// 
			this.questionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.questionTextBox.Appearance.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.questionTextBox.Appearance.Options.UseFont = true;
			this.questionTextBox.Appearance.Options.UseTextOptions = true;
			this.questionTextBox.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.questionTextBox.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
			this.questionTextBox.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.questionTextBox.Location = new System.Drawing.Point(111, 70);
			this.questionTextBox.Name = "questionTextBox";
			this.questionTextBox.Size = new System.Drawing.Size(447, 32);
			this.questionTextBox.TabIndex = 2;
			this.questionTextBox.Text = "Wie möchten Sie diese Software benutzen?";
			// 
			// joinTeamCheckbox
			// 
			this.joinTeamCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.joinTeamCheckbox.Location = new System.Drawing.Point(12, 118);
			this.joinTeamCheckbox.Name = "joinTeamCheckbox";
			this.joinTeamCheckbox.Properties.Appearance.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.joinTeamCheckbox.Properties.Appearance.Options.UseFont = true;
			this.joinTeamCheckbox.Properties.Caption = "Ich möchte einem vorhandenen &Team beitreten.";
			this.joinTeamCheckbox.Size = new System.Drawing.Size(546, 20);
			this.joinTeamCheckbox.TabIndex = 3;
			this.joinTeamCheckbox.CheckedChanged += new System.EventHandler(this.joinTeamCheckbox_CheckedChanged);
			// 
			// standaloneCheckbox
			// 
			this.standaloneCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.standaloneCheckbox.Location = new System.Drawing.Point(12, 212);
			this.standaloneCheckbox.Name = "standaloneCheckbox";
			this.standaloneCheckbox.Properties.Appearance.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.standaloneCheckbox.Properties.Appearance.Options.UseFont = true;
			this.standaloneCheckbox.Properties.Caption = "Ich möchte ausschließlich &lokal und alleine arbeiten.";
			this.standaloneCheckbox.Size = new System.Drawing.Size(546, 20);
			this.standaloneCheckbox.TabIndex = 9;
			this.standaloneCheckbox.CheckedChanged += new System.EventHandler(this.standaloneCheckbox_CheckedChanged);
			// 
			// sqlServerCheckbox
			// 
			this.sqlServerCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerCheckbox.Location = new System.Drawing.Point(12, 283);
			this.sqlServerCheckbox.Name = "sqlServerCheckbox";
			this.sqlServerCheckbox.Properties.Appearance.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.sqlServerCheckbox.Properties.Appearance.Options.UseFont = true;
			this.sqlServerCheckbox.Properties.Caption = "Ich möchte mit folgender Microsoft &SQL-Server Datenbank arbeiten.";
			this.sqlServerCheckbox.Size = new System.Drawing.Size(546, 20);
			this.sqlServerCheckbox.TabIndex = 13;
			this.sqlServerCheckbox.CheckedChanged += new System.EventHandler(this.sqlServerCheckbox_CheckedChanged);
			// 
			// teamPasswordLabel
			// 
			this.teamPasswordLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.teamPasswordLabel.Appearance.Options.UseForeColor = true;
			this.teamPasswordLabel.Location = new System.Drawing.Point(12, 147);
			this.teamPasswordLabel.Name = "teamPasswordLabel";
			this.teamPasswordLabel.Size = new System.Drawing.Size(93, 13);
			this.teamPasswordLabel.TabIndex = 4;
			this.teamPasswordLabel.Text = "Team-&Passwort:";
			// 
			// teamPasswordTextEdit
			// 
			this.teamPasswordTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.teamPasswordTextEdit.Location = new System.Drawing.Point(111, 144);
			this.teamPasswordTextEdit.Name = "teamPasswordTextEdit";
			this.teamPasswordTextEdit.Properties.UseSystemPasswordChar = true;
			this.teamPasswordTextEdit.Size = new System.Drawing.Size(418, 20);
			this.teamPasswordTextEdit.TabIndex = 5;
			this.teamPasswordTextEdit.TextChanged += new System.EventHandler(this.teamPasswordTextEdit_TextChanged);
			// 
			// filePathLabel
			// 
			this.filePathLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.filePathLabel.Appearance.Options.UseForeColor = true;
			this.filePathLabel.Location = new System.Drawing.Point(12, 241);
			this.filePathLabel.Name = "filePathLabel";
			this.filePathLabel.Size = new System.Drawing.Size(60, 13);
			this.filePathLabel.TabIndex = 10;
			this.filePathLabel.Text = "&Dateipfad:";
			// 
			// filePathTextEdit
			// 
			this.filePathTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.filePathTextEdit.Location = new System.Drawing.Point(111, 238);
			this.filePathTextEdit.Name = "filePathTextEdit";
			this.filePathTextEdit.Size = new System.Drawing.Size(418, 20);
			this.filePathTextEdit.TabIndex = 11;
			// 
			// teamPasswordVerifiedLabel
			// 
			this.teamPasswordVerifiedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.teamPasswordVerifiedLabel.Appearance.Font = new System.Drawing.Font("Verdana", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.teamPasswordVerifiedLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			this.teamPasswordVerifiedLabel.Appearance.Options.UseFont = true;
			this.teamPasswordVerifiedLabel.Appearance.Options.UseForeColor = true;
			this.teamPasswordVerifiedLabel.Location = new System.Drawing.Point(535, 134);
			this.teamPasswordVerifiedLabel.Name = "teamPasswordVerifiedLabel";
			this.teamPasswordVerifiedLabel.Size = new System.Drawing.Size(23, 29);
			this.teamPasswordVerifiedLabel.TabIndex = 6;
			this.teamPasswordVerifiedLabel.Text = "√";
			// 
			// filePathButton
			// 
			this.filePathButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.filePathButton.Location = new System.Drawing.Point(535, 238);
			this.filePathButton.Name = "filePathButton";
			this.filePathButton.Size = new System.Drawing.Size(23, 20);
			this.filePathButton.TabIndex = 12;
			this.filePathButton.Text = "...";
			this.filePathButton.Click += new System.EventHandler(this.filePathButton_Click);
			// 
			// startButton
			// 
			this.startButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.startButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.startButton.Location = new System.Drawing.Point(471, 499);
			this.startButton.Name = "startButton";
			this.startButton.Size = new System.Drawing.Size(87, 23);
			this.startButton.TabIndex = 17;
			this.startButton.Text = "Start";
			this.startButton.Click += new System.EventHandler(this.startButton_Click);
			// 
			// sqlServerPanelControl
			// 
			this.sqlServerPanelControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerPanelControl.Controls.Add(this.sqlServerDatenbankLabel);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerDatenbankTextEdit);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerPasswortLabel);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerPasswortTextEdit);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerBenutzerLabel);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerBenutzerTextEdit);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerIntegrierteSicherheitCheckEdit);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerInstanzLabel);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerInstanzTextEdit);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerServerLabel);
			this.sqlServerPanelControl.Controls.Add(this.sqlServerServerTextEdit);
			this.sqlServerPanelControl.Location = new System.Drawing.Point(12, 309);
			this.sqlServerPanelControl.Name = "sqlServerPanelControl";
			this.sqlServerPanelControl.Size = new System.Drawing.Size(546, 172);
			this.sqlServerPanelControl.TabIndex = 14;
			// 
			// sqlServerDatenbankLabel
			// 
			this.sqlServerDatenbankLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.sqlServerDatenbankLabel.Appearance.Options.UseForeColor = true;
			this.sqlServerDatenbankLabel.Location = new System.Drawing.Point(14, 144);
			this.sqlServerDatenbankLabel.Name = "sqlServerDatenbankLabel";
			this.sqlServerDatenbankLabel.Size = new System.Drawing.Size(67, 13);
			this.sqlServerDatenbankLabel.TabIndex = 9;
			this.sqlServerDatenbankLabel.Text = "Datenban&k:";
			// 
			// sqlServerDatenbankTextEdit
			// 
			this.sqlServerDatenbankTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerDatenbankTextEdit.Location = new System.Drawing.Point(99, 141);
			this.sqlServerDatenbankTextEdit.Name = "sqlServerDatenbankTextEdit";
			this.sqlServerDatenbankTextEdit.Size = new System.Drawing.Size(430, 20);
			this.sqlServerDatenbankTextEdit.TabIndex = 10;
			// 
			// sqlServerPasswortLabel
			// 
			this.sqlServerPasswortLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.sqlServerPasswortLabel.Appearance.Options.UseForeColor = true;
			this.sqlServerPasswortLabel.Location = new System.Drawing.Point(14, 118);
			this.sqlServerPasswortLabel.Name = "sqlServerPasswortLabel";
			this.sqlServerPasswortLabel.Size = new System.Drawing.Size(56, 13);
			this.sqlServerPasswortLabel.TabIndex = 7;
			this.sqlServerPasswortLabel.Text = "Pass&wort:";
			// 
			// sqlServerPasswortTextEdit
			// 
			this.sqlServerPasswortTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerPasswortTextEdit.Location = new System.Drawing.Point(99, 115);
			this.sqlServerPasswortTextEdit.Name = "sqlServerPasswortTextEdit";
			this.sqlServerPasswortTextEdit.Properties.UseSystemPasswordChar = true;
			this.sqlServerPasswortTextEdit.Size = new System.Drawing.Size(430, 20);
			this.sqlServerPasswortTextEdit.TabIndex = 8;
			// 
			// sqlServerBenutzerLabel
			// 
			this.sqlServerBenutzerLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.sqlServerBenutzerLabel.Appearance.Options.UseForeColor = true;
			this.sqlServerBenutzerLabel.Location = new System.Drawing.Point(14, 92);
			this.sqlServerBenutzerLabel.Name = "sqlServerBenutzerLabel";
			this.sqlServerBenutzerLabel.Size = new System.Drawing.Size(56, 13);
			this.sqlServerBenutzerLabel.TabIndex = 5;
			this.sqlServerBenutzerLabel.Text = "&Benutzer:";
			// 
			// sqlServerBenutzerTextEdit
			// 
			this.sqlServerBenutzerTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerBenutzerTextEdit.Location = new System.Drawing.Point(99, 89);
			this.sqlServerBenutzerTextEdit.Name = "sqlServerBenutzerTextEdit";
			this.sqlServerBenutzerTextEdit.Size = new System.Drawing.Size(430, 20);
			this.sqlServerBenutzerTextEdit.TabIndex = 6;
			// 
			// sqlServerIntegrierteSicherheitCheckEdit
			// 
			this.sqlServerIntegrierteSicherheitCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerIntegrierteSicherheitCheckEdit.Location = new System.Drawing.Point(14, 63);
			this.sqlServerIntegrierteSicherheitCheckEdit.Name = "sqlServerIntegrierteSicherheitCheckEdit";
			this.sqlServerIntegrierteSicherheitCheckEdit.Properties.AutoWidth = true;
			this.sqlServerIntegrierteSicherheitCheckEdit.Properties.Caption = "&Integrierte Sicherheit";
			this.sqlServerIntegrierteSicherheitCheckEdit.Size = new System.Drawing.Size(145, 20);
			this.sqlServerIntegrierteSicherheitCheckEdit.TabIndex = 4;
			this.sqlServerIntegrierteSicherheitCheckEdit.CheckedChanged += new System.EventHandler(this.sqlServerIntegrierteSicherheitCheckEdit_CheckedChanged);
			// 
			// sqlServerInstanzLabel
			// 
			this.sqlServerInstanzLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.sqlServerInstanzLabel.Appearance.Options.UseForeColor = true;
			this.sqlServerInstanzLabel.Location = new System.Drawing.Point(14, 40);
			this.sqlServerInstanzLabel.Name = "sqlServerInstanzLabel";
			this.sqlServerInstanzLabel.Size = new System.Drawing.Size(47, 13);
			this.sqlServerInstanzLabel.TabIndex = 2;
			this.sqlServerInstanzLabel.Text = "Instan&z:";
			// 
			// sqlServerInstanzTextEdit
			// 
			this.sqlServerInstanzTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerInstanzTextEdit.Location = new System.Drawing.Point(99, 37);
			this.sqlServerInstanzTextEdit.Name = "sqlServerInstanzTextEdit";
			this.sqlServerInstanzTextEdit.Size = new System.Drawing.Size(430, 20);
			this.sqlServerInstanzTextEdit.TabIndex = 3;
			// 
			// sqlServerServerLabel
			// 
			this.sqlServerServerLabel.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.sqlServerServerLabel.Appearance.Options.UseForeColor = true;
			this.sqlServerServerLabel.Location = new System.Drawing.Point(14, 14);
			this.sqlServerServerLabel.Name = "sqlServerServerLabel";
			this.sqlServerServerLabel.Size = new System.Drawing.Size(44, 13);
			this.sqlServerServerLabel.TabIndex = 0;
			this.sqlServerServerLabel.Text = "Ser&ver:";
			// 
			// sqlServerServerTextEdit
			// 
			this.sqlServerServerTextEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.sqlServerServerTextEdit.Location = new System.Drawing.Point(99, 11);
			this.sqlServerServerTextEdit.Name = "sqlServerServerTextEdit";
			this.sqlServerServerTextEdit.Size = new System.Drawing.Size(430, 20);
			this.sqlServerServerTextEdit.TabIndex = 1;
			this.sqlServerServerTextEdit.Leave += new System.EventHandler(this.sqlServerServerTextEdit_Leave);
			// 
			// skipSettingsCheckEdit
			// 
			this.skipSettingsCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.skipSettingsCheckEdit.Location = new System.Drawing.Point(12, 487);
			this.skipSettingsCheckEdit.Name = "skipSettingsCheckEdit";
			this.skipSettingsCheckEdit.Properties.AutoWidth = true;
			this.skipSettingsCheckEdit.Properties.Caption = "Dieses Fenster &nicht mehr zeigen";
			this.skipSettingsCheckEdit.Size = new System.Drawing.Size(213, 20);
			this.skipSettingsCheckEdit.TabIndex = 15;
			// 
			// versionLabel
			// 
			this.versionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.versionLabel.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.versionLabel.Appearance.Options.UseFont = true;
			this.versionLabel.Location = new System.Drawing.Point(111, 47);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(56, 13);
			this.versionLabel.TabIndex = 1;
			this.versionLabel.Text = "<version>";
			// 
			// labelControl1
			// 
			this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelControl1.Appearance.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl1.Appearance.Options.UseFont = true;
			this.labelControl1.Location = new System.Drawing.Point(33, 508);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(333, 12);
			this.labelControl1.TabIndex = 16;
			this.labelControl1.Text = "(Gedrückte Shift-Taste beim Start blendet das Fenster wieder ein.)";
			// 
			// labelControl2
			// 
			this.labelControl2.Appearance.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
			this.labelControl2.Appearance.Options.UseForeColor = true;
			this.labelControl2.Location = new System.Drawing.Point(12, 172);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(76, 13);
			this.labelControl2.TabIndex = 7;
			this.labelControl2.Text = "Verwendung:";
			// 
			// useCaseLookUpEdit
			// 
			this.useCaseLookUpEdit.Location = new System.Drawing.Point(111, 168);
			this.useCaseLookUpEdit.Margin = new System.Windows.Forms.Padding(2);
			this.useCaseLookUpEdit.Name = "useCaseLookUpEdit";
			this.useCaseLookUpEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.useCaseLookUpEdit.Properties.NullText = "";
			this.useCaseLookUpEdit.Size = new System.Drawing.Size(418, 20);
			this.useCaseLookUpEdit.TabIndex = 8;
			this.useCaseLookUpEdit.EditValueChanged += new System.EventHandler(this.useCaseLookUpEdit_EditValueChanged);
			// 
			// UserSettingsForm
			// 
			this.AcceptButton = this.startButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(570, 534);
			this.Controls.Add(this.useCaseLookUpEdit);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.versionLabel);
			this.Controls.Add(this.skipSettingsCheckEdit);
			this.Controls.Add(this.sqlServerPanelControl);
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.filePathButton);
			this.Controls.Add(this.teamPasswordVerifiedLabel);
			this.Controls.Add(this.filePathLabel);
			this.Controls.Add(this.filePathTextEdit);
			this.Controls.Add(this.teamPasswordLabel);
			this.Controls.Add(this.teamPasswordTextEdit);
			this.Controls.Add(this.sqlServerCheckbox);
			this.Controls.Add(this.standaloneCheckbox);
			this.Controls.Add(this.joinTeamCheckbox);
			this.Controls.Add(this.questionTextBox);
			this.Controls.Add(this.solutionNameLabel);
			this.Controls.Add(this.pictureBox);
			this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Glow;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("UserSettingsForm.IconOptions.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserSettingsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Einstellungen";
			this.Load += new System.EventHandler(this.UserSettingsForm_Load);
			this.Shown += new System.EventHandler(this.UserSettingsForm_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.UserSettingsForm_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.joinTeamCheckbox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.standaloneCheckbox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerCheckbox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.teamPasswordTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.filePathTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerPanelControl)).EndInit();
			this.sqlServerPanelControl.ResumeLayout(false);
			this.sqlServerPanelControl.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerDatenbankTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerPasswortTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerBenutzerTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerIntegrierteSicherheitCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerInstanzTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sqlServerServerTextEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.skipSettingsCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.useCaseLookUpEdit.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox;
        private DevExpress.XtraEditors.LabelControl solutionNameLabel;
        private DevExpress.XtraEditors.LabelControl questionTextBox;
        private DevExpress.XtraEditors.CheckEdit joinTeamCheckbox;
        private DevExpress.XtraEditors.CheckEdit standaloneCheckbox;
        private DevExpress.XtraEditors.CheckEdit sqlServerCheckbox;
        private DevExpress.XtraEditors.LabelControl teamPasswordLabel;
        private DevExpress.XtraEditors.TextEdit teamPasswordTextEdit;
        private DevExpress.XtraEditors.LabelControl filePathLabel;
        private DevExpress.XtraEditors.TextEdit filePathTextEdit;
        private DevExpress.XtraEditors.LabelControl teamPasswordVerifiedLabel;
        private DevExpress.XtraEditors.SimpleButton filePathButton;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraEditors.PanelControl sqlServerPanelControl;
        private DevExpress.XtraEditors.LabelControl sqlServerDatenbankLabel;
        private DevExpress.XtraEditors.TextEdit sqlServerDatenbankTextEdit;
        private DevExpress.XtraEditors.LabelControl sqlServerPasswortLabel;
        private DevExpress.XtraEditors.TextEdit sqlServerPasswortTextEdit;
        private DevExpress.XtraEditors.LabelControl sqlServerBenutzerLabel;
        private DevExpress.XtraEditors.TextEdit sqlServerBenutzerTextEdit;
        private DevExpress.XtraEditors.CheckEdit sqlServerIntegrierteSicherheitCheckEdit;
        private DevExpress.XtraEditors.LabelControl sqlServerInstanzLabel;
        private DevExpress.XtraEditors.TextEdit sqlServerInstanzTextEdit;
        private DevExpress.XtraEditors.LabelControl sqlServerServerLabel;
        private DevExpress.XtraEditors.TextEdit sqlServerServerTextEdit;
        private DevExpress.XtraEditors.CheckEdit skipSettingsCheckEdit;
        private DevExpress.XtraEditors.LabelControl versionLabel;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LookUpEdit useCaseLookUpEdit;
    }
}
