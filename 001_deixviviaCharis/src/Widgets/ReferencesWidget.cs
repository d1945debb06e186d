/*
 * Shows the list of objects referenced by one attribute of the current object as a DevExpress
 * grid, and lets the user add, delete, reorder and open those rows. Configure builds the columns
 * from the model's table view, merged with the current user's saved column layout, and wires the
 * grid events. Values flow from CurrentObject through GetValue and ApplyNewValue into the Value
 * setter, which rebinds the grid and subscribes to each item's Amended and Deleted events. When
 * configured, the focused row is mirrored into an attribute of the current object, and the
 * filtered, sorted rows into another. Most entry points re-post themselves to the UI thread with
 * MainForm.BeginInvoke, and the exchangeOngoing flag mutes refreshes and focus callbacks while two
 * rows swap.
 */
#region Import

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Forms;
using de.ixvivia.Charis.Interfaces;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Objects.Names;
using de.ixvivia.Charis.Objects.Values;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;
using Serilog;
using VoidNullMethod = de.ixvivia.Charis.Forms.ObjectForm.VoidNullMethod;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;
using AttributeNames = de.ixvivia.Charis.Objects.Names.Attributes;

#endregion

namespace de.ixvivia.Charis.Widgets
{
    public class ReferencesWidget: Widget, IObjectList, IAwaiter, IFocusable
    {
        /// <summary>
        /// Set by StartSorting to the focused row handle and restored by EndSorting, so focus stays
        /// at the same visual position and not on the same object. It stays null until the first
        /// sort.
        /// </summary>
        private int? indexBeforeSorting;
        // will get lost when detail form is shown
        private int mostRecentTopRowIndex;

        #region Fields

        /// <summary>
        /// Created in Configure and null before that, which is why nearly every method returns
        /// early when it or GridView is null.
        /// </summary>
        protected GridControl GridControl;
        /// <summary>
        /// Non-null only while AddRowUsing or ActivateSelectedRowUsing run, and reset in their
        /// finally blocks. While it is set, ActivateObject hands the object to it instead of
        /// opening the details form.
        /// </summary>
        protected IObjectAdministration ObjectAdministration;
        /// <summary>
        /// Technical name of the current object's attribute that mirrors the focused row. When it
        /// is empty, focus changes are not written back, and IsSameValue compares only the lists.
        /// </summary>
        protected string AttributeForFocusedRow;
        /// <summary>
        /// When set, every filter or sort change writes FilteredObjects into the property named by
        /// this value plus "Objects" on the current object.
        /// </summary>
        protected string AttributeForFilteredList;
     
        /// <summary>
        /// True while ExchangeRows swaps two rows. The Value setter, the refresh and assign paths,
        /// the focus handlers and the row-count handler return early meanwhile, so a rebind cannot
        /// undo the swap halfway through.
        /// </summary>
        private bool exchangeOngoing;
        private object value;
        /// <summary>
        /// These five fields are filled only at the end of Configure and stay at their defaults in
        /// preview mode. With no details view and no activation code, activating a row throws
        /// unless the widget is read-only.
        /// </summary>
        private FormView detailsFormView;
        private Type referencedEntityType;
        private string inverseAttributeName;
        private bool runCodeWhenActivated;
        private ViewBehavior defaultViewBehavior;
        /// <summary>
        /// True while applyNewValue rebinds the grid, so the transient focus changes of the rebind
        /// are not written into the focused-row attribute.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Snapshot of the selection taken in AssignValueFromObject before the update runs.
        /// selectObject falls back to it when the object to reselect is not in the new list.
        /// </summary>
        private object selectedObject;
        /// <summary>
        /// Snapshot row handle used as the last fallback in selectObject. It is reset to -1 after
        /// use, so it is applied only once.
        /// </summary>
        private int selectedRowIndex;

        // will be held as long as object is changed (should be avoided in the detail view)
        private int topRowIndex;

        #endregion

        /// <summary>
        /// Forwards the base widget's value slot to Value, so all assignments pass through the
        /// rebinding logic there.
        /// </summary>
        public override object WidgetValue
        {
            get => Value;
            set => Value = value;
        }

        /// <summary>
        /// Rows can only be reported invalid when both a details view and an inverse attribute are
        /// configured; otherwise the value is always valid.
        /// </summary>
        public override bool? IsValid
        {
            get
            {
                if (detailsFormView == null)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(inverseAttributeName))
                {
                    return true;
                }

                return allObjectsValid();
            }
        }

        #region Methods

        /// <summary>
        /// The order matters: the grid must exist before columns and handlers are attached, and
        /// preview mode returns before the activation settings are read, so a preview grid can show
        /// data but has no detail view or behaviour.
        /// </summary>
        public override void Configure(object model, bool preview)
        {
            base.Configure(model, preview);

            HasDynamicValue = true;

            // With no model, ten rows are assumed. The height below reserves one extra row, so 10
            // rows give (10 + 1) * 22 + 2 = 244 pixels.
            var rows = Model?.Rows ?? 10;
            var caption = Model?.GetLanguageString(AttributeNames.FormViewWidget.Name) ??
                          Model?.Attribute?.Name ?? Model?.DisplayValue;
            GridControl = GuiFactory.CreateGridControl(caption);

            // If the grid's main view is not a GridView, setup stops here and ValueControl is
            // never assigned.
            if (GridView == null)
            {
                return;
            }

            if (Model?.TableView?.DynamicRowHeight == true)
            {
                GridView.OptionsView.RowAutoHeight = true;
            }

            GridView.Columns.Clear();
            // addColumns returns the summed width of the visible columns. MinWidth only ever grows
            // from it, and it is the default grid width when the model gives none.
            var columnsWidth = addColumns(Model?.TableView, addHiddenColumn: true);
            MinWidth = Math.Max(MinWidth, columnsWidth);
            MinHeight = base.Height;
            GridControl.Size = new Size(Model?.Width ?? columnsWidth, (rows + 1) * 22 + 2);

            GridControl.KeyDown += gridControlKeyDown;
            GridControl.DoubleClick += gridControlDoubleClick;

            GridView.RowStyle += GridViewRowStyle;
            GridView.RowCountChanged += gridViewRowCountChanged;

            AttributeForFocusedRow = Model?.AttributeForFocusedRow?.TechnicalName;
            AttributeForFilteredList = Model?.AttributeForFilteredList?.TechnicalName;
            // Removing the handler in the empty case means an earlier configuration that mirrored
            // the focused row stops doing so.
            if (string.IsNullOrEmpty(AttributeForFocusedRow))
            {
                GridView.FocusedRowObjectChanged -= GridViewFocusedRowObjectChanged;
            }
            else
            {
                GridView.FocusedRowObjectChanged += GridViewFocusedRowObjectChanged;
            }

            if (string.IsNullOrEmpty(AttributeForFilteredList))
            {
                GridView.ColumnFilterChanged -= gridViewOnColumnFilterChanged;
                GridView.EndSorting -= gridViewOnColumnFilterChanged;
            }
            else
            {
                // EndSorting is routed to the same handler because a new sort order changes the
                // order of FilteredObjects even when the filter is unchanged.
                GridView.ColumnFilterChanged += gridViewOnColumnFilterChanged;
                GridView.EndSorting += gridViewOnColumnFilterChanged;
            }

            GridView.CustomRowCellEdit += gridViewCustomRowCellEdit;
            GridView.TopRowChanged += gridViewOnTopRowChanged;
            // Every layout change (column, width, position, menu action) saves the current user's
            // column layout again.
            GridView.ColumnChanged += gridViewOnColumnChanged;
            GridView.ColumnWidthChanged += gridViewOnColumnChanged;
            GridView.ColumnPositionChanged += gridViewOnColumnChanged;
            GridView.GridMenuItemClick += gridViewOnColumnChanged;
            GridView.PopupMenuShowing += gridViewOnPopupMenuShowing;

            // The sorting pair keeps focus on the same row handle across a sort; see the two
            // handlers below.
            GridView.StartSorting += gridViewStartSorting;
            GridView.EndSorting += gridViewEndSorting;

            ValueControl = GridControl;

            if (IsPreview)
            {
                return;
            }

            detailsFormView = Model?.DetailsFormView;
            var attribute = Model?.Attribute;
            runCodeWhenActivated = Model?.RunCodeWhenActivated == true;
            defaultViewBehavior = Model?.DefaultViewBehavior;
            referencedEntityType = attribute?.ReferencedEntity?.CodeType;
            var inverseAttribute = attribute?.InverseAttribute;
            inverseAttributeName = inverseAttribute?.TechnicalName;
        }

        /// <summary>
        /// Example: focus on handle 3 before a sort puts focus back on handle 3 afterwards, which
        /// may now show a different object.
        /// </summary>
        private void gridViewEndSorting(object sender, EventArgs e)
        {
            if (indexBeforeSorting == null)
            {
                return;
            }

            SelectedRowIndex = indexBeforeSorting.Value;
        }

        private void gridViewStartSorting(object sender, EventArgs e)
        {
            indexBeforeSorting = GridView?.FocusedRowHandle;
        }

        /// <summary>
        /// Adds a reset entry only to the column header menu. The entry deletes the saved column
        /// layout for this table view and reopens the form, so the columns are rebuilt from the
        /// table view defaults. The caption is German when the UI culture's two-letter language is
        /// "de".
        /// </summary>
        private void gridViewOnPopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            if (e.MenuType != GridMenuType.Column)
            {
                return;
            }

            var item = new DXMenuItem(CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower().Equals("de") ?
                "Spaltenanpassungen zurücksetzen" : "Reset column configurations", (s, args) =>
            {
                Log.Debug(MethodBase.GetCurrentMethod().Fullname() ?? "");
                ColumnConfiguration.Delete(Model?.TableView);
                ObjectForm.Reopen();
            }) { Tag = e.HitInfo.Column };
            // Inserting at the current item count appends the entry after the grid's built-in
            // items.
            var count = e.Menu.Items.Count;
            e.Menu.Items.Insert(count, item);
        }

        /// <summary>
        /// Only visible columns are saved, in display order. Their position in that order becomes
        /// each configuration's SortKey, and configurations for hidden columns are deleted.
        /// </summary>
        private void gridViewOnColumnChanged(object sender, EventArgs e)
        {
            var tableView = Model?.TableView;
            if (tableView == null)
            {
                return;
            }

            var visibleColumns = GridView.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).ToList();
            saveColumnConfigurations(tableView, visibleColumns);
        }

        private void gridViewOnTopRowChanged(object sender, EventArgs e)
        {
            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}: {GridView.TopRowIndex}");
            mostRecentTopRowIndex = TopRowIndex;
        }

        /// <summary>
        /// Stops using the row back colour that SetReadOnly sets.
        /// </summary>
        public override void SetEditable()
        {
            base.SetEditable();
            if (GridView == null)
            {
                return;
            }

            GridView.Appearance.Row.Options.UseBackColor = false;
        }

        /// <summary>
        /// The grey tint is set only outside preview, but the flag is turned on in both cases, so a
        /// preview uses whatever row back colour is already set.
        /// </summary>
        public override void SetReadOnly()
        {
            base.SetReadOnly();
            if (GridView == null)
            {
                return;
            }

            if (!IsPreview)
            {
                GridView.Appearance.Row.BackColor = Color.FromArgb(208, 213, 220);
            }

            GridView.Appearance.Row.Options.UseBackColor = true;
        }

        #region Value

        /// <summary>
        /// Off the UI thread the call is re-posted and returns at once, so callers cannot rely on
        /// the grid being refreshed when it returns. It is skipped during a row exchange.
        /// </summary>
        public override void RefreshFrontendValueFromObject()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (exchangeOngoing)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(RefreshFrontendValueFromObject);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            base.RefreshFrontendValueFromObject();

            if (GridControl == null)
            {
                return;
            }

            GridView?.RefreshData();
        }

        /// <summary>
        /// Rebinding requires the view. The setter does nothing while a row exchange runs or before
        /// Configure has built a GridView.
        /// </summary>
        public object Value
        {
            get => value;

            set
            {
                if (exchangeOngoing)
                {
                    return;
                }

                if (GridControl == null)
                {
                    return;
                }

                if (GridView == null)
                {
                    return;
                }

                var performanceMonitoringStartTime = DateTime.Now;
                try
                {
                    // Unsubscribing must see the old list, so it runs before the field is
                    // replaced; registerToItems then subscribes the new items before the grid
                    // binds them.
                    unregisterFromItems();
                    this.value = value;
                    registerToItems();
                    GridControl.DataSource = value;
                }
                finally
                {
                    // The duration is logged even if unsubscribing, subscribing or binding throws.
                    Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime, AttributeName);
                }
            }
        }

        /// <summary>
        /// Null when the bound value is not an IList; every list operation in this class then
        /// becomes a no-op.
        /// </summary>
        public IList Objects => value as IList;

        /// <summary>
        /// The rows the grid currently shows, after its filter and sort, in display order. It is
        /// null without a GridView.
        /// </summary>
        public IList FilteredObjects => GridView?.DataController.GetAllFilteredAndSortedRows();

        /// <summary>
        /// This is a grid row handle, not an index into Objects. Under a sort or filter the two
        /// differ, and GetDataSourceRowIndex converts between them. Without a view it reads as 0.
        /// </summary>
        public int SelectedRowIndex
        {
            get => GridView?.FocusedRowHandle ?? 0;

            set
            {
                if (GridView == null)
                {
                    return;
                }

                GridView.FocusedRowHandle = value;
            }
        }

        public int TopRowIndex
        {
            get => GridView?.TopRowIndex ?? 0;

            set
            {
                if (GridView == null)
                {
                    return;
                }

                GridView.TopRowIndex = value;
            }
        }

        #endregion

        /// <summary>
        /// Converts the focused row handle to a list index and returns that list entry. It returns
        /// null when there is no grid or list, or when either the handle or the converted index
        /// falls outside 0 to Count - 1, which rejects negative handles.
        /// </summary>
        public Object SelectedObject
        {
            get
            {
                if (GridControl == null)
                {
                    return null;
                }

                if (GridView == null)
                {
                    return null;
                }

                if (Objects == null)
                {
                    return null;
                }

                if (SelectedRowIndex < 0 || SelectedRowIndex >= Objects.Count)
                {
                    return null;
                }

                var index = GridView.GetDataSourceRowIndex(SelectedRowIndex);
                if (index < 0 || index >= Objects.Count)
                {
                    return null;
                }

                return Objects[index] as Object;
            }
        }

        #region Rows

        /// <summary>
        /// ShowObject on the given administration displays the new row, because AddRow activates it
        /// by default. The finally block clears the administration even if adding throws.
        /// </summary>
        public void AddRowUsing(IObjectAdministration admin)
        {
            ObjectAdministration = admin;
            try
            {
                AddRow();
            }
            finally
            {
                ObjectAdministration = null;
            }
        }

        /// <summary>
        /// Both checks use row handles. With 5 rows, handle 0 has no previous item and handle 4 has
        /// no next item, since 4 is not less than 5 - 1.
        /// </summary>
        public bool HasPreviousItem()
        {
            return SelectedRowIndex > 0;
        }

        public bool HasNextItem()
        {
            return SelectedRowIndex < GridView.RowCount - 1;
        }

        /// <summary>
        /// Moves focus one handle and then activates whatever SelectedObject returns.
        /// </summary>
        public void ActivatePreviousRowUsing(IObjectAdministration admin)
        {
            MoveUpSelection();
            ActivateSelectedRowUsing(admin);
        }

        public void ActivateNextRowUsing(IObjectAdministration admin)
        {
            MoveDownSelection();
            ActivateSelectedRowUsing(admin);
        }

        public void ActivateSelectedRowUsing(IObjectAdministration admin)
        {
            ObjectAdministration = admin;
            try
            {
                ActivateSelectedRow();
            }
            finally
            {
                ObjectAdministration = null;
            }
        }

        /// <summary>
        /// Saves pending edits in the owning form first, so they are not lost when another object
        /// is opened.
        /// </summary>
        public void ActivateSelectedRow()
        {
            if (GridControl == null)
            {
                return;
            }

            if (GridView == null)
            {
                return;
            }

            ObjectForm?.SaveAmendments();
            ActivateObject(SelectedObject);
        }

        public void Activate(Object obj)
        {
            ObjectForm?.SaveAmendments();
            ActivateObject(obj);
        }

        /// <summary>
        /// Uses the first selected row. A row already at the top wraps to the end: PlaceAfter gives
        /// it the last row's SortKey plus one. Any other row swaps SortKeys with the row above it.
        /// Hidden objects are not moved.
        /// </summary>
        public void MoveUpSelectedRow()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(MoveUpSelectedRow);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            if (GridControl == null)
            {
                return;
            }

            if (SelectedObject == null)
            {
                return;
            }

            if (SelectedObject.IsHidden())
            {
                return;
            }

            var selectedRows = GridView?.GetSelectedRows();
            if (selectedRows == null || !selectedRows.Any())
            {
                return;
            }

            var selectedIndex = selectedRows.First();
            if (selectedIndex <= 0)
            {
                var lastIndex = GridView.RowCount - 1;
                PlaceAfter(selectedIndex, lastIndex);
            }
            else
            {
                var previousIndex = selectedIndex - 1;
                ExchangeRows(selectedIndex, previousIndex);
            }
        }

        /// <summary>
        /// The mirror of MoveUpSelectedRow. The bottom row wraps to the front through PlaceBefore,
        /// with the first row's SortKey minus one; any other row swaps with the row below it.
        /// </summary>
        public void MoveDownSelectedRow()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(MoveDownSelectedRow);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            if (GridControl == null)
            {
                return;
            }

            if (SelectedObject == null)
            {
                return;
            }

            if (SelectedObject.IsHidden())
            {
                return;
            }

            var selectedRows = GridView?.GetSelectedRows();
            if (selectedRows == null || !selectedRows.Any())
            {
                return;
            }

            var selectedIndex = selectedRows.First();
            if (selectedIndex >= GridView.RowCount - 1)
            {
                PlaceBefore(selectedIndex, 0);
            }
            else
            {
                var nextIndex = selectedIndex + 1;
                ExchangeRows(selectedIndex, nextIndex);
            }
        }

        /// <summary>
        /// Only decrements the focused handle; bounds are not checked here. HasPreviousItem tells
        /// whether a previous row exists.
        /// </summary>
        public void MoveUpSelection()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(MoveUpSelection);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            SelectedRowIndex--;
        }

        /// <summary>
        /// Only increments the focused handle; HasNextItem tells whether a next row exists.
        /// </summary>
        public void MoveDownSelection()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(MoveDownSelection);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            SelectedRowIndex++;
        }

        /// <summary>
        /// Ignores a null index, a negative index and any index at or past RowCount. The lambda
        /// captures the index, so the re-posted call gets the same argument.
        /// </summary>
        public void Select(int? index)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => { Select(index); });
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            if (index == null)
            {
                return;
            }

            if (index < 0)
            {
                return;
            }

            // An index past the last row is ignored.
            if (index >= GridView.RowCount)
            {
                return;
            }

            SelectedRowIndex = index.Value;
        }

        /// <summary>
        /// Unlike most methods here it uses the blocking Invoke, because the caller needs the
        /// returned object. It returns null when there is no grid, the widget is read-only or obj
        /// is null.
        /// </summary>
        public Object AddRow(Object obj, bool activate = true)
        {
            if (MainFormInvokeRequired)
            {
                return (Object)MainForm.Invoke(() => AddRow(obj, activate));
            }

            if (GridControl == null)
            {
                return null;
            }

            if (GridView == null)
            {
                return null;
            }

            if (ReadOnly)
            {
                return null;
            }

            if (obj == null)
            {
                return null;
            }

            obj.Amended += ItemAmended;
            obj.Deleted += ItemDeleted;
            // When the value is not an IList nothing is added, but the row search below still runs
            // and simply finds no match.
            Objects?.Add(obj);
            GridView.RefreshData();

            // Finds the new object's row handle with a linear scan, because its position depends
            // on the grid's sort and filter. It then focuses that row and scrolls it into view.
            var count = GridView.RowCount;
            for (var i = 0; i < count; i++)
            {
                var row = GridView.GetRow(i);
                if (!obj.Equals(row))
                {
                    continue;
                }

                SelectedRowIndex = i;
                GridView.MakeRowVisible(i);
                break;
            }

            if (activate)
            {
                ActivateObject(obj);
            }

            return obj;
        }

        /// <summary>
        /// Creates a new object through CreateObject and appends it like the overload above. The
        /// parent is refreshed before the grid redraws so it reflects the new composition.
        /// </summary>
        public Object AddRow(bool activate = true)
        {
            if (MainFormInvokeRequired)
            {
                return (Object)MainForm.Invoke(() => AddRow(activate));
            }

            if (GridControl == null)
            {
                return null;
            }

            if (GridView == null)
            {
                return null;
            }

            if (ReadOnly)
            {
                return null;
            }

            var obj = CreateObject();
            if (obj == null)
            {
                return null;
            }

            obj.Amended += ItemAmended;
            obj.Deleted += ItemDeleted;
            Objects?.Add(obj);

            charisObj?.Refresh();
            GridView.RefreshData();

            var count = GridView.RowCount;
            for (var i = 0; i < count; i++)
            {
                var row = GridView.GetRow(i);
                if (!obj.Equals(row))
                {
                    continue;
                }

                SelectedRowIndex = i;
                GridView.MakeRowVisible(i);
                break;
            }

            if (activate)
            {
                ActivateObject(obj);
            }

            return obj;
        }

        /// <summary>
        /// After the deletion, focus goes back to the same handle, clamped to the last row.
        /// Deleting handle 4 of 5 rows leaves 4 rows, and 4 &gt;= 3 puts focus on 3. Deleting
        /// handle 1 keeps focus on 1, which now shows the next object.
        /// </summary>
        public void DeleteSelectedRow()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(DeleteSelectedRow);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            var performanceMonitoringStartTime = DateTime.Now;

            if (GridControl == null)
            {
                return;
            }

            if (GridView == null)
            {
                return;
            }

            if (ReadOnly)
            {
                return;
            }

            var deletedIndex = SelectedRowIndex;
            try
            {
                ObjectForm?.SaveAmendments();
                DeleteRow(SelectedRowIndex);
            }
            finally
            {
                var count = GridView.RowCount;
                SelectedRowIndex = deletedIndex >= count - 1 ? count - 1 : deletedIndex;
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime, CurrentObject?.ToString());
            }
        }

        /// <summary>
        /// These members pass background work on to the owning form and do nothing when there is
        /// none.
        /// </summary>
        public void Await(IList<VoidBackgroundWorkerMethod> methods)
        {
            ObjectForm?.Await(methods);
        }

        public void Await(VoidBackgroundWorkerMethod method)
        {
            ObjectForm?.Await(method);
        }

        public void Await(VoidBackgroundWorkerParamMethod method, object param)
        {
            ObjectForm?.Await(method, param);
        }

        public void RunAsync(VoidBackgroundWorkerMethod method)
        {
            ObjectForm?.RunAsync(method);
        }

        public void RunAsync(VoidBackgroundWorkerParamMethod method, object param)
        {
            ObjectForm?.RunAsync(method, param);
        }

        #endregion

        /// <summary>
        /// Null before Configure, and when the control's main view is not a GridView.
        /// </summary>
        protected GridView GridView => GridControl?.MainView as GridView;

        #endregion

        #region Viewmodel Operations

        protected override void ApplyNewValue(object newValue)
        {
            applyNewValue(newValue);
        }

        /// <summary>
        /// With a focused-row attribute, a focus that differs from the parent's attribute counts as
        /// a change, so applyNewValue runs and refocuses the row. Otherwise only the lists are
        /// compared.
        /// </summary>
        protected override bool IsSameValue(object newValue)
        {
            if (!string.IsNullOrEmpty(AttributeForFocusedRow))
            {
                if (!Equals(SelectedObject, charisObj?.GetProperty(AttributeForFocusedRow)))
                {
                    return false;
                }
            }

            return IsSameList(Value, newValue);
        }

        /// <summary>
        /// Refreshes the current object first, so the referenced list is read from fresh state.
        /// </summary>
        protected override object GetValue()
        {
            (CurrentObject as Object)?.Refresh();
            return CurrentObject.GetReferencedObject(AttributeName);
        }

        protected override void DeleteValue()
        {
            DeleteAllRows();
        }

        /// <summary>
        /// Skipped while the widget is invisible or a row exchange runs. A null current object
        /// clears the grid. Before UpdateAsync, the selection, row handle and top row are saved so
        /// applyNewValue and selectObject can restore them after the rebind. An
        /// InvalidOperationException is swallowed.
        /// </summary>
        protected override void AssignValueFromObject()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (!Visible)
            {
                return;
            }

            if (exchangeOngoing)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(AssignValueFromObject);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            var performanceMonitoringStartTime = DateTime.Now;

            if (GridControl == null)
            {
                return;
            }

            if (GridView == null)
            {
                return;
            }

            if (CurrentObject == null)
            {
                Value = null;
                return;
            }

            base.AssignValueFromObject();
            try
            {
                selectedObject = SelectedObject;
                selectedRowIndex = SelectedRowIndex;
                topRowIndex = TopRowIndex;
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, " +
                            $"saving topRowIndex for {AttributeName}: {topRowIndex}");
                UpdateAsync();
            }
            catch (InvalidOperationException)
            {
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime, AttributeName);
            }
        }

        /// <summary>
        /// Detaches the focused-row attribute listener and each item's handlers, so items that
        /// outlive the widget no longer call back into it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            unregisterFromSelectedObject();

            if (Value is IList items)
            {
                foreach (var item in items)
                {
                    if (item is Object obj)
                    {
                        obj.Amended -= ItemAmended;
                        obj.Deleted -= ItemDeleted;
                    }
                }
            }

            if (GridControl != null)
            {
                GridControl.KeyDown -= gridControlKeyDown;
                GridControl.DoubleClick -= gridControlDoubleClick;
            }

            if (GridView != null)
            {
                GridView.RowStyle -= GridViewRowStyle;
                GridView.RowCountChanged -= gridViewRowCountChanged;
                GridView.FocusedRowObjectChanged -= GridViewFocusedRowObjectChanged;
                GridView.CustomRowCellEdit -= gridViewCustomRowCellEdit;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// When an inverse attribute is set and allObjectsValid reports a failure, a German line
        /// saying at least one row is invalid is appended to the base hint, on a new line, or used
        /// alone when the hint is empty.
        /// </summary>
        protected override string BuildErrorMessage()
        {
            var performanceMonitoringStartTime = DateTime.Now;
            try
            {
                var hint = base.BuildErrorMessage();
                if (string.IsNullOrEmpty(inverseAttributeName))
                {
                    return hint;
                }

                if (allObjectsValid())
                {
                    return hint;
                }

                var invalidRowMessage = "Mindestens eine Zeile ist ungültig.";
                return string.IsNullOrEmpty(hint)
                    ? invalidRowMessage
                    : hint + Environment.NewLine + invalidRowMessage;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Colours each row from two optional attributes of its object, named by the table view's
        /// foreground and background settings. HighPriority lets these colours take precedence over
        /// the grid's own row styling. Hidden objects always get dark grey text.
        /// </summary>
        protected void GridViewRowStyle(object sender, RowStyleEventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            var obj = GridView.GetRow(e.RowHandle) as Object;

            if (obj == null)
            {
                return;
            }

            var foreColor = obj.GetProperty(Model?.TableView?.ForegroundColor?.TechnicalName) as string;
            var backColor = obj.GetProperty(Model?.TableView?.BackgroundColor?.TechnicalName) as string;
            var realBackColor = getBackColor(e, backColor);
            e.HighPriority = true;
            e.Appearance.BackColor = realBackColor;
            e.Appearance.ForeColor = obj.IsHidden() ?
                Color.DarkGray : getForeColor(e, foreColor, realBackColor);
        }

        #endregion

        #region Delete, Item-Update

        /// <summary>
        /// InChange blocks re-entry. Each pass takes the object at row handle 0, detaches its
        /// handlers, deletes it in the database, tells the parent, then removes it from the list,
        /// until the list is empty. If row 0 does not hold an Object while items remain, the
        /// exception ends the loop. The guards sit inside the try so InChange is always reset.
        /// </summary>
        protected void DeleteAllRows()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(DeleteAllRows);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            if (Objects == null)
            {
                return;
            }

            if (InChange)
            {
                return;
            }

            try
            {
                InChange = true;
                LastChanged = DateTime.Now;

                if (GridControl == null)
                {
                    return;
                }

                if (GridView == null)
                {
                    return;
                }

                if (ReadOnly)
                {
                    return;
                }

                while (Objects.Count > 0)
                {
                    var obj = GridView.GetRow(0) as Object;

                    if (obj == null)
                    {
                        throw new Exception("element is not of expected type");
                    }

                    obj.Amended -= ItemAmended;
                    obj.Deleted -= ItemDeleted;
                    obj.DeleteInDatabase();
                    charisObj?.InvokeChanged(AttributeName, obj, null);
                    Objects.Remove(obj);
                }

                UpdateAsync();
                GridView.RefreshData();
            }
            finally
            {
                InChange = false;
            }
        }

        /// <summary>
        /// The index is a row handle. Hidden objects are not deleted. The object is not removed
        /// from Objects here; the parent is re-read from the database and UpdateAsync rebuilds the
        /// list from it.
        /// </summary>
        protected void DeleteRow(int index)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => DeleteRow(index));
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            var performanceMonitoringStartTime = DateTime.Now;
            try
            {
                if (GridControl == null)
                {
                    return;
                }

                if (GridView == null)
                {
                    return;
                }

                if (ReadOnly)
                {
                    return;
                }

                var obj = GridView.GetRow(index) as Object;

                if (obj == null)
                {
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                if (obj.IsHidden())
                {
                    return;
                }

                obj.Amended -= ItemAmended;
                obj.Deleted -= ItemDeleted;
                obj.DeleteInDatabase();

                charisObj?.ReadFromDatabase();
                charisObj?.InvokeChanged(AttributeName, obj, null);
                UpdateAsync();
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime, CurrentObject?.ToString());
            }
        }

        /// <summary>
        /// In batch mode only the parent is registered as amended, and no UI work is done.
        /// Otherwise the list is rebuilt, but only while the widget is visible.
        /// </summary>
        protected void ItemDeleted(object sender, EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (RuntimeSettings.BatchMode)
            {
                RuntimeSettings.RegisterAmendedObject(CurrentObject as Object);
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => { ItemDeleted(sender, e); });
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            if (!Visible)
            {
                return;
            }

            UpdateAsync();
        }

        /// <summary>
        /// Same batch and visibility rules as ItemDeleted, but it only redraws the rows from the
        /// existing data source instead of rebuilding the list.
        /// </summary>
        protected void ItemAmended(object sender, EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (RuntimeSettings.BatchMode)
            {
                RuntimeSettings.RegisterAmendedObject(CurrentObject as Object);
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => { ItemAmended(sender, e); });
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            if (!Visible)
            {
                return;
            }

            GridControl.RefreshDataSource();
        }

        #endregion

        #region Activate Row

        /// <summary>
        /// Decision order: the object is refreshed and the optional parent hook runs; an enabled
        /// default view behaviour is executed instead of anything else; otherwise an administration
        /// shows the object; otherwise the details view opens it. With no activation code and no
        /// details view, a read-only widget ignores the request and an editable one throws. The
        /// wait cursor is reset in finally.
        /// </summary>
        protected void ActivateObject(Object obj)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => { ActivateObject(obj); });
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            var performanceMonitoringStartTime = DateTime.Now;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (GridControl == null)
                {
                    return;
                }

                if (GridView == null)
                {
                    return;
                }

                if (obj == null)
                {
                    return;
                }

                if (obj.IsHidden())
                {
                    return;
                }

                obj.Refresh();
                if (runCodeWhenActivated)
                {
                    // The parent method name is built from the attribute name; for an attribute
                    // "Positions" it is "SelectedItemInPositionsActivated". The call is skipped
                    // when the parent has no such method.
                    charisObj?.InvokeVoidMethodIfExists($"SelectedItemIn{AttributeName}Activated", ObjectForm);
                }

                if (defaultViewBehavior != null)
                {
                    // With no enabling condition the behaviour is blocked only when the widget is
                    // read-only. With one, the parent's boolean property of that name must be
                    // exactly true.
                    var enabled = defaultViewBehavior.EnablingCondition;
                    if (enabled == null)
                    {
                        if (ReadOnly)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (charisObj?.GetProperty(enabled.TechnicalName) as bool? != true)
                        {
                            return;
                        }
                    }

                    if (defaultViewBehavior.HasConfirmationQuestion() && !ObjectForm.IsRunning(defaultViewBehavior.Behavior))
                    {
                        if (!defaultViewBehavior.Confirmed())
                        {
                            return;
                        }

                        // The timer restarts after the confirmation dialog, so the user's thinking
                        // time is not logged as activation cost.
                        performanceMonitoringStartTime = DateTime.Now;
                    }

                    if (MainForm != null && !ObjectForm.IsRunning(defaultViewBehavior.Behavior))
                    {
                        ObjectForm.ExecuteBehavior(defaultViewBehavior, charisObj, OwnerFormView);
                        return;
                    }
                }

                if (ObjectAdministration != null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    ObjectAdministration.ShowObject(obj, this);
                    return;
                }

                if (!runCodeWhenActivated && detailsFormView == null)
                {
                    if (ReadOnly)
                    {
                        return;
                    }

                    throw new Exception("no behavior and no form view defined");
                }

                detailsFormView?.Show(obj, this, null, ObjectForm);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime);
            }
        }

        #endregion

        #region Edit Operation

        /// <summary>
        /// Moves a row behind the target by giving it the target's SortKey plus one; a target key
        /// of 7 gives 8. Only the moved object is written. The parent's focused-row attribute is
        /// pointed at it, and the list is reloaded only when the attribute computes its value by
        /// code.
        /// </summary>
        private void PlaceAfter(int index, int targetIndex)
        {
            var movedObject = GridView.GetRow(index) as Object;
            var targetObject = GridView.GetRow(targetIndex) as Object;
            if (movedObject == null)
            {
                return;
            }

            if (targetObject == null)
            {
                return;
            }

            movedObject.SortKey = (targetObject.SortKey + 1);
            movedObject.WriteToDatabase();

            if (Objects == null)
            {
                return;
            }

            focusedObjectChanged(movedObject);

            if (Model?.Attribute?.RunCodeForValue != true)
            {
                return;
            }

            charisObj?.Refresh();
            UpdateAsync();
        }

        /// <summary>
        /// The mirror of PlaceAfter: the moved object gets the target's SortKey minus one, so a
        /// first-row key of 1 gives 0.
        /// </summary>
        private void PlaceBefore(int index, int targetIndex)
        {
            var movedObject = GridView.GetRow(index) as Object;
            var targetObject = GridView.GetRow(targetIndex) as Object;
            if (movedObject == null)
            {
                return;
            }

            if (targetObject == null)
            {
                return;
            }

            movedObject.SortKey = (targetObject.SortKey - 1);
            movedObject.WriteToDatabase();

            if (Objects == null)
            {
                return;
            }

            focusedObjectChanged(movedObject);

            if (Model?.Attribute?.RunCodeForValue != true)
            {
                return;
            }

            charisObj?.Refresh();
            UpdateAsync();
        }

        /// <summary>
        /// Swaps the SortKeys of two rows and writes both objects; keys 3 and 4 become 4 and 3. The
        /// flag is set before the thread check, so when the call is re-posted, finally clears it at
        /// once and the posted call sets it again.
        /// </summary>
        protected void ExchangeRows(int index1, int index2)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (exchangeOngoing)
            {
                return;
            }

            if (index1 == index2)
            {
                return;
            }

            try
            {
                exchangeOngoing = true;
                if (MainFormInvokeRequired)
                {
                    MainForm.BeginInvoke(() => { ExchangeRows(index1, index2); });
                    return;
                }

                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

                if (GridControl == null)
                {
                    return;
                }

                if (GridView == null)
                {
                    return;
                }

                var obj1 = GridView.GetRow(index1) as Object;
                var obj2 = GridView.GetRow(index2) as Object;
                if (obj1 == null)
                {
                    return;
                }

                if (obj2 == null)
                {
                    return;
                }

                var sortKey1 = obj1.SortKey;
                obj1.SortKey = obj2.SortKey;
                obj2.SortKey = sortKey1;
                obj1.WriteToDatabase();
                obj2.WriteToDatabase();

                if (Objects == null)
                {
                    return;
                }

                // Without a focused-row attribute the list is reordered in place (at the list
                // indices of the two rows, which differ from the row handles under a sort or
                // filter) and focus follows the moved object to index2; with one, the parent's
                // attribute is updated and the list is left to be rebuilt.
                if (string.IsNullOrEmpty(AttributeForFocusedRow))
                {
                    var listIndex1 = GridView.GetDataSourceRowIndex(index1);
                    var listIndex2 = GridView.GetDataSourceRowIndex(index2);
                    Objects[listIndex1] = obj2;
                    Objects[listIndex2] = obj1;
                    SelectedRowIndex = index2;
                    return;
                }

                focusedObjectChanged(obj2);

                if (Model?.Attribute?.RunCodeForValue != true)
                {
                    return;
                }

                charisObj?.Refresh();
                UpdateAsync();
            }
            finally
            {
                exchangeOngoing = false;
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Without an inverse attribute, a standalone object comes from the referenced type's
        /// static NewObject. With one, the parent's generic NewComposition creates a child linked
        /// back through that attribute. The new object is read from the database and subscribed to
        /// before it is returned.
        /// </summary>
        protected Object CreateObject()
        {
            var performanceMonitoringStartTime = DateTime.Now;
            try
            {
                var obj = string.IsNullOrWhiteSpace(inverseAttributeName) ?
                    Reflection.InvokeStaticMethod<Object>(referencedEntityType, "NewObject") :
                    charisObj?.InvokeGenericMethod("NewComposition", referencedEntityType, inverseAttributeName) as Object;

                if (obj == null)
                {
                    return null;
                }

                obj.ReadFromDatabase();
                obj.Amended += ItemAmended;
                obj.Deleted += ItemDeleted;
                return obj;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime);
            }
        }

        #endregion

        #region Gridview Events

        /// <summary>
        /// Subscribed only when a focused-row attribute is configured, and ignored during row
        /// exchanges.
        /// </summary>
        protected void GridViewFocusedRowObjectChanged(object sender, FocusedRowObjectChangedEventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            if (exchangeOngoing)
            {
                return;
            }

            focusedObjectChanged(SelectedObject);
        }

        /// <summary>
        /// Writes the focused object into the parent's attribute through its "v_" value holder. It
        /// does nothing when the holder already holds that object, and errors from that comparison
        /// are ignored. The listener is removed before writing, so this write does not come back as
        /// an amendment. It is re-added to the holder read after the write, since the write may
        /// replace it.
        /// </summary>
        private void focusedObjectChanged(Object focusedObj)
        {
            if (exchangeOngoing)
            {
                return;
            }

            if (updating)
            {
                return;
            }

            if (string.IsNullOrEmpty(AttributeForFocusedRow))
            {
                return;
            }

            if (charisObj == null)
            {
                return;
            }

            var valueHolder = charisObj.GetProperty("v_" + AttributeForFocusedRow);
            try
            {
                if (valueHolder != null && valueHolder.GetValue()?.Equals(focusedObj) == true)
                {
                    return;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            if (valueHolder is Value value)
            {
                value.ValueAmended -= attributeForFocusedRowAmended;
            }

            charisObj.SetPropertyValue(AttributeForFocusedRow, focusedObj);
            valueHolder = charisObj.GetProperty("v_" + AttributeForFocusedRow);
            if (valueHolder is Value reference)
            {
                reference.ValueAmended += attributeForFocusedRowAmended;
            }
        }

        /// <summary>
        /// Used by Dispose to detach the listener that focusedObjectChanged attached.
        /// </summary>
        private void unregisterFromSelectedObject()
        {
            if (string.IsNullOrEmpty(AttributeForFocusedRow))
            {
                return;
            }

            var property = charisObj?.GetProperty("v_" + AttributeForFocusedRow);
            if (property is Value reference)
            {
                reference.ValueAmended -= attributeForFocusedRowAmended;
            }
        }

        /// <summary>
        /// Runs when the parent's focused-row attribute changes from elsewhere, and moves grid
        /// focus to the new object. A null attribute value leaves the focus as it is.
        /// </summary>
        private void attributeForFocusedRowAmended()
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
                MainForm.BeginInvoke(attributeForFocusedRowAmended);
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
            if (GridControl == null)
            {
                return;
            }

            if (GridView == null)
            {
                return;
            }

            if (Objects == null)
            {
                return;
            }

            var selectedObj = charisObj?.GetProperty(AttributeForFocusedRow);
            if (selectedObj == null)
            {
                return;
            }

            selectObject(selectedObj);
        }

        #endregion

        #region Current object

        /// <summary>
        /// The current object as the domain Object type; null when it is of another type.
        /// </summary>
        private Object charisObj => CurrentObject as Object;

        #endregion

        #region IFocusable

        bool IFocusable.Focus()
        {
            return base.Focus();
        }

        #endregion

        #region IObjectList

        public IObjectAdministration Admin => ObjectForm;

        #endregion

        #region Auxiliaries

        /// <summary>
        /// Chooses the object to refocus (the parent's focused-row attribute when configured,
        /// otherwise the current selection) before the list is replaced. It rebinds with updating
        /// set, then restores focus and scroll position in finally even if binding throws. Only
        /// after updating is cleared is the final focus written back once and scrolled into view.
        /// </summary>
        private void applyNewValue(object newValue)
        {
            if (Disposing)
            {
                return;
            }

            if (IsDisposed)
            {
                return;
            }

            if (MainFormInvokeRequired)
            {
                MainForm.BeginInvoke(() => { applyNewValue(newValue); });
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");

            updating = true;
            var obj = !string.IsNullOrEmpty(AttributeForFocusedRow)
                ? charisObj?.GetProperty(AttributeForFocusedRow) as Object
                : SelectedObject;
            // Read before the rebind, whose TopRowChanged would overwrite it.
            var recordedTopRowIndex = mostRecentTopRowIndex;
            try
            {
                Value = newValue;
            }
            finally
            {
                if (obj != null)
                {
                    try
                    {
                        selectObject(obj);
                    }
                    finally
                    {
                        // The top row is restored after selectObject, because focusing a row can
                        // scroll the grid.
                        GridView.TopRowIndex = recordedTopRowIndex;
                    }
                }
                else if (topRowIndex >= 0 && TopRowIndex != topRowIndex)
                {
                    Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, " +
                                $"restoring topRowIndex for {AttributeName}: {TopRowIndex} -> {topRowIndex}");
                    TopRowIndex = topRowIndex;
                }

                updating = false;

                focusedObjectChanged(SelectedObject);
                GridView.MakeRowVisible(SelectedRowIndex);
            }
        }

        /// <summary>
        /// Focuses the given object via its list index converted to a row handle; an object not in
        /// the list yields no usable handle. It then falls back to the snapshot object from
        /// AssignValueFromObject, then to the snapshot row handle clamped to the last list index. A
        /// snapshot of 7 with 5 items focuses 4. Setting -1 first forces a real focus change even
        /// if the handle was already focused.
        /// </summary>
        private void selectObject(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (!(Value is IList collection) || collection.Count == 0)
            {
                return;
            }

            var index = collection.IndexOf(obj);
            var rowIndex = GridView.GetRowHandle(index);
            if (Equals(GridView.FocusedRowHandle, rowIndex))
            {
                return;
            }

            if (rowIndex >= 0 && !Equals(GridView.FocusedRowHandle, rowIndex))
            {
                GridView.FocusedRowHandle = rowIndex;
                return;
            }

            if (!(Value is IList list))
            {
                return;
            }

            if (selectedObject != null && list.Contains(selectedObject))
            {
                SelectedRowIndex = -1;
                SelectedRowIndex = GridView.GetRowHandle(list.IndexOf(selectedObject));
                return;
            }

            if (selectedRowIndex < 0)
            {
                return;
            }

            if (selectedRowIndex == SelectedRowIndex)
            {
                return;
            }

            var maxIndex = list.Count - 1;
            if (selectedRowIndex > maxIndex)
            {
                SelectedRowIndex = maxIndex;
                return;
            }

            SelectedRowIndex = -1;
            SelectedRowIndex = selectedRowIndex;
            selectedRowIndex = -1;
        }

        /// <summary>
        /// Rebuilds the item subscriptions whenever the row count changes, so newly added items get
        /// handlers. Removing first keeps each item at one handler per event when it had one
        /// before.
        /// </summary>
        private void gridViewRowCountChanged(object sender, EventArgs e)
        {
            if (exchangeOngoing)
            {
                return;
            }

            if (Disposing)
            {
                return;
            }

            unregisterFromItems();
            registerToItems();
        }

        /// <summary>
        /// Builds one grid column per table view column and recurses into embedded table views with
        /// a dotted path. Context "Customer" and attribute "Address" give the prefix
        /// "Customer.Address". Sort indices restart at zero in each call. Returns the summed width
        /// of the visible columns, including embedded ones.
        /// </summary>
        private int addColumns(TableView tableView, string context = null, bool addHiddenColumn = false)
        {
            if (GridControl == null)
            {
                return 0;
            }

            if (GridView == null)
            {
                return 0;
            }

            var tableViewColumns = getTableViewColumns(tableView, tableView?.Columns);
            if (tableViewColumns == null || !tableViewColumns.Any())
            {
                return 0;
            }

            var columnWidth = 0;
            var index = 0;
            foreach (var tableViewColumn in tableViewColumns)
            {
                var attributeName = tableViewColumn.Attribute?.TechnicalName;
                if (tableViewColumn.EmbeddedTableView != null)
                {
                    var embeddedContext = !string.IsNullOrWhiteSpace(context) ? context + "." + attributeName : attributeName ?? "";
                    columnWidth += addColumns(tableViewColumn.EmbeddedTableView, embeddedContext);
                    continue;
                }

                var title = tableViewColumn.GetLanguageString(AttributeNames.TableViewColumn.Name);
                var width = tableViewColumn.Width ?? GuiDefaults.ListViewColumnWidth;
                var format = tableViewColumn.FormatString;
                var atype = tableViewColumn.Attribute?.AttributeType?.TechnicalName;
                var isBoolean = "Boolean".Equals(atype);
                var isNumeric = "Integer".Equals(atype) || "Real".Equals(atype);
                var isDateOrTime = "Date".Equals(atype) || "Time".Equals(atype) || "Instant".Equals(atype);
                var isFile = "File".Equals(atype);
                // Boolean columns bind to the value holder's AsString and Time columns to its
                // ValueAsDateTime; every other type binds the attribute directly.
                var fieldName = isBoolean ? "v_" + attributeName + ".AsString" :
                    "Time".Equals(atype) ? "v_" + attributeName + ".ValueAsDateTime" : attributeName;
                string fieldString = !string.IsNullOrWhiteSpace(context) ? context + "." + fieldName : fieldName ?? "";
                var fixedWidth = tableViewColumn.FixedWidth.ValueAsBoolean();

                var columnHeader = tableViewColumn.Invisible == true ? 
                    createHiddenColumnHeader(title, fieldString, width, fixedWidth) :
                    createColumnHeader(title, fieldString, width, fixedWidth);
                GridView.Columns.Add(columnHeader);

                var sortingDirection = tableViewColumn.SortingDirection;
                if (sortingDirection != null)
                {
                    // Only "ascending" and "descending" sort; any other name leaves the column
                    // unsorted and takes no sort index.
                    columnHeader.SortOrder = Equals(sortingDirection.Name, "ascending") ? ColumnSortOrder.Ascending :
                            Equals(sortingDirection.Name, "descending") ? ColumnSortOrder.Descending :
                            ColumnSortOrder.None;
                    if (!Equals(columnHeader.SortOrder, ColumnSortOrder.None))
                    {
                        columnHeader.SortIndex = index++;
                        columnHeader.SortMode = ColumnSortMode.Value;
                    }
                }

                var horizontalAlignment = tableViewColumn.HorizontalAlignment;
                if (horizontalAlignment != null)
                {
                    columnHeader.AppearanceCell.Options.UseTextOptions = true;
                    columnHeader.AppearanceCell.TextOptions.HAlignment =
                        Equals(horizontalAlignment.Name, "near") ? HorzAlignment.Near :
                        Equals(horizontalAlignment.Name, "far") ? HorzAlignment.Far :
                        Equals(horizontalAlignment.Name, "center") ? HorzAlignment.Center :
                        HorzAlignment.Default;
                }
                else if (isBoolean)
                {
                    columnHeader.AppearanceCell.Options.UseTextOptions = true;
                    columnHeader.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Center;
                }

                if (isNumeric)
                {
                    columnHeader.DisplayFormat.FormatType = FormatType.Numeric;
                    // An explicit format string wins. Otherwise Integer shows thousands separators
                    // with no decimals and Real with two decimals.
                    columnHeader.DisplayFormat.FormatString = !string.IsNullOrWhiteSpace(format) ? format :
                        "Integer".Equals(atype) ? "#,##0" :
                        "Real".Equals(atype) ? "#,##0.00" :
                        null;
                }

                if (isDateOrTime)
                {
                    columnHeader.DisplayFormat.FormatType = FormatType.DateTime;
                    // Date defaults to day.month.year and Time to hours:minutes. Instant has no
                    // default, so without an explicit format its format string stays null.
                    columnHeader.DisplayFormat.FormatString = !string.IsNullOrWhiteSpace(format) ? format :
                        "Date".Equals(atype) ? "dd.MM.yyyy" :
                        "Time".Equals(atype) ? "HH:mm" :
                        null;
                }

                if (isFile)
                {
                    columnHeader.Tag = attributeName;
                    // File columns make the whole view editable, but ShowingEditor cancels editing
                    // in every column except the file columns (those with a Tag); each file column
                    // adds the same handler, so none overrides another's.
                    GridView.OptionsBehavior.Editable = true;
                    GridView.OptionsBehavior.EditingMode = GridEditingMode.Inplace;
                    GridView.ShowingEditor += (s, e) =>
                    {
                        e.Cancel = GridView.FocusedColumn?.Tag == null;
                    };
                    // Each file column gets two button editors tagged with the same field path: an
                    // enabled open button and a disabled blank one. gridViewCustomRowCellEdit
                    // picks one per cell depending on whether the cell holds a file; only the
                    // first becomes the column's default editor.
                    var edit = new RepositoryItemButtonEdit
                    {
                        AutoHeight = false,
                        TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor
                    };
                    edit.Buttons[0].Tag = fieldString;
                    edit.Buttons[0].Caption = "öffnen...";
                    edit.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
                    edit.Buttons[0].Enabled = true;
                    edit.ButtonClick += fileButtonClicked;
                    GridControl.RepositoryItems.Add(edit);
                    columnHeader.ColumnEdit = edit;

                    var emptyEdit = new RepositoryItemButtonEdit
                    {
                        AutoHeight = false,
                        TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor
                    };
                    emptyEdit.Buttons[0].Tag = fieldString;
                    emptyEdit.Buttons[0].Caption = "";
                    emptyEdit.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
                    emptyEdit.Buttons[0].Enabled = false;
                    emptyEdit.ButtonClick += fileButtonClicked;
                    GridControl.RepositoryItems.Add(emptyEdit);
                }

                if (columnHeader == null)
                {
                    continue;
                }

                // With dynamic row height, columns without an editor get a memo editor so long
                // text can wrap and grow the row.
                if (tableView.DynamicRowHeight.ValueAsBoolean() && columnHeader.ColumnEdit == null)
                {
                    columnHeader.ColumnEdit = new RepositoryItemMemoEdit();
                }

                columnWidth += tableViewColumn.Invisible == true ? 0 : width;
            }
            
            return columnWidth;
        }

        /// <summary>
        /// Each visible column's configuration is found or created, then stamped with its display
        /// position and width. Existing configurations that were not confirmed, which belong to
        /// hidden or removed columns, are deleted. getTableViewColumns therefore treats those
        /// columns as invisible next time.
        /// </summary>
        private static void saveColumnConfigurations(TableViewBase tableView, List<GridColumn> visibleColumns)
        {
            if (tableView == null)
            {
                return;
            }

            var confirmedColumnConfigurations = new List<ColumnConfiguration>();
            var existingColumnConfigurations = getColumnConfigurations(tableView);
            var index = 0;
            foreach (var visibleColumn in visibleColumns)
            {
                assureColumnConfiguration(existingColumnConfigurations, confirmedColumnConfigurations,
                    tableView, visibleColumn, index++);
            }
            deleteUnconfirmedColumnConfigurations(existingColumnConfigurations, confirmedColumnConfigurations);
        }

        /// <summary>
        /// Nothing is saved when there is no current user. A configuration created here is written
        /// again right after, once its sort key and width are set.
        /// </summary>
        private static void assureColumnConfiguration(
            IEnumerable<ColumnConfiguration> existingColumnConfigurations,
            ICollection<ColumnConfiguration> confirmedColumnConfigurations,
            TableViewBase tableView, GridColumn visibleColumn, int index)
        {
            var user = User.CurrentUser();
            if (user == null)
            {
                return;
            }

            var fieldName = visibleColumn.FieldName;
            var config = existingColumnConfigurations?
                .FirstOrDefault(x => Equals(x.Fieldname, fieldName));
            if (config != null)
            {
                confirmedColumnConfigurations.Add(config);
            }
            else
            {
                config = createColumnConfiguration(tableView, user, fieldName);
            }

            config.SortKey = index;
            config.Width = visibleColumn.Width;
            config.WriteToDatabase();
        }

        /// <summary>
        /// Newly created configurations are missing from both lists and so are never deleted here.
        /// </summary>
        private static void deleteUnconfirmedColumnConfigurations(
            IEnumerable<ColumnConfiguration> existingColumnConfigurations,
            ICollection<ColumnConfiguration> confirmedColumnConfigurations)
        {
            var unconfirmedColumnConfigurations = existingColumnConfigurations?
                .Where(x => !confirmedColumnConfigurations.Contains(x))
                .ToList();
            if (unconfirmedColumnConfigurations == null)
            {
                return;
            }

            foreach (var unconfirmedColumnConfiguration in unconfirmedColumnConfigurations)
            {
                unconfirmedColumnConfiguration.DeleteInDatabase();
            }
        }

        /// <summary>
        /// Links the configuration to the user and the table view by their Loids, and also stores
        /// readable names for the user, the entity and the table view.
        /// </summary>
        private static ColumnConfiguration createColumnConfiguration(TableViewBase tableView, UserBase user, string fieldName)
        {
            var config = Object.NewObject<ColumnConfiguration>();
            config.UserLoid = user.Loid;
            config.TableLoid = tableView.Loid;
            config.Fieldname = fieldName;
            config.UserName = user.UserName;
            config.EntityNameOfTableView = tableView.Entity?.Name;
            config.TableViewName = tableView.Name;
            config.WriteToDatabase();
            return config;
        }

        /// <summary>
        /// Loads the current user's configurations for this table view, ordered by SortKey. It
        /// returns null when there is no table view or no user, and getTableViewColumns then keeps
        /// the default layout.
        /// </summary>
        private static IList<ColumnConfiguration> getColumnConfigurations(TableViewBase tableView)
        {
            if (tableView == null)
            {
                return null;
            }

            var user = User.CurrentUser();
            if (user == null)
            {
                return null;
            }

            return Object.ObjectsUsingSql<ColumnConfiguration>(
                $@"select
	{ColumnConfiguration.GetColumnNamesAsString("x")}
from
	[{DatabaseTables.ColumnConfiguration}] x
where
	x.{AttributeNames.ColumnConfiguration.UserLoid}='{user.Loid}'
	and x.{AttributeNames.ColumnConfiguration.TableLoid}='{tableView.Loid}'
order by
    x.SortKey asc");
        }

        /// <summary>
        /// Configured columns come first, in saved order, with their saved widths, and are forced
        /// visible. Every other column is appended as invisible. With columns A, B, C and
        /// configurations for C then A, the result is C, A (visible) and B (hidden). The
        /// TableViewColumn objects themselves are changed.
        /// </summary>
        private static IList<TableViewColumn> getTableViewColumns(TableViewBase tableView, IList<TableViewColumn> tableViewColumns)
        {
            var columnConfigurations = getColumnConfigurations(tableView);
            if (columnConfigurations == null || !columnConfigurations.Any())
            {
                return tableViewColumns;
            }

            var columns = new List<TableViewColumn>();
            foreach (var columnConfiguration in columnConfigurations)
            {
                var tableViewColumn = tableViewColumns.FirstOrDefault(x =>
                    Equals(x.AttributeTechnicalName, columnConfiguration.Fieldname));
                if (tableViewColumn != null)
                {
                    tableViewColumn.Invisible = null;
                    tableViewColumn.Width = columnConfiguration.Width;
                    columns.Add(tableViewColumn);
                }
            }

            foreach (var tableViewColumn in tableViewColumns)
            {
                if (columns.Contains(tableViewColumn))
                {
                    continue;
                }

                tableViewColumn.Invisible = true;
                columns.Add(tableViewColumn);
            }

            return columns;
        }

        #endregion

        #region Filter and sort are being reflected in the object

        /// <summary>
        /// For a filtered-list attribute "Orders" the rows are stored in property "OrdersObjects",
        /// and OnAmended then notifies the object's listeners.
        /// </summary>
        private void gridViewOnColumnFilterChanged(object sender, EventArgs e)
        {
            var obj = CurrentObject as Object;
            if (obj == null)
            {
                return;
            }

            obj.SetProperty(AttributeForFilteredList + "Objects", FilteredObjects);
            obj.OnAmended();
        }

        #endregion

        #region Edit Files

        /// <summary>
        /// Only tagged file columns are handled, and only when file columns have made the view
        /// editable. The editor chosen has the same field tag and a blank caption exactly when the
        /// cell value is null, so empty cells show a disabled button.
        /// </summary>
        private void gridViewCustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (!GridView.OptionsBehavior.Editable)
            {
                return;
            }

            var fieldName = e.Column.Tag as string;
            if (string.IsNullOrEmpty(fieldName))
            {
                return;
            }

            var row = GridView.GetRow(e.RowHandle);
            var value = row?.GetProperty(e.Column.FieldName);
            foreach (RepositoryItem item in GridControl.RepositoryItems)
            {
                if (!(item is RepositoryItemButtonEdit buttonEdit))
                {
                    continue;
                }

                if (!Equals(buttonEdit.Buttons[0].Tag, fieldName))
                {
                    continue;
                }

                if ((value == null && buttonEdit.Buttons[0].Caption != "") ||
                    (value != null && buttonEdit.Buttons[0].Caption == ""))
                {
                    continue;
                }

                e.RepositoryItem = buttonEdit;
                return;
            }
        }

        /// <summary>
        /// The button tag holds the field path, which is read from the selected row; values that
        /// are not a File are ignored. A local copy of the file is fetched with the owning form and
        /// opened through the shell.
        /// </summary>
        private void fileButtonClicked(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            var fieldName = e.Button.Tag as string;
            if (string.IsNullOrEmpty(fieldName))
            {
                return;
            }

            if (!(SelectedObject.GetProperty(fieldName) is File file))
            {
                return;
            }

            Shell.Open(file.GetLocalCopyAsync(ObjectForm));
        }

        #endregion

        #region UI

        private GridColumn createHiddenColumnHeader(string caption, string fieldName, int width, bool fixedWidth = false)
        {
            return createColumnHeader(caption, fieldName, width, fixedWidth, false);
        }

        /// <summary>
        /// Hidden columns get VisibleIndex -1, so they stay in the grid and can be shown again from
        /// the column chooser.
        /// </summary>
        private GridColumn createColumnHeader(string caption, string fieldName, int width,
            bool fixedWidth = false, bool visible = true)
        {
            var columnHeader = new GridColumn
            {
                Caption = caption, FieldName = fieldName,
                Visible = visible, VisibleIndex = visible ? 0 : -1, Width = width
            };
            if (fixedWidth)
            {
                columnHeader.OptionsColumn.FixedWidth = true;
            }
            return columnHeader;
        }
        #endregion

        #region Gridview Keypress Behavior

        /// <summary>
        /// Enter and F6 open the selected row through the form's ExecuteBehavior, and the key is
        /// suppressed so the grid does not also act on it. Ctrl+E copies the selected object to the
        /// clipboard.
        /// </summary>
        private void gridControlKeyDown(object sender, KeyEventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            switch (e.KeyData)
            {
                case Keys.Enter:
                case Keys.F6:
                    ObjectForm?.ExecuteBehavior(new VoidNullMethod(ActivateSelectedRow));
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
                case Keys.Control | Keys.E:
                    SelectedObject?.CopyToClipboard(Admin);
                    break;
            }
        }

        private void gridControlDoubleClick(object sender, EventArgs e)
        {
            if (Disposing)
            {
                return;
            }

            ActivateSelectedRow();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Register event handlers for amended and deleted objects in order to update the reference widget.
        /// </summary>
        private void registerToItems()
        {
            // Both null checks matter: value may be null, or it may not be an IList, in which case
            // Objects is null.
            if (value == null)
            {
                return;
            }

            if (Objects == null)
            {
                return;
            }

            foreach (var item in Objects)
            {
                if (item is Object obj)
                {
                    obj.Amended += ItemAmended;
                    obj.Deleted += ItemDeleted;
                }
            }
        }

        /// <summary>
        /// Must run against the list that was registered, which is why the Value setter calls it
        /// before replacing the field.
        /// </summary>
        private void unregisterFromItems()
        {
            if (value == null)
            {
                return;
            }

            if (Objects == null)
            {
                return;
            }

            foreach (var item in Objects)
            {
                if (item is Object obj)
                {
                    obj.Amended -= ItemAmended;
                    obj.Deleted -= ItemDeleted;
                }
            }
        }

        #endregion

        #region Validation

        private bool allObjectsValid()
        {
            var performanceMonitoringStartTime = DateTime.Now;
            try
            {
                if (string.IsNullOrEmpty(inverseAttributeName))
                {
                    return true;
                }

                if (detailsFormView == null)
                {
                    return true;
                }

                return true;
            }
            finally
            {
                Logging.LogDuration(MethodBase.GetCurrentMethod(), performanceMonitoringStartTime);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Without a colour name, the text colour is chosen to contrast with the back colour: a
        /// light selected colour on dark backgrounds, a dark one on bright backgrounds, a neutral
        /// one otherwise.
        /// </summary>
        private Color getForeColor(RowEventArgs e, string colorName, Color backColor)
        {
            if (string.IsNullOrWhiteSpace(colorName))
            {
                return backColor.IsDark() ? ColorExtension.ForeColorSelectedLight :
                    backColor.IsBright() ? ColorExtension.ForeColorSelectedDark : ColorExtension.ForeColorSelected;
            }

            return Color.FromName(colorName);
        }

        /// <summary>
        /// Without a colour name: focused row while the grid has focus gets accent colour 1,
        /// focused row without grid focus gets accent colour 2, all other rows the default. A named
        /// colour is blended with accent 1 at 0.5 or accent 2 at 0.75 under the same focus rules,
        /// and used unchanged otherwise.
        /// </summary>
        private Color getBackColor(RowEventArgs e, string colorName)
        {
            var isFocused = e.RowHandle == GridView.FocusedRowHandle;
            var parentCtrlHasFocus = GridControl.Focused;
            var color1 = Application.AccentColor1 ?? ColorExtension.HighlighColor1;
            var color2 = Application.AccentColor2 ?? ColorExtension.HighlighColor2;
            if (string.IsNullOrWhiteSpace(colorName))
            {
                return isFocused && parentCtrlHasFocus ? color1 :
                    isFocused ? color2 :
                    ColorExtension.BackColor;
            }

            var namedColor = Color.FromName(colorName);
            return isFocused && parentCtrlHasFocus ? namedColor.Blend(color1, 0.5) :
                isFocused ? namedColor.Blend(color2, 0.75) :
                namedColor;
        }

        #endregion
    }
}
