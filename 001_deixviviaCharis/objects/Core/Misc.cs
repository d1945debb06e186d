using System;

namespace de.ixvivia.Charis.Objects {
  /// <summary>
  /// A value holder whose list of selectable referenced ids can change.
  /// </summary>
  public interface IReferenceableIdsHolder {
    event EventHandler ReferenceableIdsUpdated;
  }

  public class NoSetterException : Exception {
    public NoSetterException(string message) : base(message) { }
  }
}
