/*
 * A panel that works as a flat button, with a text label on the left and an icon on the right.
 * Clicks on either child are raised as the panel's own Click. Pointing at the panel or at either
 * child switches to hover colours, and leaving restores the resting colours. Disabling the panel
 * greys the text. Dispose unhooks every handler and disposes the current image.
 */
namespace de.ixvivia.Charis.Controls {
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  public sealed class BehaviorButton : Panel {
    /// <summary>
    /// Resting background, set in the constructor and restored on every mouse leave, so hover never
    /// leaves a lasting colour.
    /// </summary>
    private readonly Color backColor = Color.FromArgb(238, 243, 250);

    public BehaviorButton() {
      this.BackColor = this.backColor;

      // The label spans x 3 to 88 and the picture starts at x 88, so the two sit side by side
      // without overlapping.
      this.label = new Label {
        AutoEllipsis  = true,
          BackColor   = Color.Transparent,
          ForeColor   = ColorPalette.BehaviorButtonForeColor,
          Location    = new Point(3, 3),
          Size        = new Size(85, 28),
          TabStop     = false
      };

      this.pictureBox = new PictureBox {
        Location   = new Point(88, 1),
          Size     = new Size(24, 24),
          SizeMode = PictureBoxSizeMode.Zoom
      };

      // Child controls take their own clicks, so without forwarding, a click on the text or icon
      // would never reach Click subscribers of the button.
      this.label.Click      += this.Label_Click;
      this.pictureBox.Click += this.PictureBox_Click;

      this.Controls.Add(this.label);
      this.Controls.Add(this.pictureBox);

      // WinForms raises MouseLeave on the panel when the pointer moves onto a child, so the
      // children need the same handlers to keep the hover look while over them.
      this.label.MouseEnter      += this.BehaviorButton_MouseEnter;
      this.label.MouseLeave      += this.BehaviorButton_MouseLeave;
      this.pictureBox.MouseEnter += this.BehaviorButton_MouseEnter;
      this.pictureBox.MouseLeave += this.BehaviorButton_MouseLeave;
      this.MouseEnter            += this.BehaviorButton_MouseEnter;
      this.MouseLeave            += this.BehaviorButton_MouseLeave;

      this.EnabledChanged += this.BehaviorButton_EnabledChanged;
    }

    private readonly PictureBox pictureBox;
    private readonly Label label;

    protected override void Dispose(bool disposing) {
      this.label.Click      -= this.Label_Click;
      this.pictureBox.Click -= this.PictureBox_Click;

      this.label.MouseEnter        -= this.BehaviorButton_MouseEnter;
      this.label.MouseLeave        -= this.BehaviorButton_MouseLeave;
      this.pictureBox.MouseEnter   -= this.BehaviorButton_MouseEnter;
      this.pictureBox.MouseLeave   -= this.BehaviorButton_MouseLeave;
      this.MouseEnter              -= this.BehaviorButton_MouseEnter;
      this.MouseLeave              -= this.BehaviorButton_MouseLeave;
      this.EnabledChanged          -= this.BehaviorButton_EnabledChanged;

      // Whatever image was assigned is disposed with the button, so an image instance shared with
      // other controls becomes unusable once this button is disposed.
      this.Image?.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// Text is stored only in the inner label; the panel's own Text stays unused.
    /// </summary>
    public override string Text {
      get {
        return this.label.Text;
      }

      set {
        this.label.Text = value;
      }
    }

    public Image Image {
      get {
        return this.pictureBox.Image;
      }

      set {
        this.pictureBox.Image = value;
      }
    }

    public bool RequiresValidity { get; set; }

    private void BehaviorButton_EnabledChanged(object sender, EventArgs e) {
      if (this.Enabled) {
        this.label.ForeColor = ColorPalette.BehaviorButtonForeColor;
      } else {
        this.label.ForeColor = ColorPalette.LabelForeColorDisabled;
      }
    }

    private void Label_Click(object sender, EventArgs e) {
      this.OnClick(EventArgs.Empty);
    }

    private void PictureBox_Click(object sender, EventArgs e) {
      this.OnClick(EventArgs.Empty);
    }

    private void BehaviorButton_MouseEnter(object sender, EventArgs e) {
      this.label.ForeColor = ColorPalette.BehaviorButtonForeColorHover;

      // AccentColor2 is nullable; when no accent is set, the palette's hover colour is used.
      this.BackColor = de.ixvivia.Charis.Application.AccentColor2 ?? ColorPalette.BehaviorButtonBackColorHover;
    }

    private void BehaviorButton_MouseLeave(object sender, EventArgs e) {
      this.label.ForeColor = ColorPalette.BehaviorButtonForeColor;
      this.BackColor       = this.backColor;
    }
  }
}
