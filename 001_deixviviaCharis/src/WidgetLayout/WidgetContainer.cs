/*
 * Builds a scrolling side panel that creates one widget per widget definition of a form view, lays
 * the widgets out top to bottom in rows, and then forwards form-wide operations such as commit,
 * validation, refresh and object propagation to every widget. The constructor must run in its
 * fixed order: create and place the widgets, align first-column labels, size to the minimum width
 * and height, then record that size as each widget's minimum. Widgets are held in two structures.
 * The attribute-keyed dictionary drives the bulk operations and the width calculations. The
 * ordered list of WidgetRow objects drives vertical stacking and height distribution. The vertical
 * cursor left behind by the build also serves as the panel's minimum height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Controls;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using de.ixvivia.Charis.Widgets;
using DevExpress.LookAndFeel;
using Serilog;

namespace de.ixvivia.Charis.WidgetLayout
{
    public class WidgetContainer
        : CharisSidePanel
    {
        #region Fields
        private readonly string name;
        private readonly IObjectAdministration owner;
        private readonly FormView formView;
        private readonly bool isPreview;
        private readonly bool noBorder;

        /// <summary>
        /// Layout cursor while building. currentWidgetY is the top of the row being filled; once
        /// addWidgets finishes, it is the total content height including top and bottom spacing.
        /// </summary>
        private int currentWidgetX;
        private int currentWidgetY;
        /// <summary>
        /// Tallest widget of the current row seen so far, not counting the most recently added one,
        /// whose height is folded in when the next widget arrives.
        /// </summary>
        private int maximumWidgetHeight;
        /// <summary>
        /// Last widget placed. After a tab merge it is the left widget that absorbed the page, so
        /// the next widget links to and lines up with that widget.
        /// </summary>
        private IWidget mostRecentlyAddedWidget;
        private WidgetRow currentWidgetRow;
        /// <summary>
        /// Keyed by attribute technical name; several widgets may share a key, and all widgets
        /// without an attribute share the key ".".
        /// </summary>
        private readonly IDictionary<string, IList<IWidget>> widgets = new Dictionary<string, IList<IWidget>>();
        private readonly IList<WidgetRow> widgetRows = new List<WidgetRow>();
        #endregion Fields

        #region Properties
        public int CurrentWidgetY { get { return currentWidgetY; } }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// Steps run in a set order. Alignment changes label widths, so minimum width is read only
        /// afterwards, and the size snapshot comes last so it includes both alignment and sizing.
        /// Width adds a margin on each side, and Height adds 2 pixels unless noBorder is set.
        /// </summary>
        public WidgetContainer(string name, IObjectAdministration owner, FormView formView, bool isPreview, bool noBorder)
        {
            var start = DateTime.Now;
            try
            {
                this.name = name;
                this.owner = owner;
                this.formView = formView;
                this.isPreview = isPreview;
                this.noBorder = noBorder;
                addWidgets();

                AlignControlsOfFirstColumn();
                var minWidth = GetMinimumWidth();
                var minHeight = GetMinimumHeight();
                // Passing exactly the minimum widens each narrower row to the widest row's width.
                ApplyWidth(minWidth);
                Width = minWidth + (2 * GuiDefaults.Margin);
                ApplyHeight(minHeight);
                Height = minHeight + (noBorder ? 0 : 2);
                SnapshotCurrentSizeAsMinSize();
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
            }
        }
        #endregion Constructor

        #region Public-Methods
        /// <summary>
        /// Restacks rows from the first row's current Y, or from the start offset if there are no
        /// rows, placing each row directly under the previous one. Example: first row at Y 8 with
        /// height 30, second with height 40: the second goes to 38 and a third to 78.
        /// </summary>
        public void UpdateWidgetLocations()
        {
            var firstRow = widgetRows.FirstOrDefault();
            int y = firstRow == null ? (noBorder ? 2 : GuiDefaults.Margin) : firstRow.Y;

            foreach (WidgetRow widgetRow in widgetRows)
            {
                widgetRow.UpdateWidgetLocations(y);
                y += widgetRow.Height;
            }
        }
        #endregion Public-Methods

        #region Private-Methods
        /// <summary>
        /// Resets panel properties and clears the dictionary and child controls before laying out
        /// every definition in order. With noBorder the cursor starts at x 0, y 2 instead of the
        /// margin.
        /// </summary>
        private void addWidgets()
        {
            var start = DateTime.Now;
            try
            {
                BackColor = Color.FromArgb(238, 243, 250);
                AutoScroll = true;
                Dock = DockStyle.Fill;
                Location = new Point(0, 0);
                Margin = new Padding(0, 0, 0, 0);
                TabIndex = 0;
                TabStop = false;
                widgets.Clear();
                Controls.Clear();
                currentWidgetX = noBorder ? 0 : GuiDefaults.Margin;
                currentWidgetY = noBorder ? 2 : GuiDefaults.Margin;

                foreach (FormViewWidget formViewWidget in formView.Widgets)
                {
                    addWidget(formViewWidget);
                }

                // With no definitions the cursor keeps its start offset, which then becomes the
                // minimum height.
                if (mostRecentlyAddedWidget == null)
                {
                    return;
                }

                // addWidget only advances Y when a new row begins, so the last row's height and a
                // bottom gap are added here. Example: margin 8, one row with widgets 20 and 25
                // high: Y goes 8, then 33, then 41.
                currentWidgetY += Math.Max(maximumWidgetHeight, mostRecentlyAddedWidget.Height);
                currentWidgetY += noBorder ? 2 : GuiDefaults.Margin;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
            }
        }

        /// <summary>
        /// Creates the widget through the factory, assigns its owner, configures it, registers it
        /// and places it. Any failure is rethrown with the widget and form view names so the faulty
        /// definition can be identified; the original exception is kept as the inner exception.
        /// </summary>
        private void addWidget(FormViewWidget formViewWidget)
        {
            var start = DateTime.Now;
            try
            {
                var widget = Interfaces.Factories.Widget.CreateWidget(formViewWidget);
                widget.OwnerFormView = owner;

                configureWidget(formViewWidget, widget);
                register(formViewWidget, widget);
                addWidget(formViewWidget, widget);
            }
            catch (Exception ex)
            {
                throw new Exception("error in form widget \"" + formViewWidget.Name + "\" of form view \"" + formViewWidget.FormView?.Name + "\"", ex);
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start, formViewWidget.ToFullString());
            }
        }

        /// <summary>
        /// The attribute name is set before Configure runs. Preview widgets are disabled after
        /// UpdateState, so that is the last state applied here.
        /// </summary>
        private void configureWidget(FormViewWidget formViewWidget, IWidget widget)
        {
            widget.AttributeName = formViewWidget.Attribute?.TechnicalName;
            widget.Configure(formViewWidget, isPreview);
            widget.AssignTooltip();
            widget.UpdateState();

            if (isPreview)
            {
                widget.Disabled = true;
            }
        }

        private void register(FormViewWidget formViewWidget, IWidget widget)
        {
            var key = formViewWidget.Attribute?.TechnicalName ?? ".";
            register(key, widget);
        }

        /// <summary>
        /// Creates the list on the first use of a key, then appends, so widgets sharing a key stay
        /// in insertion order.
        /// </summary>
        private void register(string key, IWidget widget)
        {
            if (!widgets.ContainsKey(key))
            {
                var widgetList = new List<IWidget>();
                widgets.Add(key, widgetList);
            }

            widgets[key].Add(widget);
        }

        /// <summary>
        /// Places one widget relative to the previous one. It either starts a new WidgetRow or
        /// joins the current one, and either becomes a child control or is merged as a tab page
        /// into its left neighbour.
        /// </summary>
        private void addWidget(FormViewWidget formViewWidget, IWidget widget)
        {
            var start = DateTime.Now;
            try
            {
                var currentWidgetImpl = widget as Widget;
                // Only Widget instances expose Location, TabControl and the other members used
                // below, so other implementations are rejected.
                if (currentWidgetImpl == null)
                {
                    throw new Exception("widget has an unknown implementation");
                }

                // A null flag counts as not adjacent.
                bool adjacentToLeftPredecessor = formViewWidget.AdjacentToPredecessor == true;
                // The first widget always opens a row even when it is flagged as adjacent.
                if (currentWidgetRow == null || !adjacentToLeftPredecessor)
                {
                    currentWidgetRow = new WidgetRow(currentWidgetImpl);
                    widgetRows.Add(currentWidgetRow);
                }
                else
                {
                    currentWidgetRow.Add(currentWidgetImpl);
                }

                // The first widget sits at the start cursor and only seeds the row height.
                if (mostRecentlyAddedWidget == null)
                {
                    maximumWidgetHeight = widget.Height;
                }
                else if (adjacentToLeftPredecessor)
                {
                    mostRecentlyAddedWidget.RightNeighbor = widget;
                    widget.LeftNeighbor = mostRecentlyAddedWidget;

                    currentWidgetX = mostRecentlyAddedWidget.AdjacentX;
                    maximumWidgetHeight = Math.Max(maximumWidgetHeight, mostRecentlyAddedWidget.Height);
                }
                else
                {
                    currentWidgetX = noBorder ? 0 : GuiDefaults.Margin;
                    currentWidgetY += Math.Max(maximumWidgetHeight, mostRecentlyAddedWidget.Height);
                    maximumWidgetHeight = 0;
                }

                // Read after linking, so it is non-null only for adjacent widgets.
                var leftWidget = currentWidgetImpl.LeftNeighbor as Widget;
                currentWidgetImpl.Location = new Point(currentWidgetX, currentWidgetY);

                // Tagging the page with its widget keeps the page tied to its owner even after it
                // moves into another widget's TabControl. The widget's TabControl must have at
                // least one page.
                var currentTabPage = currentWidgetImpl.TabControl.TabPages[0];
                currentTabPage.Tag = currentWidgetImpl;

                // When both this widget and its left neighbour show their label as a tab, this
                // widget's page moves into the neighbour's TabControl. This widget is then never
                // added to Controls but stays registered and in its row. The neighbour grows to
                // the larger width and height of the two.
                if (adjacentToLeftPredecessor && currentWidgetImpl.LabelAsTab && leftWidget?.LabelAsTab == true)
                {
                    currentWidgetImpl.TabControl.TabPages.Clear();
                    leftWidget.TabControl.TabPages.Add(currentTabPage);

                    leftWidget.Width = Math.Max(leftWidget.Width, currentWidgetImpl.Width);
                    leftWidget.ApplyHeight(Math.Max(leftWidget.Height, currentWidgetImpl.Height));
                    mostRecentlyAddedWidget = leftWidget;
                    maximumWidgetHeight = Math.Max(maximumWidgetHeight, mostRecentlyAddedWidget.Height);
                    // A merged embedded form view switches the shared tab control to the skin
                    // style with the default look and feel.
                    if (currentWidgetImpl is EmbeddedFormViewWidget)
                    {
                        leftWidget.TabControl.LookAndFeel.Style = LookAndFeelStyle.Skin;
                        leftWidget.TabControl.LookAndFeel.UseDefaultLookAndFeel = true;
                    }
                }
                else
                {
                    Controls.Add(currentWidgetImpl);
                    mostRecentlyAddedWidget = widget;
                }
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), start);
            }
        }
        #endregion Private-Methods

        #region Public-Methods
        /// <summary>
        /// Each Widget's neighbour links are cleared before it is disposed. Rows are emptied but
        /// remain in widgetRows, and the layout cursor fields keep their values.
        /// </summary>
        public void DisposeWidgets()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    var widgetImpl = widget as Widget;
                    if (widgetImpl != null)
                    {
                        widgetImpl.RightNeighbor = null;
                        widgetImpl.LeftNeighbor = null;
                        widgetImpl.Dispose();
                    }
                }
            }
            widgets.Clear();

            foreach (var row in widgetRows)
            {
                row.Clear();
            }

            mostRecentlyAddedWidget = null;
            currentWidgetRow = null;
        }
        #endregion Public-Methods

        #region Public-Methods
        /// <summary>
        /// Looks up the attribute's own list first and returns its first widget of type T. If the
        /// key exists but holds no T, the result is null without searching further. Only when the
        /// key is absent does it ask each embedded form view widget in turn and return the first
        /// non-null result, which makes the search recursive.
        /// </summary>
        public T GetFirstWidget<T>(string attributeName)
            where T : Widget
        {
            if (widgets.ContainsKey(attributeName))
            {
                return widgets[attributeName].OfType<T>().FirstOrDefault();
            }

            return widgets.Values
                .SelectMany(widgetList => widgetList.Where(x => x is EmbeddedFormViewWidget).Cast<EmbeddedFormViewWidget>(),
                    (widgetList, admin) => admin.GetFirstWidget<T>(attributeName))
                .FirstOrDefault(x => x != null);
        }
        #endregion Public-Methods

        #region Public-Methods
        /// <summary>
        /// Takes the first widget of the first list the dictionary enumerates, which Dictionary
        /// does not guarantee to match layout order. Does nothing when there are no widgets.
        /// </summary>
        public void FocusFirstWidget()
        {
            var firstWidget = widgets.Values.FirstOrDefault()?.FirstOrDefault();
            if (firstWidget == null)
            {
                return;
            }

            firstWidget.FocusValueControl();
        }

        /// <summary>
        /// An empty container counts as valid, since All over no elements yields true.
        /// </summary>
        public bool AllWidgetsValid()
        {
            return widgets.Values.All(list => list.All(x => x.IsValid == true));
        }

        /// <summary>
        /// Returns true at once if any embedded form view widget reports a timeout. Otherwise it
        /// finds the newest change time among widgets that are editable, not dynamic and in change,
        /// and reports whether it is more than 5 seconds old. With no such widget the time stays at
        /// MinValue, so the result is true. Example: newest change 3 s ago gives false; 6 s ago
        /// gives true.
        /// </summary>
        public bool LastChangeTimedOut()
        {
            var lastChangeTimestamp = DateTime.MinValue;
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    var widgetImpl = widget as EmbeddedFormViewWidget;
                    if (widgetImpl != null && widgetImpl.LastChangeTimedOut())
                    {
                        return true;
                    }

                    if (!widget.HasDynamicValue && !widget.ReadOnly && widget.IsInChange && widget.LastChangeTimestamp > lastChangeTimestamp)
                    {
                        lastChangeTimestamp = widget.LastChangeTimestamp;
                    }
                }
            }

            return (DateTime.Now - lastChangeTimestamp).TotalSeconds > 5.0;
        }

        /// <summary>
        /// Embedded form view widgets count whenever they are in change; other widgets count only
        /// under the same editable and non-dynamic filter used by LastChangeTimedOut.
        /// </summary>
        public bool HasWidgetsInChange()
        {
            return widgets.Values.Any(x => x.Any(y => (y is EmbeddedFormViewWidget && y.IsInChange) || (!y.HasDynamicValue && !y.ReadOnly && y.IsInChange)));
        }
        public bool HasUncommittableWidgets()
        {
            return widgets.Values.Any(x => x.Any(y => y.IsUncommittable));
        }

        /// <summary>
        /// An exception from one widget ends the loop, so the widgets after it are not committed.
        /// </summary>
        public void CommitChanges()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.CommitChange();
                }
            }
        }

        /// <summary>
        /// Each embedded widget's object is written separately; widgets whose value object is null
        /// are skipped.
        /// </summary>
        public void SaveEmbeddedObjects()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list.OfType<EmbeddedFormViewWidget>())
                {
                    widget.ValueAsObject?.WriteToDatabase();
                }
            }
        }

        public void WriteFrontendValueToObject()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.WriteFrontendValueToObject();
                }
            }
        }

        public void AssureUpToDate()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.AssureUpToDate();
                }
            }
        }

        /// <summary>
        /// Only widgets with a dynamic value are refreshed.
        /// </summary>
        public void RefreshDynamicReferences()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    if (widget.HasDynamicValue)
                    {
                        widget.RefreshDynamicReferences();
                    }
                }
            }
        }

        /// <summary>
        /// Rows are restacked after the state updates so positions follow the rows' current
        /// heights.
        /// </summary>
        public void UpdateWidgetStates()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.UpdateState();
                }
            }

            UpdateWidgetLocations();
        }

        /// <summary>
        /// After each widget receives the object, rows are restacked as in UpdateWidgetStates.
        /// </summary>
        public void PropagateCurrentObject(object currentObject)
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.UpdateCurrentObject(currentObject);
                }
            }

            UpdateWidgetLocations();
        }

        public void PropagateAssureUpToDate()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.AssureUpToDate();
                }
            }
        }

        /// <summary>
        /// Only reference widgets, embedded form view widgets and mandatory widgets receive the
        /// object, and no restacking follows.
        /// </summary>
        public void PropagateCurrentObjectToMandatoryWidgets(object currentObject)
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    if (widget is ReferencesWidget || widget is EmbeddedFormViewWidget || widget.IsMandatory)
                    {
                        widget.UpdateCurrentObject(currentObject);
                    }
                }
            }
        }

        public void PropagateValueChanged()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    widget.ValueChangedByObject();
                }
            }
        }

        /// <summary>
        /// Finds the largest minimum label width among first-column widgets whose label is on the
        /// left, starting from 0, and resizes all of those widgets to it. Example: label widths 80,
        /// 120 and 95 all become 120.
        /// </summary>
        public void AlignControlsOfFirstColumn()
        {
            var width = widgets.Values.Aggregate(0,
                (current, widgetList) => widgetList.Where(widget => widget.LeftNeighbor == null)
                    .Where(widget => widget.LabelOnLeftHandSide)
                    .Select(widget => widget.MinLabelWidth).Concat(new[] { current }).Max());

            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    if (widget.LeftNeighbor == null && widget.LabelOnLeftHandSide)
                    {
                        widget.ResizeLabelAndWidget(width);
                    }
                }
            }
        }

        /// <summary>
        /// Widgets that are not Widget instances are skipped.
        /// </summary>
        public void SnapshotCurrentSizeAsMinSize()
        {
            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    (widget as Widget)?.SnapshotCurrentSizeAsMinSize();
                }
            }
        }

        /// <summary>
        /// Targets below the minimum width are ignored. Each widget that starts a row receives the
        /// difference between the target and its row's current width. Example: target 400, row
        /// width 350: the row gets 50 more pixels. The difference is negative if a row is already
        /// wider than the target.
        /// </summary>
        public void ApplyWidth(int width)
        {
            var minWidth = GetMinimumWidth();
            if (width < minWidth)
            {
                return;
            }

            foreach (var list in widgets.Values)
            {
                foreach (var widget in list)
                {
                    if (widget.LeftNeighbor == null)
                    {
                        var additionalWidth = width - widget.WidthIncludingNeighbors;
                        widget.ApplyAdditionalWidth(additionalWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Targets below the minimum height are ignored. The difference from the current height may
        /// be negative, in which case claiming rows shrink. Example: current 300, target 360: 60
        /// pixels are distributed.
        /// </summary>
        public void ApplyHeight(int height)
        {
            var minHeight = GetMinimumHeight();
            if (height < minHeight)
            {
                return;
            }

            var currentHeight = getCurrentHeight();
            var additionalHeight = height - currentHeight;

            ApplyAdditionalHeight(additionalHeight);
        }

        /// <summary>
        /// Shares the extra height among rows with a height-claiming widget, in proportion to each
        /// row's height. Every row is first shifted by the growth of the claiming rows above it.
        /// Example: extra 60 with claiming rows of 100 and 50: they grow by 40 and 20, and rows
        /// below the first one move down 40. Rounding away from zero means the shares may not sum
        /// exactly to the extra height. A zero total gives every row zero.
        /// </summary>
        public void ApplyAdditionalHeight(int additionalHeight)
        {
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", " + name + ", started...");
            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {name}, additionalHeight: {additionalHeight}");
            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {name}, getCurrentHeight(), before: {getCurrentHeight()}");

            var heightToDistribute = getTotalHeightOfClaimingRows();
            var y = 0;
            foreach (var widgetRow in widgetRows)
            {
                widgetRow.MoveVertically(y);
                if (widgetRow.HasHeightClaimingWidget)
                {
                    var height = widgetRow.Height;
                    var additionalHeightForWidget = heightToDistribute == 0 ? 0 : (int)Math.Round((1.0 * additionalHeight * height) / heightToDistribute, MidpointRounding.AwayFromZero);
                    widgetRow.ApplyAdditionalHeight(additionalHeightForWidget);
                    y += additionalHeightForWidget;
                }
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, {name}, getCurrentHeight(), after: {getCurrentHeight()}");
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + " done.");
        }

        /// <summary>
        /// Bottom of the last row plus a margin, plus the distance by which a first row at negative
        /// Y lies above the top. It is never less than the minimum height and is 0 with no rows.
        /// Example: first row at Y -20, last row at Y 100 with height 40, margin 8: result 168.
        /// </summary>
        private int getCurrentHeight()
        {
            var firstWidgetRow = widgetRows.FirstOrDefault();
            var yDistanceFromTopToFirstRow = firstWidgetRow != null && firstWidgetRow.Y < 0 ? -firstWidgetRow.Y : 0;

            var lastWidgetRow = widgetRows.LastOrDefault();
            if (lastWidgetRow == null)
            {
                return 0;
            }

            var lastRowHeight = lastWidgetRow.Y + lastWidgetRow.Height + GuiDefaults.Margin + yDistanceFromTopToFirstRow;
            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, lastRowHeight: {lastRowHeight}");
            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, GetMinimumHeight(): {GetMinimumHeight()}");
            return Math.Max(lastRowHeight, GetMinimumHeight());
        }

        /// <summary>
        /// Rows with non-positive height or a height above the tallest screen are left out of the
        /// total.
        /// </summary>
        private int getTotalHeightOfClaimingRows()
        {
            int maxHeight = Screen.AllScreens.Max(x => x.Bounds.Height);
            return widgetRows.Where(x => x.HasHeightClaimingWidget).Where(x => x.Height > 0).Where(x => x.Height <= maxHeight).Sum(x => x.Height);
        }

        /// <summary>
        /// For each attribute list, takes the largest MinWidthIncludingNeighbors among widgets that
        /// start a row, and returns the largest of these. The result is 0 when there are no
        /// widgets.
        /// </summary>
        public int GetMinimumWidth()
        {
            var result = 0;
            foreach (var widgetList in widgets.Values)
            {
                var widgetsWithoutNeighbors = widgetList.Where(x => x.LeftNeighbor == null).ToList();
                if (widgetsWithoutNeighbors.Any())
                {
                    var minWidth = widgetsWithoutNeighbors.Select(x => x as Widget).Where(x => x != null).Max(x => x.MinWidthIncludingNeighbors);
                    if (minWidth > result)
                    {
                        result = minWidth;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Equals the final cursor from addWidgets, which is the content height including top and
        /// bottom spacing.
        /// </summary>
        public int GetMinimumHeight()
        {
            return currentWidgetY;
        }
        #endregion Public-Methods
    }
}
