namespace de.ixvivia.Charis.Tools {
  public static class IntegerExtension {
    /// <summary>
    /// value as a percentage of max, e.g. 1 of 4 gives 25. A max of zero gives 0.
    /// </summary>
    public static int PercentageFrom(this int value, int max) => max == 0 ? 0 : value * 100 / max;
  }
}
