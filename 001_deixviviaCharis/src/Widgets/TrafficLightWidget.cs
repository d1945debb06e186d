/*
 * Shows an integer property as three lamps drawn by a DevExpress gauge control, with at most one
 * lamp lit for each value. Configure builds the control and keeps the three indicators. The Value
 * setter switches their state indices. Both load paths read the property as int? on the main
 * form's thread before assigning Value, and the widget is kept out of the tab order.
 */
using System.Drawing;
using System.Reflection;
using Serilog;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Win;
using DevExpress.XtraGauges.Win.Gauges.State;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Widgets
{
    class TrafficLightWidget : Widget
    {
        #region private
        /// <summary>
        /// Lamps in left-to-right order, each holding the four states added in addGauge; state
        /// index 0 is the rest state for all of them.
        /// </summary>
        private StateIndicatorComponent stateIndicator0;
        private StateIndicatorComponent stateIndicator1;
        private StateIndicatorComponent stateIndicator2;
        #endregion private

        #region public
        /// <summary>
        /// Value 0 sets the first lamp to state 1, 1 sets the middle lamp to state 2 and 2 sets the
        /// last lamp to state 3, with the other two lamps at state 0. Null or any other number puts
        /// all three at state 0, so each lamp lights in a shape of its own.
        /// </summary>
        public int? Value
        {
            set
            {
                if (value != null)
                    switch (value)
                    {
                        case 0:
                            stateIndicator0.StateIndex = 1;
                            stateIndicator1.StateIndex = 0;
                            stateIndicator2.StateIndex = 0;
                            return;
                        case 1:
                            stateIndicator0.StateIndex = 0;
                            stateIndicator1.StateIndex = 2;
                            stateIndicator2.StateIndex = 0;
                            return;
                        case 2:
                            stateIndicator0.StateIndex = 0;
                            stateIndicator1.StateIndex = 0;
                            stateIndicator2.StateIndex = 3;
                            return;
                    }

                stateIndicator0.StateIndex = 0;
                stateIndicator1.StateIndex = 0;
                stateIndicator2.StateIndex = 0;
            }
        }

        public override void SetEditable()
        {
            base.SetEditable();
            // Stays out of the tab order even when editable; the lamps take no input in this
            // class.
            TabStop = false;
        }
        #endregion public

        #region protected
        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);

            // Without a model the control is 85 by 33 pixels, room for the three 20-pixel lamps
            // placed by addGauge.
            var height = Model?.Height ?? 33;
            var width = Model?.Width ?? 85;

            GaugeControl gaugeControl = new GaugeControl();
            gaugeControl.Size = new Size(width, height);
            gaugeControl.BackColor = Color.FromArgb(238, 243, 250);
            gaugeControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;

            // Lamps start at x 6, 32 and 58, which are 26 apart and leave 6 pixels between
            // 20-pixel lamps; the last lamp ends at 78, inside the default width of 85.
            stateIndicator0 = addGauge(gaugeControl, 6);
            stateIndicator1 = addGauge(gaugeControl, 32);
            stateIndicator2 = addGauge(gaugeControl, 58);

            ValueControl = gaugeControl;
            DisableTabstop();
            MinWidth = Width;
            MinHeight = Height;
        }

        public override void RefreshFrontendValueFromObject()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            #endregion dispose-pattern

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshFrontendValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            // Any property value that is not a boxed int, such as a long, becomes null and sets
            // all lamps to state 0.
            Value = CurrentObject?.GetProperty(AttributeName) as int?;

            base.RefreshFrontendValueFromObject();
        }
        #endregion protected

        #region private
        private static StateIndicatorComponent addGauge(GaugeControlBase gaugeControl, int x)
        {
            var gauge = gaugeControl.AddStateIndicatorGauge();
            // BeginUpdate and EndUpdate batch the setup so the gauge applies it as one change.
            gauge.BeginUpdate();
            // Each lamp is a 20 by 20 square at vertical offset 6.
            gauge.Bounds = new Rectangle(x, 6, 20, 20);
            var indicator0 = gauge.AddIndicator();
            // States are cleared first so the indicator holds exactly the four shapes added below,
            // indexed 0 to 3 in the order the Value setter expects.
            indicator0.States.Clear();
            indicator0.Center = new PointF2D(124, 124);
            indicator0.Size = new SizeF(200, 200);
            indicator0.States.Add(new IndicatorState { ShapeType = StateIndicatorShapeType.ElectricLight1 });
            indicator0.States.Add(new IndicatorState { ShapeType = StateIndicatorShapeType.ElectricLight2 });
            indicator0.States.Add(new IndicatorState { ShapeType = StateIndicatorShapeType.ElectricLight3 });
            indicator0.States.Add(new IndicatorState { ShapeType = StateIndicatorShapeType.ElectricLight4 });
            indicator0.StateIndex = 0;
            gauge.EndUpdate();
            return indicator0;
        }

        protected override void AssignValueFromObject()
        {
            #region dispose-pattern
            if (Disposing) return;
            if (IsDisposed) return;
            if (!Visible) return;
            #endregion dispose-pattern

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(new System.Windows.Forms.MethodInvoker(AssignValueFromObject));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            base.AssignValueFromObject();

            Value = CurrentObject?.GetProperty(AttributeName) as int?;
        }
        #endregion private
    }
}
