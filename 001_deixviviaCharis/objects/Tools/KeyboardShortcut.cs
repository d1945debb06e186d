namespace de.ixvivia.Charis.Tools {
  /// <summary>
  /// A key with its modifiers, shown and stored as e.g. "Ctrl+Shift+X". Equal when the modifiers
  /// and the key code are equal.
  /// </summary>
  public class KeyboardShortcut {
    readonly bool shift;
    readonly bool control;
    readonly bool alt;
    readonly int keyCode;
    readonly string keyName;

    public KeyboardShortcut(bool shift, bool control, bool alt, int keyCode, string keyName) {
      this.shift = shift;
      this.control = control;
      this.alt = alt;
      this.keyCode = keyCode;
      this.keyName = keyName;
    }

    public override bool Equals(object obj) => obj is KeyboardShortcut other && shift == other.shift && control == other.control && alt == other.alt && keyCode == other.keyCode;

    public override int GetHashCode() => keyCode * 8 + (shift ? 4 : 0) + (control ? 2 : 0) + (alt ? 1 : 0);

    public override string ToString() => (control ? "Ctrl+" : "") + (shift ? "Shift+" : "") + (alt ? "Alt+" : "") + keyName;
  }
}
