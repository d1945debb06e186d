// Stand-in for the Microsoft.Msagl.Drawing graph model and the GDI graph viewer (GViewer), which
// no served package holds. The layout is computed by the served MSAGL core (layered layout);
// the viewer draws nodes as boxes and edges as arrows, and picks the node under the mouse.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using GeometryNode = Microsoft.Msagl.Core.Layout.Node;
using GeometryEdge = Microsoft.Msagl.Core.Layout.Edge;

namespace Microsoft.Msagl.Drawing {
  public enum Shape { Box, Ellipse, Circle, Diamond, Plaintext }

  public class Label {
    public string Text { get; set; }
    public string FontName { get; set; } = "Arial";
    internal float FontSize => 10;
  }

  public class NodeAttr {
    public Shape Shape { get; set; } = Shape.Box;
    public int LabelMargin { get; set; } = 1;
  }

  public class Node {
    public Node(string id) {
      Id = id;
      Label = new Label { Text = id };
    }

    public string Id { get; }
    public NodeAttr Attr { get; set; } = new NodeAttr();
    public Label Label { get; set; }
    internal GeometryNode GeometryNode { get; set; }
  }

  public class Edge {
    internal Edge(Node source, Node target) {
      Source = source;
      Target = target;
    }

    public Node Source { get; }
    public Node Target { get; }
    internal GeometryEdge GeometryEdge { get; set; }
  }

  public class Graph {
    readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
    readonly List<Edge> edges = new List<Edge>();

    public Graph(string label) { Label = new Label { Text = label }; }

    public Label Label { get; }
    public IEnumerable<Node> Nodes => nodes.Values;
    public IEnumerable<Edge> Edges => edges;
    public Node FindNode(string id) => nodes.TryGetValue(id, out var node) ? node : null;

    public Node AddNode(Node node) {
      nodes[node.Id] = node;
      return node;
    }

    public Edge AddEdge(string source, string target) {
      var edge = new Edge(FindNode(source) ?? AddNode(new Node(source)), FindNode(target) ?? AddNode(new Node(target)));
      edges.Add(edge);
      return edge;
    }

    /// <summary>Sizes every node to its label and lays the graph out top-down.</summary>
    internal GeometryGraph Layout(Graphics g) {
      var geometry = new GeometryGraph();
      foreach (var node in Nodes) {
        using var font = new Font(node.Label.FontName, node.Label.FontSize);
        var size = g.MeasureString(node.Label.Text ?? "", font);
        var margin = node.Attr.LabelMargin * 2;
        node.GeometryNode = new GeometryNode(CurveFactory.CreateRectangle(size.Width + margin, size.Height + margin, new Microsoft.Msagl.Core.Geometry.Point()), node);
        geometry.Nodes.Add(node.GeometryNode);
      }
      foreach (var edge in edges) {
        edge.GeometryEdge = new GeometryEdge(edge.Source.GeometryNode, edge.Target.GeometryNode);
        geometry.Edges.Add(edge.GeometryEdge);
      }
      if (geometry.Nodes.Count > 0)
        LayoutHelpers.CalculateLayout(geometry, new SugiyamaLayoutSettings(), null);
      return geometry;
    }
  }
}

namespace Microsoft.Msagl.GraphViewerGdi {
  using Microsoft.Msagl.Drawing;

  public class GViewer : UserControl {
    Graph graph;
    GeometryGraph geometry;

    public GViewer() {
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
      BackColor = Color.White;
    }

    /// <summary>
    /// This viewer draws no toolbar, so these three flags change nothing here, whereas the MSAGL
    /// GViewer shows or hides its toolbar buttons with them.
    /// </summary>
    public bool NavigationVisible { get; set; } = true;
    public bool LayoutAlgorithmSettingsButtonVisible { get; set; } = true;
    public bool EdgeInsertButtonVisible { get; set; } = true;
    public object SelectedObject { get; private set; }

    public Graph Graph {
      get => graph;
      set {
        graph = value;
        using (var g = CreateGraphics())
          geometry = value?.Layout(g);
        SelectedObject = null;
        Invalidate();
      }
    }

    /// <summary>Scale and offset that fit the laid-out graph into the client area, upside up.</summary>
    Matrix Transform() {
      var box = geometry.BoundingBox;
      var scale = (float)Math.Min(1.0, Math.Min((Width - 20) / Math.Max(1, box.Width), (Height - 20) / Math.Max(1, box.Height)));
      var m = new Matrix();
      m.Translate(Width / 2f, Height / 2f);
      m.Scale(scale, -scale);
      m.Translate(-(float)box.Center.X, -(float)box.Center.Y);
      return m;
    }

    static RectangleF Box(GeometryNode node) {
      var b = node.BoundingBox;
      return new RectangleF((float)b.Left, (float)b.Bottom, (float)b.Width, (float)b.Height);
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      if (geometry == null)
        return;
      var g = e.Graphics;
      g.SmoothingMode = SmoothingMode.AntiAlias;
      using var m = Transform();
      foreach (var edge in graph.Edges) {
        var curve = edge.GeometryEdge.Curve;
        if (curve == null)
          continue;
        var points = Enumerable.Range(0, 21).Select(i => curve[curve.ParStart + (curve.ParEnd - curve.ParStart) * i / 20])
          .Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();
        var tip = edge.GeometryEdge.EdgeGeometry.TargetArrowhead?.TipPosition;
        if (tip != null)
          points = points.Concat(new[] { new PointF((float)tip.Value.X, (float)tip.Value.Y) }).ToArray();
        m.TransformPoints(points);
        using var pen = new Pen(Color.Black) { CustomEndCap = new AdjustableArrowCap(4, 5) };
        g.DrawLines(pen, points);
      }
      foreach (var node in graph.Nodes) {
        var corners = new[] { Box(node.GeometryNode).Location, new PointF(Box(node.GeometryNode).Right, Box(node.GeometryNode).Bottom) };
        m.TransformPoints(corners);
        var r = RectangleF.FromLTRB(Math.Min(corners[0].X, corners[1].X), Math.Min(corners[0].Y, corners[1].Y), Math.Max(corners[0].X, corners[1].X), Math.Max(corners[0].Y, corners[1].Y));
        g.FillRectangle(node == SelectedObject ? Brushes.LightSkyBlue : Brushes.WhiteSmoke, r);
        g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
        using var font = new Font(node.Label.FontName, node.Label.FontSize * m.Elements[0]);
        g.DrawString(node.Label.Text, font, Brushes.Black, r, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
      }
    }

    Node NodeAt(System.Drawing.Point location) {
      if (geometry == null)
        return null;
      using var m = Transform();
      m.Invert();
      var p = new[] { new PointF(location.X, location.Y) };
      m.TransformPoints(p);
      return graph.Nodes.FirstOrDefault(n => Box(n.GeometryNode).Contains(p[0]));
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      SelectedObject = NodeAt(e.Location);
      Invalidate();
    }
  }
}
