/*
 * Opens object forms for FormView models and shows graph diagrams. Each public create method
 * re-invokes itself on the UI thread of the entry-points form, then builds an ObjectForm and shows
 * it. Find-or-create keeps one form per entity/name key in a static dictionary shared by all
 * instances, unless Shift is held or ForceNewWindow is set. UnregisterForm removes forms from that
 * dictionary. Diagrams reuse one viewer window while it is visible, and a double-click hands the
 * selected node's label to the callback from the latest ShowDiagram call.
 */
namespace de.ixvivia.Charis.Factories {
  using Forms;
  using Forms.Tools;
  using Interfaces;
  using Microsoft.Msagl.Drawing;
  using Microsoft.Msagl.GraphViewerGdi;
  using Objects;
  using Objects.Objects;
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  public class FormFactory : IObjectAdministrationFactory {
    #region fields

    private GViewer   viewer;
    private DiagramForm diagramForm;
    /// <summary>
    /// Keyed as "Entity/Name", e.g. entity "Customer" and view "Edit" give "Customer/Edit"; every
    /// access happens under a lock on this dictionary.
    /// </summary>
    private static readonly IDictionary<string, ObjectForm> typeForms = new Dictionary<string, ObjectForm>();
    private VoidStringMethod currentActivateNodeMethod;

    #endregion

    #region IObjectAdministrationFactory implementation

    /// <summary>
    /// The lock is re-entrant on the same thread, so this flag is what makes a nested call during a
    /// removal return without doing anything.
    /// </summary>
    private static bool removeInProgress = false;
    public void UnregisterForm(object form) {
      if (form == null) {
        return;
      }

      lock (typeForms) {
        if (removeInProgress == true) {
          return;
        }

        removeInProgress = true;
        
        try {
          // Removing during enumeration only works because the method returns right after; only
          // the first entry holding the form is removed.
          foreach (var kvp in typeForms) {
            if (kvp.Value.Equals(form)) {
              typeForms.Remove(kvp.Key);
              return;
            }
          }
        } finally {
          removeInProgress = false;
        }
      }
    }

    public void ShowDiagram(string title, IList<string> nodes, IList<StringPair> edges, VoidStringMethod activateNodeMethod) {
      currentActivateNodeMethod = activateNodeMethod;

      // A new window is built only when none is open and visible; otherwise the existing viewer
      // gets the new graph, but the window title keeps its old value, since the title is set only
      // in initDiagramForm.
      if (diagramForm == null || diagramForm.IsDisposed || !diagramForm.Visible) {
        this.initDiagramForm(title);
      }

      var graph = new Graph(title);
      foreach (var node in nodes) {
        graph.AddNode(createNode(node));
      }

      foreach (var edge in edges) {
        graph.AddEdge(edge.Value1, edge.Value2);
      }
      viewer.Graph = graph;

      diagramForm?.Show();
    }

    /// <summary>
    /// With no selection, or a selected object that is not a node, the callback receives null.
    /// </summary>
    private void diagramViewerDoubleClick(object sender, EventArgs e) {
      if (currentActivateNodeMethod == null) {
        return;
      }

      var node     = viewer?.SelectedObject as Node;
      var nodeName = node?.Label.Text;
      currentActivateNodeMethod(nodeName);
    }

    private void initDiagramForm(string title) {
      viewer                              = new GViewer();
      viewer.NavigationVisible            = false;
      viewer.LayoutAlgorithmSettingsButtonVisible = false;
      viewer.EdgeInsertButtonVisible              = false;
      viewer.Dock                                 = System.Windows.Forms.DockStyle.Fill;
      viewer.DoubleClick                          += new EventHandler(this.diagramViewerDoubleClick);

      diagramForm = new DiagramForm();
      diagramForm.Controls.Add(viewer);
      diagramForm.Text = title;
    }

    /// <summary>
    /// Nodes default to boxes with a 10-unit label margin and a Verdana label.
    /// </summary>
    private static Node createNode(string text, Shape shape = Shape.Box) {
      return new Node(text) {
        Attr  = { Shape      = shape
                , LabelMargin = 10
                },
        Label = { FontName = "Verdana" }
      };
    }

    public IObjectAdministration CreateObjectAdministration(object model) {
      // Invoke runs this same method synchronously on the UI thread, where InvokeRequired is
      // false, and returns its result to the calling thread.
      if (Application.MyEntryPointsForm.InvokeRequired) {
        return (IObjectAdministration)Application.MyEntryPointsForm.Invoke(new Func<IObjectAdministration>(() => {
          return this.CreateObjectAdministration(model);
        }));
      } else {
        // The finally block logs the duration even on the null return or an exception.
        var start = DateTime.Now;
        try {
          var formView = model as FormView;
          if (formView == null) {
            // Models that are not a FormView give null and show nothing.
            return null;
          }

          var objectAdministration = this.createObjectAdministration(formView);
          showAndBringToFront(objectAdministration);

          return objectAdministration;
        } finally {
          Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
        }
      }
    }

    public IObjectAdministration FindOrCreateObjectAdministration(object model) {
      if (Application.MyEntryPointsForm.InvokeRequired) {
        return (IObjectAdministration)Application.MyEntryPointsForm.Invoke(new Func<IObjectAdministration>(() => {
          return this.FindOrCreateObjectAdministration(model);
        }));
      } else {
        var start = DateTime.Now;
        try {
          var formView = model as FormView;
          if (formView == null) {
            return null;
          }

          // The Shift state is read at call time, so holding Shift while opening forces a separate
          // window instead of reusing the registered one.
          var objectAdministration = System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Shift) || RuntimeSettings.ForceNewWindow ? this.createObjectAdministration(formView) : findOrCreateObjectAdministration(formView);
          showAndBringToFront(objectAdministration);

          return objectAdministration;
        } finally {
          Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
        }
      }
    }

    /// <summary>
    /// The form built here is neither registered for reuse nor shown.
    /// </summary>
    public IObjectAdministration CreateObjectAdministrationHidden(object model) {
      if (Application.MyEntryPointsForm.InvokeRequired) {
        return (IObjectAdministration)Application.MyEntryPointsForm.Invoke(new Func<IObjectAdministration>(() => {
          return this.CreateObjectAdministrationHidden(model);
        }));
      } else {
        var start = DateTime.Now;
        try {
          return new ObjectForm(model as FormView);
        } finally {
          Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
        }
      }
    }

    #region found

    private ObjectForm createObjectAdministration(FormView formView) {
      var start = DateTime.Now;
      try {
        return formView == null ? null : new ObjectForm(formView);
      } finally {
        Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    /// <summary>
    /// A nested call on the same thread during a lookup returns null instead of creating a form.
    /// </summary>
    private static bool findInProgress = false;
    private ObjectForm findOrCreateObjectAdministration(FormView formView) {
      var start = DateTime.Now;
      try {
        if (formView == null) {
          return null;
        }

        lock (typeForms) {
          if (findInProgress) {
            return null;
          }
          
          findInProgress = true;

          try {
            var lookup = string.Format("{0}/{1}", formView.Entity, formView.Name);

            ObjectForm form = null;

            if (typeForms.ContainsKey(lookup)) {
              form = typeForms[lookup];

              // A disposed form is dropped so that a closed window is replaced rather than
              // returned.
              if (form.IsDisposed) {
                typeForms.Remove(lookup);
                form = null;
              }
            }

            if (form != null) {
              // A reused form has CommitChanges called before it is handed back.
              form.CommitChanges();
              return form;
            }

            form = new ObjectForm(formView);

            // Add cannot hit a duplicate, because the key was either absent or removed just above.
            typeForms.Add(lookup, form);

            return form;
          } finally {
            findInProgress = false;
          }
        }
      } finally {
        Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    #endregion

    private static void showAndBringToFront(System.Windows.Forms.Form form) {
      var start = DateTime.Now;
      try {
        form.ShowAndBringToFront();
      } finally {
        Conf.Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
      }
    }

    #endregion
  }
}
