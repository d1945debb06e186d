/*
 * Treats a set of widgets on one horizontal line as a unit. Extra width is shared among
 * width-claiming widgets in proportion to their current widths, and height-claiming widgets
 * stretch to the row height plus an increment. The row can also be shifted vertically, or its
 * widgets re-placed left to right. Y and Height are read live from the widgets.
 */
using de.ixvivia.Charis.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.ixvivia.Charis.WidgetLayout
{
    public class WidgetRow
    {
        public void Clear()
        {
            widgets.Clear();
        }

        public bool HasHeightClaimingWidget => widgets.Any(x => x.UseAdditionalHeight);

        /// <summary>
        /// An empty row reports Y as 0.
        /// </summary>
        public int Y => widgets.FirstOrDefault()?.Location.Y ?? 0;

        /// <summary>
        /// Max throws on an empty row, for example after Clear.
        /// </summary>
        public int Height => widgets.Max(x => x.Height);

        public IList<Widget> WidgetsForAdditionalWidth => widgets.Where(x => x.UseAdditionalWidth).ToList();
        public int TotalDynamicWidth => WidgetsForAdditionalWidth.Sum(x => x.Width);
        public WidgetRow(Widget widget)
        {
            Add(widget);
        }

        private readonly IList<Widget> widgets = new List<Widget>();

        public void Add(Widget widget)
        {
            widgets.Add(widget);
        }

        public void AddWidth(int additionalWidth)
        {
            if(WidgetsForAdditionalWidth == null || !WidgetsForAdditionalWidth.Any())
            {
                return;
            }

            // The total is taken before any width changes, so every share uses the original
            // widths.
            double total = TotalDynamicWidth * 1.0;
            foreach (var widget in WidgetsForAdditionalWidth)
            {
                // Widths 100 and 300 with 50 extra give 12.5→13 and 37.5→38, so rounding can hand
                // out slightly more or less than requested.
                widget.Width += (int)Math.Round(widget.Width / total * additionalWidth, MidpointRounding.AwayFromZero);
            }
        }

        public void ApplyAdditionalHeight(int additionalHeight)
        {
            // Computed once, so widgets stretched in the loop do not raise the target.
            var newHeight = Height + additionalHeight;
            foreach (var widget in widgets)
            {
                if (widget.UseAdditionalHeight)
                {
                    widget.ApplyHeight(newHeight);
                }
            }
        }

        public void MoveVertically(int deltaY)
        {
            if(deltaY == 0)
            {
                return;
            }

            foreach (var widget in widgets)
            {

                // Only widgets without a LeftNeighbor are shifted here.
                if (widget.LeftNeighbor == null)
                {
                    var point = widget.Location;
                    widget.Location = new System.Drawing.Point(point.X, point.Y + deltaY);
                }
            }
        }

        public void UpdateWidgetLocations(int newY)
        {
            if (widgets == null || !widgets.Any()) return;

            var newX = widgets.First().Location.X;

            foreach (var widget in widgets)
            {
                widget.Location = new System.Drawing.Point(newX, newY);
                // A tab-labelled widget adjacent to a tab-labelled neighbour skips the X advance,
                // so the next widget shares its X.
                if (Equals(widget.LabelPosition, LabelPosition.AsTab) && widget.AdjacentToPredecessor)
                {
                    if (Equals((widget.LeftNeighbor as Widget)?.LabelPosition, LabelPosition.AsTab))
                    {
                        continue;
                    }
                }
                newX = widget.Location.X + widget.Width;
            }
        }
    }
}
