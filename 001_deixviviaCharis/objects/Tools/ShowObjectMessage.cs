using System;
using System.IO;
using System.Linq;

namespace de.ixvivia.Charis.Tools {
  /// <summary>
  /// A request from another process to show an object in a form view.
  /// </summary>
  public class ShowObjectMessage {
    public Guid? FormViewLoid { get; set; }

    public Guid? ObjectLoid { get; set; }
  }

  /// <summary>
  /// Stores the pending request in a file of the user's temp folder: the form view's Loid on the
  /// first line, the object's Loid on the second. The sender writes it and then posts the
  /// registered window message.
  /// </summary>
  public static class ShowObjectMessageHelper {
    static string FileName => Path.Combine(Path.GetTempPath(), "de.ixvivia.Charis.Message.ShowObject.txt");

    public static ShowObjectMessage GetMessage() {
      if (!File.Exists(FileName))
        return null;
      var loids = File.ReadAllLines(FileName).Select(x => Guid.TryParse(x, out var g) ? g : (Guid?)null).ToList();
      return loids.Count < 2 ? null : new ShowObjectMessage { FormViewLoid = loids[0], ObjectLoid = loids[1] };
    }

    public static void DeleteMessage() => File.Delete(FileName);
  }
}
