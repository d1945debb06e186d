// Stand-in for the DevExpress XtraGrid (grid control, grid view, columns) that de.ixvivia.Charis
// uses, written over a System.Windows.Forms.DataGridView in virtual mode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid {
  public enum ColumnSortMode { Default, Value, DisplayText, Custom }

  public class ViewRepositoryCollection : CollectionBase {
    public BaseView this[int index] => (BaseView)List[index];
    public int Add(BaseView view) => List.Add(view);

    public void AddRange(BaseView[] views) {
      foreach (var view in views)
        List.Add(view);
    }
  }

  /// <summary>Shows its main view's rows; the grid asks the view for every cell.</summary>
  public class GridControl : DataGridView, ISupportInitialize {
    BaseView mainView;
    object dataSource;

    public GridControl() {
      VirtualMode = true;
      ReadOnly = true;
      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      AllowUserToResizeRows = false;
      AllowUserToOrderColumns = true;
      AutoGenerateColumns = false;
      RowHeadersVisible = false;
      MultiSelect = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      BackgroundColor = SystemColors.Window;
      BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
      ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
    }

    public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
    public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

    public BaseView MainView {
      get => mainView;
      set {
        mainView = value;
        if (value != null) {
          value.GridControl = this;
          value.Bind(dataSource);
        }
      }
    }

    public new object DataSource {
      get => dataSource;
      set {
        dataSource = value;
        if (mainView == null)
          MainView = new GridView();
        else
          mainView.Bind(value);
      }
    }

    public void RefreshDataSource() => mainView?.RefreshData();

    /// <summary>A key that a KeyDown handler took (e.g. Enter opening the row) does not also move the current cell.</summary>
    protected override bool ProcessDataGridViewKey(KeyEventArgs e) => e.Handled || base.ProcessDataGridViewKey(e);
    /// <summary>
    /// Both methods are empty in this stub. In XtraGrid, BeginInit and EndInit defer layout and
    /// data updates until EndInit runs.
    /// </summary>
    public void BeginInit() { }
    public void EndInit() { }
  }
}

namespace DevExpress.XtraGrid.Columns {
  public class OptionsColumn {
    public bool FixedWidth { get; set; }
  }

  public class GridColumn : Component {
    string caption, fieldName = "";
    bool visible;
    int visibleIndex = -1, width = 75, sortIndex = -1;
    ColumnSortOrder sortOrder;
    RepositoryItem columnEdit;

    internal event EventHandler Changed;
    public object Tag { get; set; }
    public ColumnSortMode SortMode { get; set; }
    public FormatInfo DisplayFormat { get; } = new FormatInfo();
    public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
    public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
    public ColumnView View { get; internal set; }
    public string Caption { get => caption ?? fieldName; set => Set(ref caption, value); }
    public string FieldName { get => fieldName; set => Set(ref fieldName, value ?? ""); }
    public bool Visible { get => visible; set => Set(ref visible, value); }
    public int VisibleIndex { get => visible ? visibleIndex : -1; set { visibleIndex = value; visible = value >= 0; Changed?.Invoke(this, EventArgs.Empty); } }
    public int Width { get => width; set => Set(ref width, value); }
    public int SortIndex { get => sortIndex; set => Set(ref sortIndex, value); }
    public ColumnSortOrder SortOrder { get => sortOrder; set => Set(ref sortOrder, value); }
    public RepositoryItem ColumnEdit { get => columnEdit; set => Set(ref columnEdit, value); }
    internal string FilterText { get; set; }

    internal void SetWidth(int value) => width = value;
    internal void SetVisibleIndex(int value) => visibleIndex = value;

    void Set<T>(ref T field, T value) {
      field = value;
      Changed?.Invoke(this, EventArgs.Empty);
    }
  }

  public class GridColumnCollection : CollectionBase, IEnumerable<GridColumn> {
    readonly ColumnView view;
    internal GridColumnCollection(ColumnView view) { this.view = view; }
    public GridColumn this[int index] => (GridColumn)List[index];
    public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    public int Add(GridColumn column) => List.Add(column);
    public new IEnumerator<GridColumn> GetEnumerator() => InnerList.Cast<GridColumn>().ToList().GetEnumerator();

    protected override void OnInsertComplete(int index, object value) {
      var column = (GridColumn)value;
      column.View = view;
      column.Changed += view.ColumnChangedHandler;
      view.ColumnsChanged();
    }

    protected override void OnRemoveComplete(int index, object value) {
      ((GridColumn)value).Changed -= view.ColumnChangedHandler;
      view.ColumnsChanged();
    }

    protected override void OnClear() {
      foreach (var column in this)
        column.Changed -= view.ColumnChangedHandler;
    }

    protected override void OnClearComplete() => view.ColumnsChanged();
  }
}

namespace DevExpress.XtraGrid.Views.Base {
  public class RowEventArgs : EventArgs {
    public RowEventArgs(int rowHandle) { RowHandle = rowHandle; }
    public int RowHandle { get; }
  }

  public class FocusedRowObjectChangedEventArgs : EventArgs {
    public FocusedRowObjectChangedEventArgs(int rowHandle, object row) {
      RowHandle = rowHandle;
      Row = row;
    }

    public int RowHandle { get; }
    public object Row { get; }
  }

  public delegate void FocusedRowObjectChangedEventHandler(object sender, FocusedRowObjectChangedEventArgs e);

  public class ColumnViewOptionsBehavior {
    public bool Editable { get; set; } = true;
  }

  public class BaseView : Component, ISupportInitialize {
    GridControl gridControl;
    public BorderStyles BorderStyle { get; set; }
    public string Name { get; set; }
    public event EventHandler RowCountChanged;
    public event CancelEventHandler ShowingEditor;

    public GridControl GridControl {
      get => gridControl;
      set {
        if (gridControl == value)
          return;
        if (gridControl != null)
          Detach(gridControl);
        gridControl = value;
        if (value != null)
          Attach(value);
      }
    }

    public virtual int RowCount => 0;
    public virtual void RefreshData() { }
    internal virtual void Bind(object dataSource) { }
    protected virtual void Attach(GridControl grid) { }
    protected virtual void Detach(GridControl grid) { }
    protected void OnRowCountChanged() => RowCountChanged?.Invoke(this, EventArgs.Empty);

    protected bool OnShowingEditor() {
      var e = new CancelEventArgs();
      ShowingEditor?.Invoke(this, e);
      return !e.Cancel;
    }

    /// <summary>
    /// These are also empty here, so initialization order has no effect on the view. In XtraGrid,
    /// changes made between BeginInit and EndInit are batched.
    /// </summary>
    public void BeginInit() { }
    public void EndInit() { }
  }

  /// <summary>Rows of a list, in the order the sorted columns give; a row handle is a position in that order.</summary>
  public class ColumnView : BaseView {
    object dataSource;
    IList list = new object[0];
    List<int> order = new List<int>();
    int focusedRowHandle = int.MinValue;

    public ColumnView() {
      Columns = new GridColumnCollection(this);
      DataController = new BaseGridController(() => order.Select(i => list[i]).ToList());
    }

    public GridColumnCollection Columns { get; }
    public BaseGridController DataController { get; }
    public event EventHandler ColumnChanged;
    public event EventHandler ColumnFilterChanged;
    public event EventHandler ColumnPositionChanged;
    public event EventHandler StartSorting;
    public event EventHandler EndSorting;
    public event FocusedRowObjectChangedEventHandler FocusedRowObjectChanged;
    public override int RowCount => order.Count;

    public GridColumn FocusedColumn {
      get => GridControl?.CurrentCell?.OwningColumn?.Tag as GridColumn;
      set {
        var grid = GridControl;
        var column = grid?.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Tag == value);
        if (column != null && grid.CurrentRow != null)
          grid.CurrentCell = grid[column.Index, grid.CurrentRow.Index];
      }
    }

    public int FocusedRowHandle {
      get => focusedRowHandle;
      set {
        var grid = GridControl;
        if (grid != null && value >= 0 && value < grid.RowCount && grid.ColumnCount > 0) {
          var column = grid.CurrentCell?.ColumnIndex ?? grid.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index;
          grid.CurrentCell = grid[column, value];
        } else
          SetFocusedRow(value);
      }
    }

    internal void SetFocusedRow(int rowHandle) {
      if (rowHandle == focusedRowHandle)
        return;
      focusedRowHandle = rowHandle;
      FocusedRowObjectChanged?.Invoke(this, new FocusedRowObjectChangedEventArgs(rowHandle, GetRow(rowHandle)));
      GridControl?.Invalidate();
    }

    public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < order.Count ? list[order[rowHandle]] : null;
    public int GetDataSourceRowIndex(int rowHandle) => rowHandle >= 0 && rowHandle < order.Count ? order[rowHandle] : -1;
    public int GetRowHandle(int dataSourceIndex) => order.IndexOf(dataSourceIndex) is var handle && handle >= 0 ? handle : int.MinValue;

    public int[] GetSelectedRows() {
      var grid = GridControl;
      if (grid == null)
        return new int[0];
      var rows = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
      return rows.Length > 0 || focusedRowHandle < 0 ? rows : new[] { focusedRowHandle };
    }

    internal object GetRowCellValue(int rowHandle, GridColumn column) => Member.Value(GetRow(rowHandle), column.FieldName);

    internal override void Bind(object source) {
      if (dataSource is IBindingList oldList)
        oldList.ListChanged -= OnListChanged;
      dataSource = source;
      if (source is IBindingList newList)
        newList.ListChanged += OnListChanged;
      RefreshData();
    }

    void OnListChanged(object sender, ListChangedEventArgs e) {
      if (GridControl?.InvokeRequired == true)
        GridControl.BeginInvoke((MethodInvoker)RefreshData);
      else
        RefreshData();
    }

    public override void RefreshData() {
      list = dataSource switch {
        IList l => l,
        IListSource source => source.GetList(),
        IEnumerable e => e.Cast<object>().ToList(),
        _ => new object[0]
      };
      if (Columns.Count == 0 && list.Count > 0)
        AddColumnsFor(list[0]);
      var count = order.Count;
      order = Filtered();
      Sort();
      ShowRows();
      if (count != order.Count)
        OnRowCountChanged();
    }

    void AddColumnsFor(object row) {
      var properties = row is string || row.GetType().IsPrimitive ? new PropertyDescriptorCollection(null) : TypeDescriptor.GetProperties(row);
      if (properties.Count == 0)
        Columns.Add(new GridColumn { Caption = "Column", Visible = true, VisibleIndex = 0 });
      foreach (PropertyDescriptor property in properties.Cast<PropertyDescriptor>().Where(p => p.IsBrowsable))
        Columns.Add(new GridColumn { FieldName = property.Name, Caption = property.DisplayName, Visible = true, VisibleIndex = Columns.Count });
    }

    /// <summary>The rows whose shown text equals each filtered column's filter text.</summary>
    List<int> Filtered() => Enumerable.Range(0, list.Count)
      .Where(i => Columns.All(c => c.FilterText == null || c.DisplayFormat.Format(Member.Value(list[i], c.FieldName)) == c.FilterText)).ToList();

    /// <summary>Filters by a column (null: no filter), as the header menu asks, and keeps the focused row when it stays.</summary>
    internal void SetFilter(GridColumn column, string text) {
      var focused = GetRow(focusedRowHandle);
      column.FilterText = text;
      RefreshData();
      var handle = order.IndexOf(list.IndexOf(focused));
      FocusedRowHandle = handle >= 0 || order.Count == 0 ? handle : 0;
      RaiseColumnFilterChanged();
    }

    void Sort() {
      var keys = Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex).ToList();
      if (keys.Count == 0)
        return;
      var comparer = Comparer<object>.Create((a, b) => {
        foreach (var column in keys) {
          var x = Member.Value(list[(int)a], column.FieldName);
          var y = Member.Value(list[(int)b], column.FieldName);
          var result = x == null ? (y == null ? 0 : -1) : y == null ? 1 :
            x is IComparable comparable && x.GetType() == y.GetType() ? comparable.CompareTo(y) : string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
          if (result != 0)
            return column.SortOrder == ColumnSortOrder.Descending ? -result : result;
        }
        return ((int)a).CompareTo((int)b);
      });
      order = order.Cast<object>().OrderBy(i => i, comparer).Cast<int>().ToList();
    }

    /// <summary>Sorts by one column, as a click on its header asks: none, ascending, descending.</summary>
    internal void ToggleSort(GridColumn column) {
      StartSorting?.Invoke(this, EventArgs.Empty);
      // A header click alternates the clicked column between ascending and descending and clears
      // every other column's sort order. Sorting by several columns from the header is not offered
      // in this stub, unlike XtraGrid.
      var next = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
      foreach (var other in Columns.Where(c => c != column))
        other.SortOrder = ColumnSortOrder.None;
      column.SortOrder = next;
      column.SortIndex = 0;
      var focused = GetRow(focusedRowHandle);
      order = Filtered();
      Sort();
      ShowRows();
      if (focused != null)
        FocusedRowHandle = order.IndexOf(list.IndexOf(focused));
      EndSorting?.Invoke(this, EventArgs.Empty);
    }

    internal virtual void ShowRows() {
      var grid = GridControl;
      if (grid == null)
        return;
      if (grid.RowCount != order.Count)
        grid.RowCount = order.Count;
      grid.Invalidate();
      if (order.Count == 0)
        SetFocusedRow(int.MinValue);
      else if (grid.CurrentRow != null)
        SetFocusedRow(grid.CurrentRow.Index);
    }

    bool syncing;
    internal void ColumnChangedHandler(object sender, EventArgs e) {
      ColumnsChanged();
      ColumnChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void ColumnsChanged() {
      var grid = GridControl;
      if (grid == null || syncing)
        return;
      syncing = true;
      try {
        grid.Columns.Clear();
        foreach (var column in Columns.Where(c => c.Visible).Select((c, i) => (c, i)).OrderBy(x => x.c.VisibleIndex).ThenBy(x => x.i).Select(x => x.c)) {
          var shown = new DataGridViewTextBoxColumn {
            Tag = column, HeaderText = column.Caption, Width = Math.Max(column.Width, 5), SortMode = DataGridViewColumnSortMode.Programmatic,
            Resizable = column.OptionsColumn.FixedWidth ? DataGridViewTriState.False : DataGridViewTriState.True,
          };
          if (column.AppearanceCell.Options.UseTextOptions)
            shown.DefaultCellStyle.Alignment = column.AppearanceCell.TextOptions.HAlignment switch {
              HorzAlignment.Center => DataGridViewContentAlignment.MiddleCenter,
              HorzAlignment.Far => DataGridViewContentAlignment.MiddleRight,
              _ => DataGridViewContentAlignment.MiddleLeft
            };
          column.AppearanceCell.ApplyTo(shown);
          shown.HeaderCell.SortGlyphDirection = column.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending :
            column.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
          grid.Columns.Add(shown);
        }
      } finally {
        syncing = false;
      }
      grid.RowCount = order.Count;
    }

    internal void RaiseColumnFilterChanged() => ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
    internal void RaiseColumnPositionChanged() => ColumnPositionChanged?.Invoke(this, EventArgs.Empty);
    internal bool Syncing => syncing;
  }

  static class AppearanceExtension {
    internal static void ApplyTo(this AppearanceObject appearance, DataGridViewColumn column) {
      if (appearance.Options.UseBackColor)
        column.DefaultCellStyle.BackColor = appearance.BackColor;
      if (appearance.Options.UseForeColor)
        column.DefaultCellStyle.ForeColor = appearance.ForeColor;
      if (appearance.Options.UseFont && appearance.Font != null)
        column.DefaultCellStyle.Font = appearance.Font;
    }
  }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo {
  public class GridHitInfo {
    internal GridHitInfo(GridColumn column, int rowHandle) {
      Column = column;
      RowHandle = rowHandle;
    }

    public GridColumn Column { get; }
    public int RowHandle { get; }
  }
}

namespace DevExpress.XtraGrid.Views.Grid {
  public enum GridEditingMode { Default, Inplace, EditForm }
  public enum GridMenuType { User, Summary, Column, Group, Row, Footer }

  public class GridOptionsBehavior : ColumnViewOptionsBehavior {
    /// <summary>
    /// EditingMode is stored but never read. The stub's cells are read-only text, and no inplace
    /// editor or edit form ever opens, unlike XtraGrid.
    /// </summary>
    public GridEditingMode EditingMode { get; set; }
  }

  public class GridOptionsCustomization {
    public bool AllowFilter { get; set; } = true;
    /// <summary>
    /// AllowGroup is never read, because this stub has no row grouping. XtraGrid supports grouping
    /// rows by columns.
    /// </summary>
    public bool AllowGroup { get; set; } = true;
  }

  public class GridOptionsMenu {
    public bool EnableGroupPanelMenu { get; set; } = true;
  }

  public class GridOptionsNavigation {
    /// <summary>
    /// UseTabKey is never read, so Tab follows the DataGridView's own handling rather than
    /// XtraGrid's navigation option.
    /// </summary>
    public bool UseTabKey { get; set; } = true;
  }

  public class GridOptionsSelection {
    /// <summary>
    /// EnableAppearanceFocusedCell is never read. The focused row is always drawn with the
    /// DataGridView's full-row selection colours. In XtraGrid, false stops the focused cell from
    /// being drawn differently from its row.
    /// </summary>
    public bool EnableAppearanceFocusedCell { get; set; } = true;
    public DefaultBoolean EnableAppearanceHotTrackedRow { get; set; }
  }

  public class GridOptionsView {
    public bool RowAutoHeight { get; set; }
    /// <summary>
    /// ShowGroupPanel is never read, and no group panel is drawn. XtraGrid shows a panel above the
    /// column headers when this is true.
    /// </summary>
    public bool ShowGroupPanel { get; set; } = true;
    public bool ShowIndicator { get; set; } = true;
  }

  public class GridViewAppearances {
    public AppearanceObject Empty { get; } = new AppearanceObject();
    public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
    public AppearanceObject HorzLine { get; } = new AppearanceObject();
    public AppearanceObject HotTrackedRow { get; } = new AppearanceObject();
    public AppearanceObject Row { get; } = new AppearanceObject();
    public AppearanceObject VertLine { get; } = new AppearanceObject();
  }

  public class ColumnEventArgs : EventArgs {
    public ColumnEventArgs(GridColumn column) { Column = column; }
    public GridColumn Column { get; }
  }

  public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);

  public class RowStyleEventArgs : RowEventArgs {
    public RowStyleEventArgs(int rowHandle) : base(rowHandle) { }
    public AppearanceObject Appearance { get; } = new AppearanceObject();
    public bool HighPriority { get; set; }
  }

  public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

  public class CustomRowCellEditEventArgs : EventArgs {
    public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem) {
      RowHandle = rowHandle;
      Column = column;
      RepositoryItem = repositoryItem;
    }

    public int RowHandle { get; }
    public GridColumn Column { get; }
    public RepositoryItem RepositoryItem { get; set; }
  }

  public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

  public class GridMenuItemClickEventArgs : EventArgs {
    public GridMenuItemClickEventArgs(GridColumn column, DXMenuItem item) {
      Column = column;
      DXMenuItem = item;
    }

    public GridColumn Column { get; }
    public DXMenuItem DXMenuItem { get; }
  }

  public delegate void GridMenuItemClickEventHandler(object sender, GridMenuItemClickEventArgs e);

  public class PopupMenuShowingEventArgs : EventArgs {
    public PopupMenuShowingEventArgs(GridMenuType menuType, DXPopupMenu menu, GridHitInfo hitInfo) {
      MenuType = menuType;
      Menu = menu;
      HitInfo = hitInfo;
    }

    public GridMenuType MenuType { get; }
    public DXPopupMenu Menu { get; set; }
    public GridHitInfo HitInfo { get; }
    public bool Allow { get; set; } = true;
  }

  public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

  /// <summary>The grid's rows, columns, events and looks, kept in step with the DataGridView.</summary>
  public class GridView : ColumnView {
    int topRowIndex, hotRow = -1;

    public GridViewAppearances Appearance { get; } = new GridViewAppearances();
    public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
    public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
    public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
    public GridOptionsNavigation OptionsNavigation { get; } = new GridOptionsNavigation();
    public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
    public GridOptionsView OptionsView { get; } = new GridOptionsView();
    public event ColumnEventHandler ColumnWidthChanged;
    public event CustomRowCellEditEventHandler CustomRowCellEdit;
    public event GridMenuItemClickEventHandler GridMenuItemClick;
    public event PopupMenuShowingEventHandler PopupMenuShowing;
    public event RowStyleEventHandler RowStyle;
    public event EventHandler TopRowChanged;

    public int TopRowIndex {
      get => GridControl?.FirstDisplayedScrollingRowIndex ?? topRowIndex;
      set {
        topRowIndex = value;
        var grid = GridControl;
        if (grid != null && value >= 0 && value < grid.RowCount)
          grid.FirstDisplayedScrollingRowIndex = value;
      }
    }

    public void MakeRowVisible(int rowHandle) {
      var grid = GridControl;
      if (grid == null || rowHandle < 0 || rowHandle >= grid.RowCount)
        return;
      var first = grid.FirstDisplayedScrollingRowIndex;
      var shown = grid.DisplayedRowCount(false);
      if (rowHandle < first)
        grid.FirstDisplayedScrollingRowIndex = rowHandle;
      else if (shown > 0 && rowHandle >= first + shown)
        grid.FirstDisplayedScrollingRowIndex = Math.Max(0, rowHandle - shown + 1);
    }

    protected override void Attach(GridControl grid) {
      grid.CellValueNeeded += CellValueNeeded;
      grid.CellFormatting += CellFormatting;
      grid.CurrentCellChanged += CurrentCellChanged;
      grid.Scroll += Scrolled;
      grid.ColumnWidthChanged += WidthChanged;
      grid.ColumnDisplayIndexChanged += DisplayIndexChanged;
      grid.ColumnHeaderMouseClick += HeaderClicked;
      grid.CellMouseClick += CellClicked;
      grid.CellMouseEnter += HotTrack;
      grid.MouseLeave += HotTrackEnd;
      grid.GotFocus += Refocused;
      grid.LostFocus += Refocused;
      grid.RowHeadersVisible = OptionsView.ShowIndicator;
      ColumnsChanged();
      ShowRows();
    }

    protected override void Detach(GridControl grid) {
      grid.CellValueNeeded -= CellValueNeeded;
      grid.CellFormatting -= CellFormatting;
      grid.CurrentCellChanged -= CurrentCellChanged;
      grid.Scroll -= Scrolled;
      grid.ColumnWidthChanged -= WidthChanged;
      grid.ColumnDisplayIndexChanged -= DisplayIndexChanged;
      grid.ColumnHeaderMouseClick -= HeaderClicked;
      grid.CellMouseClick -= CellClicked;
      grid.CellMouseEnter -= HotTrack;
      grid.MouseLeave -= HotTrackEnd;
      grid.GotFocus -= Refocused;
      grid.LostFocus -= Refocused;
    }

    internal override void ShowRows() {
      var grid = GridControl;
      if (grid != null) {
        grid.RowHeadersVisible = OptionsView.ShowIndicator;
        if (Appearance.HorzLine.Options.UseBackColor)
          grid.GridColor = Appearance.HorzLine.BackColor;
        if (Appearance.Empty.Options.UseBackColor)
          grid.BackgroundColor = Appearance.Empty.BackColor;
        grid.DefaultCellStyle.WrapMode = OptionsView.RowAutoHeight ? DataGridViewTriState.True : DataGridViewTriState.False;
        grid.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.DisplayedCells : DataGridViewAutoSizeRowsMode.None;
      }
      base.ShowRows();
    }

    static GridColumn ColumnOf(GridControl grid, int columnIndex) => columnIndex >= 0 && columnIndex < grid.ColumnCount ? grid.Columns[columnIndex].Tag as GridColumn : null;

    void CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
      var column = ColumnOf(GridControl, e.ColumnIndex);
      if (column == null)
        return;
      var value = GetRowCellValue(e.RowIndex, column);
      var edit = EditorFor(e.RowIndex, column);
      // A bool value becomes a check-mark character, or empty text for false. A button editor with
      // a captioned first button replaces the cell's value with that caption. XtraGrid paints the
      // repository editor in the cell instead of text.
      e.Value = edit is RepositoryItemButtonEdit buttonEdit && buttonEdit.Buttons.Count > 0 && !string.IsNullOrEmpty(buttonEdit.Buttons[0].Caption)
        ? buttonEdit.Buttons[0].Caption
        : value is bool flag ? (flag ? "✔" : "") : column.DisplayFormat.Format(value);
    }

    RepositoryItem EditorFor(int rowHandle, GridColumn column) {
      if (CustomRowCellEdit == null && column.ColumnEdit == null)
        return null;
      var e = new CustomRowCellEditEventArgs(rowHandle, column, column.ColumnEdit);
      CustomRowCellEdit?.Invoke(this, e);
      return e.RepositoryItem;
    }

    void CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
      var grid = GridControl;
      var row = new AppearanceObject();
      Appearance.Row.CopyUsedTo(row);
      var isFocused = e.RowIndex == FocusedRowHandle;
      if (e.RowIndex == hotRow && OptionsSelection.EnableAppearanceHotTrackedRow == DefaultBoolean.True)
        Appearance.HotTrackedRow.CopyUsedTo(row);
      var style = new RowStyleEventArgs(e.RowIndex);
      Appearance.Row.CopyUsedTo(style.Appearance);
      RowStyle?.Invoke(this, style);
      style.Appearance.CopyUsedTo(row);
      if (row.Options.UseBackColor)
        e.CellStyle.BackColor = row.BackColor;
      if (row.Options.UseForeColor)
        e.CellStyle.ForeColor = row.ForeColor;
      if (row.Options.UseFont && row.Font != null)
        e.CellStyle.Font = row.Font;
      if (isFocused && style.HighPriority) {
        e.CellStyle.SelectionBackColor = e.CellStyle.BackColor;
        e.CellStyle.SelectionForeColor = e.CellStyle.ForeColor;
      } else if (isFocused && !grid.Focused && Appearance.HideSelectionRow.Options.UseBackColor)
        e.CellStyle.SelectionBackColor = Appearance.HideSelectionRow.BackColor;
    }

    void CurrentCellChanged(object sender, EventArgs e) {
      var current = GridControl.CurrentCell;
      if (!Syncing && (current != null || RowCount == 0))
        SetFocusedRow(current?.RowIndex ?? int.MinValue);
    }

    void Scrolled(object sender, ScrollEventArgs e) {
      if (e.ScrollOrientation == ScrollOrientation.VerticalScroll && e.OldValue != e.NewValue)
        TopRowChanged?.Invoke(this, EventArgs.Empty);
    }

    void WidthChanged(object sender, DataGridViewColumnEventArgs e) {
      if (Syncing || !(e.Column.Tag is GridColumn column))
        return;
      column.SetWidth(e.Column.Width);
      ColumnWidthChanged?.Invoke(this, new ColumnEventArgs(column));
    }

    void DisplayIndexChanged(object sender, DataGridViewColumnEventArgs e) {
      if (Syncing || !(e.Column.Tag is GridColumn))
        return;
      foreach (DataGridViewColumn shown in GridControl.Columns)
        if (shown.Tag is GridColumn column)
          column.SetVisibleIndex(shown.DisplayIndex);
      RaiseColumnPositionChanged();
    }

    void HeaderClicked(object sender, DataGridViewCellMouseEventArgs e) {
      var column = ColumnOf(GridControl, e.ColumnIndex);
      if (column == null)
        return;
      // A column whose SortMode is Custom is not sorted by a left header click in this stub.
      // XtraGrid still sorts such a column, taking the order from its CustomColumnSort event.
      if (e.Button == MouseButtons.Left && column.SortMode != ColumnSortMode.Custom)
        ToggleSort(column);
      else if (e.Button == MouseButtons.Right) {
        // This stub builds its own short column menu: two sort items, a filter on the focused
        // row's shown text, and a filter removal. The captions are in German. XtraGrid's column
        // header menu has its own, longer set of localized items.
        var menu = new DXPopupMenu();
        var sortAscending = new DXMenuItem("Aufsteigend sortieren", (s, a) => { column.SortOrder = ColumnSortOrder.Descending; ToggleSort(column); });
        var sortDescending = new DXMenuItem("Absteigend sortieren", (s, a) => { column.SortOrder = ColumnSortOrder.Ascending; ToggleSort(column); });
        menu.Items.Add(sortAscending);
        menu.Items.Add(sortDescending);
        if (OptionsCustomization.AllowFilter && GetRow(FocusedRowHandle) is object row) {
          var text = column.DisplayFormat.Format(Member.Value(row, column.FieldName));
          menu.Items.Add(new DXMenuItem($"Nach \"{text}\" filtern", (s, a) => SetFilter(column, text)) { BeginGroup = true });
        }
        if (Columns.Any(c => c.FilterText != null))
          menu.Items.Add(new DXMenuItem("Filter entfernen", (s, a) => { foreach (var c in Columns) c.FilterText = null; SetFilter(column, null); }));
        foreach (DXMenuItem item in menu.Items)
          item.Click += (s, a) => GridMenuItemClick?.Invoke(this, new GridMenuItemClickEventArgs(column, (DXMenuItem)s));
        var args = new PopupMenuShowingEventArgs(GridMenuType.Column, menu, new GridHitInfo(column, int.MinValue));
        PopupMenuShowing?.Invoke(this, args);
        if (args.Allow)
          args.Menu?.ShowPopup(GridControl, GridControl.PointToClient(Cursor.Position));
      }
    }

    void CellClicked(object sender, DataGridViewCellMouseEventArgs e) {
      var column = ColumnOf(GridControl, e.ColumnIndex);
      if (e.RowIndex < 0 || column == null || e.Button != MouseButtons.Left || !OptionsBehavior.Editable)
        return;
      if (GridControl.CurrentCell == null || GridControl.CurrentCell.RowIndex != e.RowIndex || GridControl.CurrentCell.ColumnIndex != e.ColumnIndex)
        return;
      if (!OnShowingEditor())
        return;
      // The click only reaches this point on the cell that was already current. The press then
      // goes to the first button of a button editor. No inplace editor is opened after
      // ShowingEditor, unlike XtraGrid, where that event comes just before the cell's editor
      // opens.
      if (EditorFor(e.RowIndex, column) is RepositoryItemButtonEdit buttonEdit && buttonEdit.Buttons.Count > 0) {
        buttonEdit.Buttons[0].PerformClick();
        buttonEdit.RaiseButtonClick(GridControl, new ButtonPressedEventArgs(buttonEdit.Buttons[0]));
      }
    }

    void HotTrack(object sender, DataGridViewCellEventArgs e) {
      if (e.RowIndex == hotRow)
        return;
      var old = hotRow;
      hotRow = e.RowIndex;
      if (old >= 0 && old < GridControl.RowCount)
        GridControl.InvalidateRow(old);
      if (hotRow >= 0)
        GridControl.InvalidateRow(hotRow);
    }

    void HotTrackEnd(object sender, EventArgs e) => HotTrack(sender, new DataGridViewCellEventArgs(-1, -1));
    void Refocused(object sender, EventArgs e) => GridControl.Invalidate();
  }
}

