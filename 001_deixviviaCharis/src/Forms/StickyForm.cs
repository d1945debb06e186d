/*
 * Remembers a form's position, size and maximized state between runs, keeping them as values under
 * keys built from its TechnicalName through RegistryProxy. Load, LocationChanged and SizeChanged
 * are routed into virtual hooks. On load the hooks restore the location first and then the size.
 * Later moves and resizes are saved unless they come from the restore itself or the window is
 * minimized. IgnoreRelocation and IgnoreResizing are the shared state that tells a move made by
 * the code apart from one made by the user.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using de.ixvivia.Charis.Objects;

namespace de.ixvivia.Charis.Forms
{
    public class StickyForm
        : XtraForm
    {
        /// <summary>
        /// When true, every save and restore method returns at once, so nothing is read or written.
        /// </summary>
        public bool IsPreview { get; protected set; }

        /// <summary>
        /// Used as the last part of all three keys, so forms with the same TechnicalName share
        /// their stored placement.
        /// </summary>
        public string TechnicalName { get; protected set; }
        
        /// <summary>
        /// Both flags start true, so the first move and the first resize event after construction
        /// are swallowed and not saved. Each flag is cleared by the next event it covers.
        /// </summary>
        protected bool IgnoreRelocation = true;
        protected bool IgnoreResizing = true;
        
        public StickyForm()
        {
            Load += StickyForm_Load;
            LocationChanged += StickyForm_LocationChanged;
            SizeChanged += StickyForm_SizeChanged;
        }

        /// <summary>
        /// Location is restored before size, so the screen-fit check in RestoreLocation uses the
        /// form's size at that moment, not the stored size.
        /// </summary>
        protected virtual void OnLoaded()
        {
            RestoreLocation();
            RestoreSize();
        }

        protected virtual void OnLocationChanged()
        {
            // This consumes the one-shot flag, so exactly one event is skipped each time it is
            // set.
            if( IgnoreRelocation )
            {
                IgnoreRelocation = false;
                return;
            }
            
            if( WindowState == FormWindowState.Minimized ) 
                return;
            
            SaveCurrentLocation();
        }

        protected virtual void OnSizeChanged()
        {
            if( IgnoreResizing ) 
            {
                IgnoreResizing = false;
                return;
            }
            
            if( WindowState == FormWindowState.Minimized ) 
                return;
            
            SaveCurrentSize();
        }

        /// <summary>
        /// A maximized window stores only the maximized marker and keeps the last normal X and Y.
        /// That way un-maximizing on a later run still has a position.
        /// </summary>
        protected void SaveCurrentLocation()
        {
            if( IsPreview ) 
                return;
            
            if( WindowState == FormWindowState.Minimized ) 
                return;
            
            if( WindowState == FormWindowState.Maximized )
            {
                RegistryProxy.SetSolutionValue( StateKey, "Maximized", 1 );
                
                return;
            }
            
            if( string.IsNullOrEmpty( LocationKey ) ) 
                return;
            
            StoredX = Location.X;
            StoredY = Location.Y;
        }

        protected void SaveCurrentSize()
        {
            if( IsPreview ) 
                return;

            if( WindowState == FormWindowState.Minimized ) 
                return;
            
            if( WindowState == FormWindowState.Maximized )
            {
                RegistryProxy.SetSolutionValue( StateKey, "Maximized", 1 );
                
                return;
            }
            
            // A normal-state resize clears the maximized marker. A move does not clear it.
            RegistryProxy.SetSolutionValue( StateKey, "Maximized", 0 );
            
            if( string.IsNullOrEmpty( SizeKey ) ) 
                return;
            
            bool maximized = WindowState == FormWindowState.Maximized;
            StoredWidth  = maximized ? -1 : Size.Width  ;
            StoredHeight = maximized ? -1 : Size.Height ;
        }

        protected virtual void RestoreLocation()
        {
            if( IsPreview ) return;

            // The stored value is cast with "as int?". Anything that is not an int becomes null
            // and counts as not maximized.
            int? maximized = RegistryProxy.GetSolutionValue( StateKey, "Maximized", 0 ) as int?;

            if( string.IsNullOrEmpty( LocationKey ) ) 
                return;
            
            int? x = StoredX;
            int? y = StoredY;
            if( x == null ) 
                return;
            
            if( y == null ) 
                return;
            
            // The stored position is combined with the current Width and Height to test where the
            // window would land.
            var bounds = new Rectangle( x.Value, y.Value, Width, Height );
            // The first screen whose working area overlaps the rectangle is picked. With no
            // overlap at all, the form keeps the place the framework gave it.
            var screen = Screen.AllScreens.FirstOrDefault( s => s.WorkingArea.IntersectsWith( bounds ) );
            
            if( screen == null ) 
                return;
            
            var intersection = Rectangle.Intersect( screen.WorkingArea, bounds );
            
            // The position is dropped only when the window is cut off and too little of it shows.
            // For example, an 800-pixel-wide form with 150 pixels visible is not moved, while one
            // with 250 pixels visible is.
            if( Width > intersection.Width && intersection.Width < 200 )
            {
                // it doesn't fit on the screen; just give up
                return;
            }
            if( Height > intersection.Height && intersection.Height < 100 )
            {
                // it doesn't fit on the screen; just give up
                return;
            }
            
            // This is set before DesktopBounds is assigned, so the move caused by restoring is not
            // written back as a user move. It is set only when the window really moves, as only
            // then does an event come to clear it.
            if( bounds.Location != DesktopLocation )
                IgnoreRelocation = true;
            DesktopBounds = bounds;
            
            // The stored bounds are applied first, so the window still has a normal position to go
            // back to from maximized.
            if( maximized == 1 )
            {
                IgnoreRelocation = true;
                WindowState = FormWindowState.Maximized;
            }
        }

        protected virtual void RestoreSize()
        {
            if( IsPreview ) return;

            if( string.IsNullOrEmpty( SizeKey ) ) 
                return;
            
            int? width  = StoredWidth;
            int? height = StoredHeight;
            if( width  == null ) return;
            if( height == null ) return;
            
            // IgnoreResizing is set only where the size really changes, as only then does an
            // event come to clear it.
            // A stored -1 in either dimension means maximized. The window is maximized without
            // applying the stored size.
            if( width  == -1 
            ||  height == -1 )
            {
                if( WindowState != FormWindowState.Maximized )
                    IgnoreResizing = true;
                WindowState = FormWindowState.Maximized;
                
                return;
            }
            
            // A stored size below MinimumSize is ignored and the current size is kept.
            if( width  < MinimumSize.Width ) return;
            if( height < MinimumSize.Height ) return;

            if( Size != new Size( width.Value, height.Value ) )
                IgnoreResizing = true;
            Size = new Size( width.Value, height.Value );
        }
        
        protected int? StoredX
        {
            // Reads give null when the key is empty or no int is stored, and callers treat that as
            // nothing saved.
            get => string.IsNullOrEmpty( LocationKey ) ? null : RegistryProxy.GetSolutionValue( LocationKey, "X", null ) as int?;
            // Writes store 0 when given null.
            set => RegistryProxy.SetSolutionValue( LocationKey, "X", value.GetValueOrDefault() );
        }
        
        protected int? StoredY
        {
            get => string.IsNullOrEmpty( LocationKey ) ? null : RegistryProxy.GetSolutionValue( LocationKey, "Y", null ) as int?;
            set => RegistryProxy.SetSolutionValue( LocationKey, "Y", value.GetValueOrDefault() );
        }
        
        protected int? StoredWidth
        {
            get => string.IsNullOrEmpty( SizeKey ) ? null : RegistryProxy.GetSolutionValue( SizeKey, "Width", null ) as int?;
            set => RegistryProxy.SetSolutionValue( SizeKey, "Width", value.GetValueOrDefault() );
        }
        
        protected int? StoredHeight
        {
            get => string.IsNullOrEmpty( SizeKey ) ? null : RegistryProxy.GetSolutionValue( SizeKey, "Height", null ) as int?;
            set => RegistryProxy.SetSolutionValue( SizeKey, "Height", value.GetValueOrDefault() );
        }

        /// <summary>
        /// Location, size and state are kept under three separate keys, each ending in
        /// TechnicalName.
        /// </summary>
        private string LocationKey => "FormLocation\\" + TechnicalName;
        private string SizeKey => "FormSize\\" + TechnicalName;
        private string StateKey => "FormState\\" + TechnicalName;
        
        private void StickyForm_Load( object sender, EventArgs e )
        {
            OnLoaded();
        }
        
        private void StickyForm_LocationChanged( object sender, EventArgs e )
        {
            OnLocationChanged();
        }
        
        private void StickyForm_SizeChanged( object sender, EventArgs e )
        {
            OnSizeChanged();
        }
    }
}
