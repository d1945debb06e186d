// Stand-in for the DevExpress XtraGauges state indicators that de.ixvivia.Charis uses (its traffic
// light): a control that draws each indicator as a lamp in the colour of its state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGauges.Core.Base;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraGauges.Win.Gauges.State;

namespace DevExpress.XtraGauges.Core.Base {
  public struct PointF2D {
    public PointF2D(float x, float y) {
      X = x;
      Y = y;
    }

    public float X { get; set; }
    public float Y { get; set; }
  }
}

namespace DevExpress.XtraGauges.Core.Model {
  public enum StateIndicatorShapeType { ElectricLight1, ElectricLight2, ElectricLight3, ElectricLight4 }

  public class IndicatorState {
    public StateIndicatorShapeType ShapeType { get; set; }
  }

  public class IndicatorStateCollection : CollectionBase {
    public IndicatorState this[int index] => (IndicatorState)List[index];
    public int Add(IndicatorState state) => List.Add(state);
  }
}

namespace DevExpress.XtraGauges.Win.Gauges.State {
  public class StateIndicatorComponent : Component {
    int stateIndex;
    internal StateIndicatorGauge Gauge { get; set; }
    public PointF2D Center { get; set; }
    public SizeF Size { get; set; }
    public IndicatorStateCollection States { get; } = new IndicatorStateCollection();
    public int StateIndex { get => stateIndex; set { stateIndex = value; Gauge?.Changed(); } }

    /// <summary>Light 1 is off; lights 2, 3 and 4 are red, amber and green.</summary>
    internal Color Color {
      get {
        if (stateIndex < 0 || stateIndex >= States.Count)
          return Color.DimGray;
        // Only a flat colour stands for the shape type here, whereas DevExpress draws the lamp
        // shape itself.
        return States[stateIndex].ShapeType switch {
          StateIndicatorShapeType.ElectricLight2 => Color.Red,
          StateIndicatorShapeType.ElectricLight3 => Color.Orange,
          StateIndicatorShapeType.ElectricLight4 => Color.LimeGreen,
          _ => Color.DimGray
        };
      }
    }
  }

  public class StateIndicatorGauge : Component {
    int updating;
    internal Win.GaugeControlBase Control { get; set; }
    internal readonly List<StateIndicatorComponent> Indicators = new List<StateIndicatorComponent>();
    public Rectangle Bounds { get; set; }

    public StateIndicatorComponent AddIndicator() {
      var indicator = new StateIndicatorComponent { Gauge = this };
      Indicators.Add(indicator);
      return indicator;
    }

    public void BeginUpdate() => updating++;

    public void EndUpdate() {
      updating--;
      Changed();
    }

    internal void Changed() {
      if (updating == 0)
        Control?.Invalidate();
    }
  }
}

namespace DevExpress.XtraGauges.Win {
  public class GaugeControlBase : Control {
    readonly List<StateIndicatorGauge> gauges = new List<StateIndicatorGauge>();

    public GaugeControlBase() {
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
    }

    public BorderStyles BorderStyle { get; set; }

    public StateIndicatorGauge AddStateIndicatorGauge() {
      var gauge = new StateIndicatorGauge { Control = this };
      gauges.Add(gauge);
      return gauge;
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      foreach (var gauge in gauges)
        foreach (var indicator in gauge.Indicators) {
          // Each indicator fills the whole gauge Bounds and its Center and Size go unused, so
          // later indicators cover earlier ones, whereas DevExpress places and sizes each
          // indicator by its Center and Size.
          var r = gauge.Bounds;
          using (var brush = new SolidBrush(indicator.Color))
            e.Graphics.FillEllipse(brush, r);
          e.Graphics.DrawEllipse(Pens.Black, r);
        }
      if (BorderStyle != BorderStyles.NoBorder)
        ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
    }
  }

  public class GaugeControl : GaugeControlBase { }
}
