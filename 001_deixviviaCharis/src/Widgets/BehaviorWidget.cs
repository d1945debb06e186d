/*
 * Sizes the widget to fit its first toolbar button, side panels and fixed margins, adding 24
 * pixels when the label is a tab. It then makes that the minimum size and removes the widget from
 * the tab order.
 */
using System.Windows.Forms;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.WidgetLayout;

namespace de.ixvivia.Charis.Widgets {
  public class BehaviorWidget : Widget {

    public override void SetEditable() {
      base.SetEditable();
      TabStop = false;
    }

    public override void Configure(object model, bool preview) {
      base.Configure(model, preview);
      Width = LeftSidePanel.Width + FirstToolbarButtonWidth() + 20 + RightSidePanel.Width;
      Height = TopSidePanel.Height + 6 + FirstToolbarButtonHeight() + (LabelPosition == LabelPosition.AsTab ? 24 : 0);
      DisableTabstop();
      MinWidth = Width;
      MinHeight = Height;
    }
  }
}
