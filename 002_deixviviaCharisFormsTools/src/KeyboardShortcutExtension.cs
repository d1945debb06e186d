/*
 * Turns a WinForms key event into a KeyboardShortcut, passing the Shift, Control and Alt states,
 * the numeric key code and the key's name.
 */
using System.Windows.Forms;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Forms.Tools
{
    public static class KeyboardShortcutExtension
    {
        public static KeyboardShortcut ToKeyboardShortcut(this KeyEventArgs e)
        {
            return new KeyboardShortcut(
                keyPressed(e, Keys.Shift),
                keyPressed(e, Keys.Control),
                keyPressed(e, Keys.Alt),
                (int)e.KeyCode,
                e.KeyCode.ToString());
        }

        private static bool keyPressed(KeyEventArgs e, Keys key)
        {
            // Tests the modifier bits of KeyData, e.g. Ctrl+Shift+S gives Shift and Control true
            // and Alt false.
            return ((e.KeyData & key) == key);
        }
    }
}
