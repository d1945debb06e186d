/*
 * Checks two form helpers: ShowAndBringToFront shows a hidden form and ignores a disposed or null
 * one, and a pressed key combination equals the shortcut parsed from its text.
 */
using System.Windows.Forms;
using de.ixvivia.Charis.Forms.Tools;
using de.ixvivia.Charis.Tools;
using Xunit;

namespace de.ixvivia.Charis.Forms.Tools.Tests {
  public class FormsToolsTests {
    [Fact]
    public void ShowAndBringToFrontShowsAHiddenFormAndSkipsADisposedOne() {
      using (var form = new Form()) {
        form.ShowAndBringToFront();
        Assert.True(form.Visible);
        form.Dispose();
        form.ShowAndBringToFront();
        Assert.False(form.Visible);
      }
      ((Form)null).ShowAndBringToFront();
    }

    [Fact]
    public void KeysGiveTheKeyboardShortcutOfTheirText() {
      // The modifiers are given in another order than the text, and the shortcut still prints as
      // Ctrl+Shift+K.
      var pressed = new KeyEventArgs(Keys.K | Keys.Control | Keys.Shift).ToKeyboardShortcut();
      Assert.Equal("Ctrl+Shift+K".ToKeyboardShortcut(), pressed);
      Assert.Equal("Ctrl+Shift+K", pressed.ToString());
      Assert.NotEqual("Ctrl+K".ToKeyboardShortcut(), pressed);
      Assert.NotEqual("Ctrl+Shift+L".ToKeyboardShortcut(), pressed);
    }
  }
}
