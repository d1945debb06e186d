/*
 * Checks that ShowDiagram lays out three nodes and two edges in an MSAGL GViewer and that a
 * double-click reports the node under the mouse to the callback. Two diagrams are requested in
 * turn. The test expects a single DiagramForm that keeps the first title but calls the second
 * callback.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using Microsoft.Msagl.GraphViewerGdi;
using Xunit;

namespace de.ixvivia.Charis.Tests {
  public class DiagramTests {
    /// <summary>
    /// Entity is the source of both edges.
    /// </summary>
    static void show(string title, Action<string> activate) => Interfaces.Factories.ObjectAdministration.ShowDiagram(title, new[] { "Entity", "Attribute", "FormView" },
      new[] { new StringPair { Value1 = "Entity", Value2 = "Attribute" }, new StringPair { Value1 = "Entity", Value2 = "FormView" } }, x => activate(x));

    [Fact]
    public void ThreeNodesAndTwoEdgesAreShownAndADoubleClickNamesItsNode() {
      MapTests.Start();
      // This callback throws, so the test fails if it is ever called.
      show("first", x => throw new Exception("the first diagram's callback"));
      MapTests.Pump();
      var names = new System.Collections.Generic.List<string>();
      show("model", names.Add);
      MapTests.Pump();
      var form = System.Windows.Forms.Application.OpenForms.OfType<DiagramForm>().Single();
      try {
        var viewer = form.Controls.OfType<GViewer>().Single();
        Assert.Equal("first", form.Text);
        Assert.Equal(3, viewer.Graph.Nodes.Count());
        Assert.Equal(2, viewer.Graph.Edges.Count());

        // Row by row from the top: empty space names no node, then the top node of the layout.
        var mouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
        var doubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
        // Probes points 8 px apart along each row, with 5 px between rows, until a double-click
        // names a node. For width 400, i=60 lands at (80, 5). The bound W*H/40 lets the last row
        // reach the full height.
        for (var i = 0; i < viewer.Width * viewer.Height / 40 && names.LastOrDefault() == null; i++) {
          // Each double-click follows a mouse-down at the probe point.
          mouseDown.Invoke(viewer, new object[] { new MouseEventArgs(MouseButtons.Left, 2, i * 8 % viewer.Width, i * 8 / viewer.Width * 5, 0) });
          doubleClick.Invoke(viewer, new object[] { EventArgs.Empty });
        }
        // The first probe hits empty space and still calls the callback, with null.
        Assert.Null(names.First());
        Assert.Equal("Entity", names.Last());
      } finally {
        form.Close();
      }
    }
  }
}
