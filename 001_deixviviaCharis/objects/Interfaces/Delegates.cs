/*
 * Delegate shapes for background-worker jobs, parameterless callbacks and string callbacks.
 */
using System.ComponentModel;

namespace de.ixvivia.Charis.Interfaces {
  public delegate void VoidBackgroundWorkerMethod(BackgroundWorker worker);

  public delegate void VoidBackgroundWorkerParamMethod(BackgroundWorker worker, object param);

  public delegate void VoidNullMethod();

  public delegate void VoidStringMethod(string s);
}
