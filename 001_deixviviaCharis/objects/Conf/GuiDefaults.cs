namespace de.ixvivia.Charis.Conf {
  /// <summary>
  /// Layout metrics in pixels. SplashForm measures the text box sizes at start-up and overwrites
  /// the values given here.
  /// </summary>
  public static class GuiDefaults {
    public static int Margin = 6;
    public static int VerticalSpacing = 4;
    public static int TextBoxHeight = 20;
    public static int StringTextBoxWidth = 200;
    public static int DateTextBoxWidth = 90;
    public static int DateTimeTextBoxWidth = 130;
    public static int TimeTextBoxWidth = 50;
    public static int IntegerTextBoxWidth = 60;
    public static int RealTextBoxWidth = 90;
    public static int GuidTextBoxWidth = 240;
    public static int YesNoWidth = 60;
    public static int ComboBoxWidth = 200;
    public static int ListViewColumnWidth = 100;
    public static int ImageFileWidth = 200;
    public static int ImageFileHeight = 150;
  }
}
