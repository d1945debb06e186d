namespace de.ixvivia.Charis.Controls {
  partial class ExceptionControl {
    private System.ComponentModel.IContainer components = null;
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Vom Komponenten-Designer generierter Code

    private void InitializeComponent() {
      this.pictureBox = new DevExpress.XtraEditors.PictureEdit();
      this.typeLabel = new DevExpress.XtraEditors.MemoEdit();
      this.messageTextBox = new DevExpress.XtraEditors.MemoEdit();
      this.leftPanel = new DevExpress.XtraEditors.PanelControl();
      this.topSidePanel = new DevExpress.XtraEditors.SidePanel();
      this.mainSidePanel = new DevExpress.XtraEditors.SidePanel();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.typeLabel.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.messageTextBox.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).BeginInit();
      this.leftPanel.SuspendLayout();
      this.topSidePanel.SuspendLayout();
      this.mainSidePanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // pictureBox
      // 
      this.pictureBox.EditValue = global::de.ixvivia.Charis.Properties.Resources.Error_32x32;
      this.pictureBox.Location = new System.Drawing.Point(3, 3);
      this.pictureBox.Name = "pictureBox";
      this.pictureBox.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.pictureBox.Properties.Appearance.Options.UseBackColor = true;
      this.pictureBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.pictureBox.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
      this.pictureBox.Properties.ShowMenu = false;
      this.pictureBox.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
      this.pictureBox.Size = new System.Drawing.Size(32, 32);
      this.pictureBox.TabIndex = 0;
      // 
      // typeLabel
      // 
      this.typeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.typeLabel.EditValue = "exception type Üg";
      this.typeLabel.Location = new System.Drawing.Point(3, 3);
      this.typeLabel.Name = "typeLabel";
      this.typeLabel.Properties.Appearance.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.typeLabel.Properties.Appearance.Options.UseFont = true;
      this.typeLabel.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.typeLabel.Properties.ReadOnly = true;
      this.typeLabel.Size = new System.Drawing.Size(378, 20);
      this.typeLabel.TabIndex = 0;
      this.typeLabel.TabStop = false;
      // 
      // messageTextBox
      // 
      this.messageTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.messageTextBox.EditValue = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor in " +
    "cididunt ut labore et dolore magna aliqua.";
      this.messageTextBox.Location = new System.Drawing.Point(3, 3);
      this.messageTextBox.Name = "messageTextBox";
      this.messageTextBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.messageTextBox.Properties.ReadOnly = true;
      this.messageTextBox.Size = new System.Drawing.Size(378, 41);
      this.messageTextBox.TabIndex = 0;
      this.messageTextBox.TabStop = false;
      // 
      // leftPanel
      // 
      this.leftPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.leftPanel.Controls.Add(this.pictureBox);
      this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
      this.leftPanel.Location = new System.Drawing.Point(0, 0);
      this.leftPanel.Name = "leftPanel";
      this.leftPanel.Size = new System.Drawing.Size(38, 73);
      this.leftPanel.TabIndex = 2;
      // 
      // topSidePanel
      // 
      this.topSidePanel.BorderThickness = 0;
      this.topSidePanel.Controls.Add(this.typeLabel);
      this.topSidePanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.topSidePanel.Location = new System.Drawing.Point(38, 0);
      this.topSidePanel.Name = "topSidePanel";
      this.topSidePanel.Padding = new System.Windows.Forms.Padding(3);
      this.topSidePanel.Size = new System.Drawing.Size(384, 26);
      this.topSidePanel.TabIndex = 0;
      this.topSidePanel.TabStop = false;
      // 
      // mainSidePanel
      // 
      this.mainSidePanel.BorderThickness = 0;
      this.mainSidePanel.Controls.Add(this.messageTextBox);
      this.mainSidePanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainSidePanel.Location = new System.Drawing.Point(38, 26);
      this.mainSidePanel.Name = "mainSidePanel";
      this.mainSidePanel.Padding = new System.Windows.Forms.Padding(3);
      this.mainSidePanel.Size = new System.Drawing.Size(384, 47);
      this.mainSidePanel.TabIndex = 1;
      this.mainSidePanel.TabStop = false;
      // 
      // ExceptionControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mainSidePanel);
      this.Controls.Add(this.topSidePanel);
      this.Controls.Add(this.leftPanel);
      this.Name = "ExceptionControl";
      this.Size = new System.Drawing.Size(422, 73);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.typeLabel.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.messageTextBox.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.leftPanel)).EndInit();
      this.leftPanel.ResumeLayout(false);
      this.topSidePanel.ResumeLayout(false);
      this.mainSidePanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
    private DevExpress.XtraEditors.PictureEdit pictureBox;
    private DevExpress.XtraEditors.MemoEdit typeLabel;
    private DevExpress.XtraEditors.MemoEdit messageTextBox;
    private DevExpress.XtraEditors.PanelControl leftPanel;
    private DevExpress.XtraEditors.SidePanel topSidePanel;
    private DevExpress.XtraEditors.SidePanel mainSidePanel;
  }
}
