/*
 * Panel that skips WinForms' automatic scroll to a newly focused child while a static flag shared
 * by all instances is set.
 */
namespace de.ixvivia.Charis.Controls {
  using System.Drawing;
  using System.Windows.Forms;

  public class CharisSidePanel : Panel {
    public static bool NoAutoScrollToActiveControl = false;

    protected override Point ScrollToControl(Control activeControl) {
      if (!NoAutoScrollToActiveControl) {
        return base.ScrollToControl(activeControl);
      }
      return this.AutoScrollPosition;
    }
  }
}
