/*
 * Shows the current user's entry points as an owner-drawn icon list and starts the selected one
 * when it is activated. Load fills the list, then (for the normal form only) shows version and
 * logging mode, hooks the progress bar to the global amended-values count, starts auto-start
 * entries on a delay and subscribes entries to their quantity changes so red count badges are
 * redrawn. Calls arriving from other threads are marshalled back to the UI thread with BeginInvoke
 * before any control is touched. Custom window messages let another process bring this window to
 * the front or open a given object.
 */
using de.ixvivia.Charis.Forms.Tools;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Bootstrap;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Objects.Values;
using Humanizer;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects.Names;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;
using AssemblyInformation = de.ixvivia.Charis.Tools.AssemblyInformation;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;
using ObjectService = de.ixvivia.Charis.Objects.Abstract.ObjectService;

namespace de.ixvivia.Charis.Forms
{
    /// <summary>
    /// Form to start "My EntryPoints" (personal entry points).
    /// </summary>
    public partial class MyEntryPointsForm : StickyForm, IFocusable
    {
	    #region constants and variables

        /// <summary>
        /// Registering the same string returns the same message id in every process, so other
        /// instances can post this message to this window.
        /// </summary>
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
	    
	    public static readonly int ShowObjectMessage = RegisterWindowMessage("de.ixvivia.Charis.Message.ShowObject");

        private static readonly AssemblyInformation assemblyInfo = new(Product.EntryAssembly);

        /// <summary>
        /// True for the secondary form listing model-data entry points; it skips the bottom panel,
        /// badges, progress and auto-start.
        /// </summary>
        private readonly bool modelData;

        private IList<UserEntryPoint> userEntryPoints = new List<UserEntryPoint>();
        /// <summary>
        /// Filled by initializeContent and used by registerToBadgeValues and Dispose, so it must be
        /// set before either runs.
        /// </summary>
        private IList<UserEntryPoint> userEntryPointsWithQuantityAttribute = new List<UserEntryPoint>();
        /// <summary>
        /// Highest count seen since the count last dropped to zero; the progress bar shows the
        /// current count relative to it.
        /// </summary>
        private int progressBarMax;

        private static readonly Font font12 = new(new FontFamily( "Arial" ), 12, FontStyle.Bold);
        private static readonly Font font10 = new(new FontFamily( "Arial" ), 10, FontStyle.Bold);
        private static readonly Font font08 = new(new FontFamily( "Arial" ), 8, FontStyle.Regular);

        #endregion

        #region constructor/destructor

        /// <summary>
        /// Creates the form.
        /// </summary>
        public MyEntryPointsForm()
        {
	        InitializeComponent();

	        modelData = false;

            TechnicalName = Name;
        }

        /// <summary>
        /// Creates the form for model data.
        /// </summary>
        /// <param name="modelData"><c>true</c>, if the EntryPoints names are modelData, otherwise <c>false</c></param>
        public MyEntryPointsForm( bool modelData )
        {
	        InitializeComponent();

	        this.modelData = modelData;

	        // Prefixing "ModelData" gives the model-data form a TechnicalName that differs from
	        // the normal form's.
	        TechnicalName = $@"ModelData{Name}".TechnicalName();
        }

        #endregion
        
        #region methods

        protected override void WndProc( ref Message message )
        {
	        if ( message.Msg == ShowObjectMessage )
	        {
		        // The message carries no payload; the details are read from
		        // ShowObjectMessageHelper, which holds them outside the message itself.
		        var showObjectMessage = ShowObjectMessageHelper.GetMessage();
		        if ( showObjectMessage == null )
		        {
			        return;
		        }

		        var formView = FormView.ObjectByLoid( showObjectMessage.FormViewLoid, DatabaseSettings.ModelDatabase );
		        // Loads the target through the static ObjectByLoid method of the form view's
		        // entity type; a missing form view or a result that is not an Object stops here.
		        if ( formView?.Entity.CodeType?.InvokeStaticMethod( "ObjectByLoid", showObjectMessage.ObjectLoid ) is not Object targetObject )
		        {
			        return;
		        }

		        // The stored message is deleted only once the target resolved; on the earlier
		        // returns it is left in place.
		        ShowObjectMessageHelper.DeleteMessage();

		        formView.Show( targetObject, null );

		        return;
	        }

	        // Both handled messages return without reaching base.WndProc.
	        if ( message.Msg == InstanceMutex.BringToFrontWindowMessage )
	        {
		        Show();

		        this.Restore();

		        if ( modelData )
		        {
			        bringToFront();
		        }
		        else
		        {
			        // The normal form brings itself forward from a pool thread after a short
			        // delay; the model-data form does it at once.
			        ThreadPool.QueueUserWorkItem( bringToFrontAsync );
		        }

		        return;
	        }

	        base.WndProc( ref message );
        }

        private void bringToFrontAsync( object state )
        {
	        Thread.Sleep( 200 );
	        bringToFront();
        }

        private void bringToFront()
        {
            // Needed because bringToFrontAsync runs on a pool thread; the call re-enters through
            // BeginInvoke on the UI thread.
            if (InvokeRequired)
            {
	            BeginInvoke( new MethodInvoker( bringToFront ) );
	            return;
            }

            SetForegroundWindow(Handle);
            // show the form window on the top of all other windows
		    Focus();
        }

        /// <summary>
        /// Null when nothing is selected or the selected item's Tag is not a UserEntryPoint.
        /// </summary>
        private UserEntryPoint SelectedUserEntryPoint => userEntryPointsListView.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as UserEntryPoint;

	    private void MyEntryPointsForm_KeyDown( object sender, KeyEventArgs e )
        {
            // KeyPreview is set on the form, so these keys arrive here before the focused list
            // view sees them.
            switch (e.KeyData)
            {
                case Keys.Escape:
                    Close();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.F8:
                    showModelDataEntryPointsForm();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                case Keys.F11:
                    showInfoForm();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;

                // error
	            case Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            // The log-level cases compare the full KeyData value, so a case only matches
		            // when exactly that combination, including Control, is pressed.
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Error;
		            updateVersionLabel();
		            break;

				// warning
	            case Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Warning;
		            updateVersionLabel();
		            break;

				// information
	            case Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
		            updateVersionLabel();
		            break;

				// debug
	            case Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
		            updateVersionLabel();
		            break;

	            // verbose
	            case Keys.LButton | Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
		            // Plain verbose switches SQL logging off, while the next case switches it on,
		            // so the label can tell the two apart.
		            Bootstrapper.LogSql = false;
		            updateVersionLabel();
		            break;

	            // verbose + SQL
                case Keys.RButton | Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control:
		            Bootstrapper.LogSql = true;
		            Bootstrapper.LoggingLevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Verbose;
		            updateVersionLabel();
		            break;
            }
        }

        private static void showInfoForm()
        {
	        new InfoForm().Show();
        }

        private void MyEntryPointsForm_Load( object sender, EventArgs e )
        {
            // Only names the thread when it has no name yet, because a thread name can be set just
            // once.
            if( Thread.CurrentThread.Name == null )
                Thread.CurrentThread.Name = "GUI";

            Icon = Application.Icon;

            updateTitle();

            initializeContent();

            if (modelData)
            {
	            // The model-data form stops here, so it never subscribes to the static count
	            // event, badges or auto-start.
	            bottomPanel.Visible = false;
	            return;
            }
            
            updateVersionLabel();
            bottomPanel.Visible = true;

            // Passing zero hides the progress bar and resets its maximum before any real count
            // arrives.
            amendedValuesCountChanged( 0 );

            if (DatabaseSettings.ModelIsCore)
            {
                showModelDataEntryPointsForm();
            }

            // Auto-start runs on a pool thread after a 100 ms pause so Load can finish first;
            // activateAutoStart then hops back to the UI thread.
            ThreadPool.QueueUserWorkItem(showAutoStartForm);

            registerToBadgeValues();

            ObjectService.AmendedValuesCountChanged += amendedValuesCountChanged;

            // bring into foreground on first start
            ThreadPool.QueueUserWorkItem( bringToFrontAsync );
        }

        private void updateVersionLabel()
        {
	        var level = Bootstrapper.LoggingLevelSwitch.MinimumLevel;

	        // Information maps to null, so only the version is shown; any level not named in the
	        // chain falls through to the two verbose texts.
	        var mode = level == Serilog.Events.LogEventLevel.Error ? "Error"
		        : level == Serilog.Events.LogEventLevel.Warning ? "Warning"
		        : level == Serilog.Events.LogEventLevel.Information ? null
		        : level == Serilog.Events.LogEventLevel.Debug ? "Debug"
		        : Bootstrapper.LogSql ? "Verbose (SQL)"
		        : "Verbose"
		        ;

	        versionLabel.Text = string.IsNullOrEmpty( mode ) ? $@"Version: {assemblyInfo.VersionFull}" : $@"Logging: {mode} | Version: {assemblyInfo.VersionFull}";
        }

        private void amendedValuesCountChanged( int count )
        {
	        // Counts raised after the form is closed are dropped here before BeginInvoke is
	        // attempted on a disposed form.
	        if (Disposing)
	        {
		        return;
	        }

	        if (IsDisposed)
	        {
		        return;
	        }

	        if ( InvokeRequired )
			{
		        Serilog.Log.Verbose($@"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
		        BeginInvoke( new MethodInvoker( () => amendedValuesCountChanged( count ) ) );
				return;
			}

			Serilog.Log.Verbose( $@"{MethodBase.GetCurrentMethod().Fullname()}, invoked" );

	        // Example: counts 8 then 3 keep the maximum at 8, so the position comes from 3 against
	        // 8; a later 0 hides the bar and clears the maximum to 0.
	        if ( count >= progressBarMax  )
	        {
		        progressBarMax = count;
	        }
	        
	        if ( count == 0 )
			{
				progressBar.Visible = false;
				progressBar.Position = 0;
				progressBarMax = 0;
				return;
			}

            if ( progressBar.Visible == false )
			{
				progressBar.Visible = true;
			}
				
			progressBar.Position = count.PercentageFrom(progressBarMax);
        }

        private void UserEntryPointsListView_ItemActivate( object sender, EventArgs e )
        {
            // The wait cursor is reset in finally even when Activate throws.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                var userEntryPoint = SelectedUserEntryPoint;
                if ( userEntryPoint == null )
                {
	                return;
                }

                userEntryPoint.Activate();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void UserEntryPointsListView_Enter( object sender, EventArgs e )
        {
            if ( userEntryPointsListView.Items.Count == 0 )
            {
	            return;
            }
            if (userEntryPointsListView.SelectedItems.Count != 0)
            {
	            return;
            }
            
            // Selecting the first item on entry gives Enter-key activation a target when nothing
            // was selected yet.
            userEntryPointsListView.Items[ 0 ].Selected = true;
        }

        private void userEntryPointsListView_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
	        // Default drawing stays on, and the badge is added on top only for items tagged with a
	        // UserEntryPoint.
	        e.DrawDefault = true;
	        if (e.Item.Tag is not UserEntryPoint userEntryPoint)
	        {
		        return;
	        }

	        drawBadge(e, userEntryPoint);
        }

        private void showModelDataEntryPointsForm()
        {
            try
            {
                // The model-data form is opened only when the user database holds at least one
                // entry point with ModelData=1; errors here end silently without a form.
                var modelDataEntryPoints = Object.ObjectsByValue<UserEntryPoint>( "ModelData=1", DatabaseSettings.UserDatabase );
                if ( ( modelDataEntryPoints == null ) || !modelDataEntryPoints.Any() )
                {
                    return;
                }

                new MyEntryPointsForm( true ).Show();
            }
            catch ( Exception )
            {
            }
        }

        private void updateTitle()
        {
            var title = assemblyInfo?.Description ?? assemblyInfo?.Title ?? Product.Identification;
            // Example: a file database "C:\data\shop.db" yields "shop"; SQL Server connections use
            // the database object's own text.
            var dataName = DatabaseSettings.UserDatabase.IsSqlServer
                ? DatabaseSettings.UserDatabase.ToString()
                : Path.GetFileNameWithoutExtension(DatabaseSettings.UserDatabase.File);

            Text = modelData ? $@"model data - {dataName}" : $@"{title} - {dataName}";
        }

        private void initializeContent()
        {
	        // Clearing first removes the sample items the designer adds.
	        userEntryPointsListView.Items.Clear();

            var user = Object.CurrentUser();
            // A missing current user leaves the list null and the method returns with an empty
            // view.
            userEntryPoints = !modelData ? user?.GetUserEntryPoints() : user?.GetModelDataEntryPoints();

            if ((userEntryPoints == null) || !userEntryPoints.Any())
            {
                return;
            }

            userEntryPointsWithQuantityAttribute = userEntryPoints.Where( x => x.QuantityAttribute != null ).ToList();

            foreach ( var userEntryPoint in userEntryPoints )
            {
	            if (userEntryPoint == null)
	            {
		            continue;
	            }

                ListViewItem entryPointItem = new()
                {
	                Tag = userEntryPoint,
                    Text = userEntryPoint.GetLanguageString( Attributes.UserEntryPoint.Name ),
                    ImageIndex = validImageIndex( userEntryPoint.ImageIndex ),
                };

                // A custom image is appended to the shared image list and overrides the index
                // chosen above; with 39 built-in images the first custom one gets index 39.
                var image = userEntryPoint.Image?.GetImage( true );
                if ( image != null )
                {
	                var imageList = userEntryPointsListView.LargeImageList;
	                imageList.Images.Add(image);
	                entryPointItem.ImageIndex =  imageList.Images.Count - 1;
                }

                userEntryPointsListView.Items.Add( entryPointItem );
            }
        }

        private void activateAutoStart()
        {
	        if ( InvokeRequired )
			{
		        Serilog.Log.Verbose($@"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
		        BeginInvoke( new MethodInvoker( activateAutoStart ) );
				return;
			}

			Serilog.Log.Verbose( $@"{MethodBase.GetCurrentMethod().Fullname()}, invoked" );

			foreach ( var item in userEntryPointsListView.Items )
            {
                if ( (item as ListViewItem)?.Tag is not UserEntryPoint userEntryPoint )
                {
	                continue;
                }

                var autoStart = userEntryPoint.AutoStart;
                // Each entry is started in list order only when its AutoStart value reads as true.
                if ( !autoStart.ValueAsBoolean() )
                {
	                continue;
                }

                userEntryPoint.Activate();
            }
        }

        private int validImageIndex( int? index )
        {
            if ( index == null )
                return 0;

            // Example: with 39 images, index 40 falls back to 0, as does a null index.
            if ( index.Value < largeImageList.Images.Count )
                return (int)index;

            return 0;
        }

        private void registerToBadgeValues()
        {
	        if ( !userEntryPointsWithQuantityAttribute.Any() )
	        {
		        return;
	        }
	        
	        foreach ( var userEntryPoint in userEntryPointsWithQuantityAttribute )
	        {
		        var startingObject = userEntryPoint.StartingObject();
		        if ( startingObject == null )
		        {
			        continue;
		        }

		        // Entries whose quantity attribute has a blank technical name get no badge
		        // subscription.
		        if ( string.IsNullOrWhiteSpace( userEntryPoint.QuantityAttribute?.TechnicalName ) )
		        {
			        continue;
		        }

		        userEntryPoint.QuantityAmended += quantityAmended;

		        // The starting object's changes feed the entry point, which raises
		        // QuantityAmended; OnAmended is called once so the first quantity is computed
		        // right away.
		        startingObject.Amended += userEntryPoint.ObjectAmended;
		        startingObject.OnAmended();
	        }
        }

        private void quantityAmended()
        {
	        if ( InvokeRequired )
			{
		        Serilog.Log.Verbose($@"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
		        BeginInvoke( new MethodInvoker( quantityAmended ) );
				return;
			}

			Serilog.Log.Verbose( $@"{MethodBase.GetCurrentMethod().Fullname()}, invoked" );

			// Invalidating repaints all items, and DrawItem redraws each badge with the new
			// quantity.
			userEntryPointsListView.Invalidate();
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the form's own Focus.
        /// </summary>
        bool IFocusable.Focus()
        {
	        return Focus();
        }
        
		private void showAutoStartForm(object state)
		{
			Thread.Sleep(100);
			activateAutoStart();
		}

		private void infoButton_ButtonClick(object sender, EventArgs e)
		{
			showInfoForm();
		}
		#endregion

		#region drawBadge
		private static void drawBadge(DrawListViewItemEventArgs e, UserEntryPoint userEntryPoint)
		{
			if ( userEntryPoint.QuantityAttribute == null )
			{
				return;
			}

			var quantity = userEntryPoint.Quantity.GetValueOrDefault();
			if (quantity == 0)
			{
				return;
			}

			const int limit = 9999;

			// Example: 1234 prints with a group separator, while 12500 goes to Humanizer's metric
			// form with one decimal.
			var text = quantity <= limit ? $@"{quantity:#,##0}" : quantity.ToMetric( decimals: 1 );
			// Fonts by value: below 10 uses 12 pt, 10 to 99 and above 9999 use 10 pt, and 100 to
			// 9999 use 8 pt to fit four digits.
			var font = quantity < 10 ? MyEntryPointsForm.font12 : quantity < 100 ? MyEntryPointsForm.font10 : quantity > limit ? MyEntryPointsForm.font10 : MyEntryPointsForm.font08;
			if (string.IsNullOrWhiteSpace(text))
			{
				Debug.WriteLine(@"Error in MyEntryPointsForm.drawBadge, String is empty.");
				return;
			}

			var size = TextRenderer.MeasureText(text, font);

			using var backgroundBrush = new SolidBrush(Color.Crimson);
			using var foregroundBrush = new SolidBrush(Color.White);

			var rectangle = e.Bounds;

			var border = 3;
			// Example: text measured 30 px wide gives width 25, and the filled box is 25 + 6 wide
			// and the text height + 6 high.
			var width = (int)(size.Width / 1.2);
			var height = size.Height;
			// The badge sits 24 px right of the item's horizontal centre; with bounds X 0 and
			// width 100, x is 74.
			var x = (int)(rectangle.X + (0.5 * rectangle.Width) + 24);
			var y = rectangle.Y + border;

			var graphics = e.Graphics;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;

			graphics.FillRectangle(backgroundBrush, x, y, width + (2 * border), height + (2 * border));
			graphics.DrawString(text, font, foregroundBrush, x + border, y + border);
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The static event and the badge events would otherwise keep the form alive.
			if (disposing)
			{
				ObjectService.AmendedValuesCountChanged -= amendedValuesCountChanged;
				// Only entries in this list were subscribed, and it stays empty for the model-data
				// form, so the loop does nothing there.
				foreach (var userEntryPoint in userEntryPointsWithQuantityAttribute)
				{
					userEntryPoint.QuantityAmended -= quantityAmended;
				}
			}
			base.Dispose(disposing);
		}
        #endregion
    }
}
