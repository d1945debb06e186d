/*
 * Supplies fixed selection and highlight colours, and helpers that classify a colour by its HSL
 * brightness or blend two colours.
 */
using System.Drawing;

namespace de.ixvivia.Charis.Tools {
  public static class ColorExtension {
    public static Color ForeColorSelected => Color.White;
    public static Color ForeColorSelectedDark => Color.Black;
    public static Color ForeColorSelectedLight => Color.White;
    public static Color HighlighColor1 => Color.FromArgb(0, 159, 224);
    public static Color HighlighColor2 => Color.FromArgb(153, 217, 243);
    public static Color BackColor => SystemColors.Window;

    /// <summary>
    /// GetBrightness returns 0..1; below 0.35 counts as dark, above 0.75 as bright, and anything in
    /// between is neither.
    /// </summary>
    public static bool IsDark(this Color color) => color.GetBrightness() < 0.35f;

    public static bool IsBright(this Color color) => color.GetBrightness() > 0.75f;

    /// <summary>
    /// Mixes in amount (0..1) of other, e.g. 0.5 gives the middle of both colours.
    /// </summary>
    public static Color Blend(this Color color, Color other, double amount) {
      // Each channel moves linearly toward other and is truncated: a=0, b=255, amount 0.5 gives
      // 127. Amounts outside 0..1 are not clamped, and a channel outside 0..255 makes
      // Color.FromArgb throw.
      int mix(int a, int b) => (int)(a + (b - a) * amount);
      return Color.FromArgb(mix(color.A, other.A), mix(color.R, other.R), mix(color.G, other.G), mix(color.B, other.B));
    }
  }
}
