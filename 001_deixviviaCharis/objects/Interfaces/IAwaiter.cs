using System.Collections.Generic;

namespace de.ixvivia.Charis.Interfaces {
  /// <summary>
  /// Runs worker methods with a progress window, waiting for them (Await) or not (RunAsync).
  /// </summary>
  public interface IAwaiter {
    void Await(IList<VoidBackgroundWorkerMethod> methods);
    void Await(VoidBackgroundWorkerMethod method);
    void Await(VoidBackgroundWorkerParamMethod method, object param);
    void RunAsync(VoidBackgroundWorkerMethod method);
    void RunAsync(VoidBackgroundWorkerParamMethod method, object param);
  }
}
