namespace de.ixvivia.Charis.Forms
{
    partial class MyEntryPointsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MyEntryPointsForm));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("administration of some things", 0);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("administration of other things", 1);
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("yet another administration", 2);
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("administration of things", 3);
            this.largeImageList = new System.Windows.Forms.ImageList(this.components);
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.userEntryPointsListView = new System.Windows.Forms.ListView();
            this.mainPanel = new DevExpress.XtraEditors.SidePanel();
            this.bottomPanel = new DevExpress.XtraEditors.SidePanel();
            this.paddingPanel = new DevExpress.XtraEditors.SidePanel();
            this.versionLabel = new DevExpress.XtraEditors.LabelControl();
            this.progressbarPanel = new DevExpress.XtraEditors.SidePanel();
            this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.infoButton = new DevExpress.XtraEditors.SimpleButton();
            this.mainPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.paddingPanel.SuspendLayout();
            this.progressbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // largeImageList
            // 
            this.largeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("largeImageList.ImageStream")));
            this.largeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.largeImageList.Images.SetKeyName(0, "000_star.png");
            this.largeImageList.Images.SetKeyName(1, "001_menu.png");
            this.largeImageList.Images.SetKeyName(2, "002_monitor.png");
            this.largeImageList.Images.SetKeyName(3, "003_grid.png");
            this.largeImageList.Images.SetKeyName(4, "004_person.png");
            this.largeImageList.Images.SetKeyName(5, "005_rocket.png");
            this.largeImageList.Images.SetKeyName(6, "006_lock.png");
            this.largeImageList.Images.SetKeyName(7, "007_feather.png");
            this.largeImageList.Images.SetKeyName(8, "008_database.png");
            this.largeImageList.Images.SetKeyName(9, "009_product.png");
            this.largeImageList.Images.SetKeyName(10, "100_document.png");
            this.largeImageList.Images.SetKeyName(11, "101_document_list.png");
            this.largeImageList.Images.SetKeyName(12, "102_document_euro.png");
            this.largeImageList.Images.SetKeyName(13, "200_family.png");
            this.largeImageList.Images.SetKeyName(14, "210_export.png");
            this.largeImageList.Images.SetKeyName(15, "211_open_in.png");
            this.largeImageList.Images.SetKeyName(16, "220_information_details.png");
            this.largeImageList.Images.SetKeyName(17, "221_id_badge.png");
            this.largeImageList.Images.SetKeyName(18, "230_add.png");
            this.largeImageList.Images.SetKeyName(19, "230_add_dark_sea_green.png");
            this.largeImageList.Images.SetKeyName(20, "231_multiply.png");
            this.largeImageList.Images.SetKeyName(21, "231_multiply_red.png");
            this.largeImageList.Images.SetKeyName(22, "232_trash_can.png");
            this.largeImageList.Images.SetKeyName(23, "232_trash_can_gray.png");
            this.largeImageList.Images.SetKeyName(24, "232_trash_can_red.png");
            this.largeImageList.Images.SetKeyName(25, "240_up.png");
            this.largeImageList.Images.SetKeyName(26, "240_up_blue.png");
            this.largeImageList.Images.SetKeyName(27, "241_down.png");
            this.largeImageList.Images.SetKeyName(28, "241_down_blue.png");
            this.largeImageList.Images.SetKeyName(29, "250_gear.png");
            this.largeImageList.Images.SetKeyName(30, "251_error.png");
            this.largeImageList.Images.SetKeyName(31, "252_checklist.png");
            this.largeImageList.Images.SetKeyName(32, "253_machine.png");
            this.largeImageList.Images.SetKeyName(33, "254_cube.png");
            this.largeImageList.Images.SetKeyName(34, "255_cube_dotted.png");
            this.largeImageList.Images.SetKeyName(35, "301_number.png");
            this.largeImageList.Images.SetKeyName(36, "300_numbering.png");
            this.largeImageList.Images.SetKeyName(37, "104_preview_document.png");
            this.largeImageList.Images.SetKeyName(38, "103_copy_document.png");
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Caption = "barStaticItem1";
            this.barStaticItem1.Id = 1;
            this.barStaticItem1.Name = "barStaticItem1";
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Name = "ribbonPage1";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            // 
            // userEntryPointsListView
            // 
            this.userEntryPointsListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.userEntryPointsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userEntryPointsListView.HideSelection = false;
            this.userEntryPointsListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4});
            this.userEntryPointsListView.LargeImageList = this.largeImageList;
            this.userEntryPointsListView.Location = new System.Drawing.Point(0, 0);
            this.userEntryPointsListView.Name = "userEntryPointsListView";
            this.userEntryPointsListView.OwnerDraw = true;
            this.userEntryPointsListView.Size = new System.Drawing.Size(609, 103);
            this.userEntryPointsListView.TabIndex = 0;
            this.userEntryPointsListView.UseCompatibleStateImageBehavior = false;
            this.userEntryPointsListView.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.userEntryPointsListView_DrawItem);
            this.userEntryPointsListView.ItemActivate += new System.EventHandler(this.UserEntryPointsListView_ItemActivate);
            this.userEntryPointsListView.Enter += new System.EventHandler(this.UserEntryPointsListView_Enter);
            // 
            // mainPanel
            // 
            this.mainPanel.AllowResize = false;
            this.mainPanel.BorderThickness = 0;
            this.mainPanel.Controls.Add(this.userEntryPointsListView);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(609, 103);
            this.mainPanel.TabIndex = 2;
            this.mainPanel.Text = "sidePanel1";
            // 
            // bottomPanel
            // 
            this.bottomPanel.AllowResize = false;
            this.bottomPanel.BorderThickness = 0;
            this.bottomPanel.Controls.Add(this.paddingPanel);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 103);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(609, 22);
            this.bottomPanel.TabIndex = 3;
            this.bottomPanel.Text = "sidePanel2";
            // 
            // paddingPanel
            // 
            this.paddingPanel.AllowResize = false;
            this.paddingPanel.BorderThickness = 0;
            this.paddingPanel.Controls.Add(this.versionLabel);
            this.paddingPanel.Controls.Add(this.progressbarPanel);
            this.paddingPanel.Controls.Add(this.infoButton);
            this.paddingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.paddingPanel.Location = new System.Drawing.Point(0, 0);
            this.paddingPanel.Name = "paddingPanel";
            this.paddingPanel.Padding = new System.Windows.Forms.Padding(3);
            this.paddingPanel.Size = new System.Drawing.Size(609, 22);
            this.paddingPanel.TabIndex = 1;
            this.paddingPanel.Text = "sidePanel1";
            // 
            // versionLabel
            // 
            this.versionLabel.Appearance.Options.UseTextOptions = true;
            this.versionLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.versionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.versionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.versionLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.versionLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.versionLabel.Location = new System.Drawing.Point(119, 3);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(487, 16);
            this.versionLabel.TabIndex = 2;
            this.versionLabel.Text = "Version: 0.0.0.0";
            // 
            // progressbarPanel
            // 
            this.progressbarPanel.AllowResize = false;
            this.progressbarPanel.BorderThickness = 0;
            this.progressbarPanel.Controls.Add(this.progressBar);
            this.progressbarPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.progressbarPanel.Location = new System.Drawing.Point(19, 3);
            this.progressbarPanel.Name = "progressbarPanel";
            this.progressbarPanel.Padding = new System.Windows.Forms.Padding(2);
            this.progressbarPanel.Size = new System.Drawing.Size(100, 16);
            this.progressbarPanel.TabIndex = 2;
            this.progressbarPanel.Text = "sidePanel1";
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Left;
            this.progressBar.Location = new System.Drawing.Point(2, 2);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(135, 12);
            this.progressBar.TabIndex = 1;
            // 
            // infoButton
            // 
            this.infoButton.Appearance.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.infoButton.Appearance.ForeColor = System.Drawing.Color.DimGray;
            this.infoButton.Appearance.Options.UseFont = true;
            this.infoButton.Appearance.Options.UseForeColor = true;
            this.infoButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.infoButton.Location = new System.Drawing.Point(3, 3);
            this.infoButton.Name = "infoButton";
            this.infoButton.Size = new System.Drawing.Size(16, 16);
            this.infoButton.TabIndex = 0;
            this.infoButton.TabStop = false;
            this.infoButton.Text = "i";
            this.infoButton.Click += new System.EventHandler(this.infoButton_ButtonClick);
            // 
            // MyEntryPointsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(609, 125);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.bottomPanel);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("MyEntryPointsForm.IconOptions.Icon")));
            this.KeyPreview = true;
            this.Name = "MyEntryPointsForm";
            this.Text = "charis";
            this.Load += new System.EventHandler(this.MyEntryPointsForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MyEntryPointsForm_KeyDown);
            this.mainPanel.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.paddingPanel.ResumeLayout(false);
            this.progressbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.progressBar.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList largeImageList;
        private DevExpress.XtraBars.BarStaticItem barStaticItem1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private System.Windows.Forms.ListView userEntryPointsListView;
        private DevExpress.XtraEditors.SidePanel mainPanel;
        private DevExpress.XtraEditors.SidePanel bottomPanel;
        private DevExpress.XtraEditors.LabelControl versionLabel;
        private DevExpress.XtraEditors.ProgressBarControl progressBar;
        private DevExpress.XtraEditors.SimpleButton infoButton;
        private DevExpress.XtraEditors.SidePanel paddingPanel;
        private DevExpress.XtraEditors.SidePanel progressbarPanel;
    }
}
