/*
 * Creates or finds the windows that administer a model object, releases forms, and shows
 * node-and-edge diagrams. A diagram node can be activated through a string callback.
 */
using System.Collections.Generic;

namespace de.ixvivia.Charis.Interfaces {
  public interface IObjectAdministrationFactory {
    void UnregisterForm(object form);
    void ShowDiagram(string title, IList<string> nodes, IList<StringPair> edges, VoidStringMethod activateNodeMethod);
    IObjectAdministration CreateObjectAdministration(object model);
    IObjectAdministration FindOrCreateObjectAdministration(object model);
    IObjectAdministration CreateObjectAdministrationHidden(object model);
  }
}
