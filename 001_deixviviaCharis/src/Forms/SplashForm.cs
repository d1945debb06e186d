/*
 * Shows a borderless splash window while Bootstrapper.Run does start-up work on a
 * BackgroundWorker, whose progress text and percentage go to the label and the bar. A one-shot 200
 * ms timer starts that worker. On the UI thread, it then measures sample strings into GuiDefaults
 * and builds one of each of several GuiFactory controls. It also binds a one-item list to a grid
 * placed outside the visible client area. The worker pads its run to at least minDuration, and on
 * completion the form shows "finished" briefly and closes itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Bootstrap;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Tools;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using Serilog;

namespace de.ixvivia.Charis.Forms {
    public class SplashForm : XtraForm {
        /// <summary>
        /// Milliseconds the worker lasts at the least, so the splash stays up at least this long.
        /// </summary>
        private const int minDuration = 1200;

        private IContainer components;
        private PictureBox pictureBox;
        private BackgroundWorker backgroundWorker;
        private Label productLabel;
        private Label ixviviaLabel;
        private ProgressBarControl progressBar;
        private Label progressLabel;
        private GridControl preloadGridControl;
        private GridView gridView1;
        private Timer timer;

        public GridControl PreloadGridControl => preloadGridControl;

        public SplashForm()
        {
            InitializeComponent();
        }

        private void SplashForm_Load(object sender, EventArgs e)
        {
            Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}");
            Cursor = Cursors.WaitCursor;
            productLabel.Text = Product.Identification;
            if (Application.Image != null)
                pictureBox.Image = Application.Image;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick fires only once. The worker starts before the UI-thread
            // work, so bootstrapping and the control setup overlap.
            timer.Enabled = false;
            backgroundWorker.RunWorkerAsync();
            initGuiParameters();
            preloadComponents();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Bootstrapper.Run returns its elapsed milliseconds. For example, 800 leads to a 400
            // ms sleep, reaching the 1200 minimum.
            var milliseconds = Bootstrapper.Run(backgroundWorker);
            if (milliseconds >= minDuration) return;

            Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}, min duration not reached: {milliseconds}");
            System.Threading.Thread.Sleep(minDuration - milliseconds);
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the UI thread by the worker's progress reports; the text comes from
            // UserState and may be null.
            progressLabel.Text = e.UserState as string;
            progressBar.Position = e.ProgressPercentage;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressLabel.Text = "finished";
            // DoEvents lets the "finished" text paint before the 200 ms pause and the close.
            System.Windows.Forms.Application.DoEvents();
            System.Threading.Thread.Sleep(200);
            Close();
        }

        private static void initGuiParameters()
        {
            // Widths and heights come from sample strings measured by GuiFactory. The +13 on the
            // date and yes/no widths adds room beyond the text itself.
            GuiDefaults.TextBoxHeight = GuiFactory.MediumTextEditBestHeight("Üg");
            GuiDefaults.DateTextBoxWidth = GuiFactory.MediumTextEditBestWidth("17.06.1953") + 13;
            GuiDefaults.DateTimeTextBoxWidth = GuiFactory.MediumTextEditBestWidth("2020-10-05 14:19:00");
            GuiDefaults.TimeTextBoxWidth = GuiFactory.MediumTextEditBestWidth("23:59");
            GuiDefaults.IntegerTextBoxWidth = GuiFactory.MediumTextEditBestWidth(12345.ToString());
            GuiDefaults.RealTextBoxWidth = GuiFactory.MediumTextEditBestWidth(123456.78.ToString(FormatStrings.Real));
            GuiDefaults.GuidTextBoxWidth = GuiFactory.MediumTextEditBestWidth("5da9c1ac-5e0b-4380-8bce-b023ab11dcba");
            GuiDefaults.YesNoWidth = GuiFactory.MediumTextEditBestWidth("Nein") + 13;
        }

        private void preloadComponents()
        {
            Log.Debug($"{MethodBase.GetCurrentMethod().Fullname()}");
            var started = DateTime.Now;
            // The created controls are not kept; only the time taken is logged.
            try
            {
                GuiFactory.CreateCheckEdit("Test");
                GuiFactory.CreateGridControl("Test");
                GuiFactory.CreateLookUpEdit();
                GuiFactory.CreateMediumMemoEdit(null);
                GuiFactory.CreateSmallTextEdit(null);
                GuiFactory.CreateMediumTextEdit(null);
                GuiFactory.CreatePictureBox(null);
                GuiFactory.CreateMenuItem(null, "Test", Keys.None);
                preloadGrid();
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), started);
            }
        }

        private void preloadGrid()
        {
            // Reposts itself to the UI thread when called from another thread. From timer_Tick it
            // already runs there and proceeds directly.
            if (InvokeRequired)
            {
                Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
                BeginInvoke((MethodInvoker)preloadGrid);
                return;
            }

            Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");
            var started = DateTime.Now;
            try
            {
                // The grid sits at x 300, outside the 260-wide client area, so the bound row is
                // not visible.
                PreloadGridControl.DataSource = new List<string> { "preload" };
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), started);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(SplashForm));
            pictureBox = new PictureBox();
            backgroundWorker = new BackgroundWorker();
            productLabel = new Label();
            ixviviaLabel = new Label();
            progressBar = new ProgressBarControl();
            progressLabel = new Label();
            preloadGridControl = new GridControl();
            gridView1 = new GridView();
            timer = new Timer(components);
            ((ISupportInitialize)pictureBox).BeginInit();
            ((ISupportInitialize)progressBar.Properties).BeginInit();
            ((ISupportInitialize)preloadGridControl).BeginInit();
            ((ISupportInitialize)gridView1).BeginInit();
            SuspendLayout();
            //
            // pictureBox
            //
            pictureBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pictureBox.Image = (Image)resources.GetObject("pictureBox.Image");
            pictureBox.Location = new Point(10, 59);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(238, 226);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;
            //
            // backgroundWorker
            //
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            //
            // productLabel
            //
            productLabel.AutoSize = true;
            productLabel.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, 0);
            productLabel.ForeColor = Color.FromArgb(0, 0, 0);
            productLabel.Location = new Point(14, 11);
            productLabel.Name = "productLabel";
            productLabel.Size = new Size(63, 9);
            productLabel.TabIndex = 1;
            productLabel.Text = "product (version)";
            //
            // ixviviaLabel
            //
            ixviviaLabel.AutoSize = true;
            ixviviaLabel.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ixviviaLabel.ForeColor = Color.FromArgb(0, 0, 0);
            ixviviaLabel.Location = new Point(15, 23);
            ixviviaLabel.Name = "ixviviaLabel";
            ixviviaLabel.Size = new Size(65, 9);
            ixviviaLabel.TabIndex = 2;
            ixviviaLabel.Text = "by ixvivia GmbH";
            //
            // progressBar
            //
            progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(123, 320);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(125, 19);
            progressBar.TabIndex = 3;
            //
            // progressLabel
            //
            progressLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressLabel.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, 0);
            progressLabel.Location = new Point(10, 305);
            progressLabel.Name = "progressLabel";
            progressLabel.Size = new Size(238, 12);
            progressLabel.TabIndex = 4;
            progressLabel.Text = "progress...";
            progressLabel.TextAlign = ContentAlignment.TopRight;
            //
            // preloadGridControl
            //
            preloadGridControl.Location = new Point(300, 300);
            preloadGridControl.MainView = gridView1;
            preloadGridControl.Name = "preloadGridControl";
            preloadGridControl.Size = new Size(400, 200);
            preloadGridControl.TabIndex = 5;
            preloadGridControl.ViewCollection.AddRange(new BaseView[] { gridView1 });
            //
            // gridView1
            //
            gridView1.GridControl = preloadGridControl;
            gridView1.Name = "gridView1";
            //
            // timer
            //
            timer.Enabled = true;
            timer.Interval = 200;
            timer.Tick += timer_Tick;
            //
            // SplashForm
            //
            ClientSize = new Size(260, 351);
            ControlBox = false;
            Controls.Add(preloadGridControl);
            Controls.Add(progressLabel);
            Controls.Add(progressBar);
            Controls.Add(ixviviaLabel);
            Controls.Add(productLabel);
            Controls.Add(pictureBox);
            FormBorderEffect = FormBorderEffect.Glow;
            FormBorderStyle = FormBorderStyle.None;
            IconOptions.Icon = (Icon)resources.GetObject("SplashForm.IconOptions.Icon");
            IconOptions.ShowIcon = false;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SplashForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Charis bootstrapping...";
            Load += SplashForm_Load;
            ((ISupportInitialize)pictureBox).EndInit();
            ((ISupportInitialize)progressBar.Properties).EndInit();
            ((ISupportInitialize)preloadGridControl).EndInit();
            ((ISupportInitialize)gridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
