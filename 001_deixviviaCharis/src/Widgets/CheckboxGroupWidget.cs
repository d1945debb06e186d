/*
 * Shows a multi-select list of checkboxes for a composition attribute, where each child entry of
 * the current object points at one selectable object through a target attribute. Configure builds
 * the control and reads the entity types and attribute names from the model. AssignValueFromObject
 * loads the choices and then calls WriteFrontendValueToObject, which ticks one row for each object
 * the children point at. A tick by the user runs controlItemCheck, which resizes and rewrites the
 * child list to match the ticked rows. The Quiet flag keeps the ticks made by code from being
 * written back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Abstract;
using de.ixvivia.Charis.Tools;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Serilog;
using ItemCheckEventArgs = DevExpress.XtraEditors.Controls.ItemCheckEventArgs;
using ItemCheckEventHandler = DevExpress.XtraEditors.Controls.ItemCheckEventHandler;
using Object = de.ixvivia.Charis.Objects.Abstract.Object;
using Reflection = de.ixvivia.Charis.Objects.Reflection;

namespace de.ixvivia.Charis.Widgets
{
  public class CheckboxGroupWidget : Widget
  {
    /// <summary>
    /// Set during code-driven filling and ticking so that controlItemCheck ignores the resulting
    /// events.
    /// </summary>
    protected bool Quiet;
    private CheckedListBoxControl valueControl;
    /// <summary>
    /// Entity type of the composition's child entries, passed to NewComposition when rows are
    /// added.
    /// </summary>
    private Type referencedEntity;
    /// <summary>
    /// Type whose static AllObjects supplies the choices when no allowed-values attribute is
    /// configured.
    /// </summary>
    private Type targetEntity;
    /// <summary>
    /// Property on each child entry that holds the object it points at.
    /// </summary>
    private string targetAttributeName;
    private string allowedTargetValuesAttributeName;
    private string inverseAttributeName;
    /// <summary>
    /// Bound as the control's DataSource, so an object's index here is also its row index.
    /// </summary>
    private IList<Object> availableObjects;

    protected override void Dispose(bool disposing)
    {
      if (valueControl != null)
      {
        // Detaches the handler that Configure attached, so no ticks arrive while the widget is
        // disposed.
        valueControl.ItemCheck -= controlItemCheck;
      }
      base.Dispose(disposing);
    }
    public override void SetEditable()
    {
      base.SetEditable();
      // valueControl exists only after Configure, so before that only the base state changes.
      if (valueControl == null)
      {
        return;
      }
      valueControl.Enabled = true;
    }
    public override void SetReadOnly()
    {
      base.SetReadOnly();
      if (valueControl == null)
      {
        return;
      }
      valueControl.Enabled = false;
    }
    #region Konfiguration
    public override void Configure(object model, bool preview)
    {
      base.Configure(model, preview);
      int width;
      int height;
      int rows = Model?.Rows ?? 6;
      width = Model?.Width ?? GuiDefaults.StringTextBoxWidth;
      // For example, the default six rows with a TextBoxHeight of 20 would give 6 * 16 + 2 = 98.
      height = rows * (GuiDefaults.TextBoxHeight - 4) + 2;
      valueControl = createCheckedListBoxControl(width, height);
      ValueControl = valueControl;
      MinWidth = Width;
      MinHeight = Height;
      // A preview only shows eight sample labels and skips all reading of the model's attributes.
      if (IsPreview)
      {
        List<string> data = new List<string>();
        for (int i = 0; i < 8; i++)
        {
          data.Add($"Beispiel {i + 1:00}");
        }
        valueControl.DataSource = data;
        return;
      }
      referencedEntity = Model?.Attribute?.ReferencedEntity?.CodeType;
      var targetAttribute = Model?.TargetAttribute;
      targetEntity = targetAttribute?.ReferencedEntity?.CodeType;
      targetAttributeName = targetAttribute?.TechnicalName;
      allowedTargetValuesAttributeName = Model?.AllowedTargetValues?.TechnicalName;
      inverseAttributeName = Model?.Attribute?.InverseAttribute?.TechnicalName;
    }
    #endregion Konfiguration
    public override void WriteFrontendValueToObject()
    {
      base.WriteFrontendValueToObject();
      Quiet = true;
      try
      {
        // Matching goes by Id rather than by reference, so an object loaded twice still finds its
        // row.
        valueControl.UnCheckAll();
        if (availableObjects == null || !availableObjects.Any())
        {
          return;
        }
        IList<Object> selectedObjects = getSelectedObjects();
        if (selectedObjects == null || !selectedObjects.Any())
        {
          return;
        }
        foreach (Object selectedObject in selectedObjects)
        {
          if (selectedObject == null)
          {
            continue;
          }
          Object curObject = availableObjects.FirstOrDefault(x => Equals(selectedObject.Id, x.Id));
          int index = availableObjects.IndexOf(curObject);
          if (index < 0)
          {
            continue;
          }
          valueControl.SetItemChecked(index, true);
        }
      }
      finally
      {
        Quiet = false;
      }
    }
    public override void AssureUpToDate()
    {
      if (Disposing)
      {
        return;
      }
      if (IsDisposed)
      {
        return;
      }
      // Off the UI thread the call is queued through BeginInvoke and rerun there, where all checks
      // run again.
      if (MainFormInvokeRequired)
      {
        Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
        MainForm.BeginInvoke(new MethodInvoker(AssureUpToDate));
        return;
      }
      Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
      DateTime t0 = DateTime.Now;
      try
      {
        if (!Visible)
        {
          return;
        }
        AssignValueFromObject();
      }
      finally
      {
        // Runs even when the widget is hidden, so the duration is logged for early returns too.
        var cObject = CurrentObject as Object;
        string text = $"{AttributeName} of {cObject?.ToIdString()} using {Model?.ToIdString()}";
        Logging.LogDuration(MethodBase.GetCurrentMethod(), t0, text);
      }
    }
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
      if (MainFormInvokeRequired)
      {
        Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoke required");
        MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
        return;
      }
      Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}, invoked");
      base.AssignValueFromObject();
      Quiet = true;
      try
      {
        // Choices from AllObjects are loaded only once, but choices read from the current object
        // can differ per object and are reloaded each time.
        if (valueControl.DataSource == null || !string.IsNullOrEmpty(allowedTargetValuesAttributeName))
        {
          IList<Object> newObjects = getAvailableObjects();
          // The list is rebound only when equals reports a change, so an unchanged list keeps its
          // binding.
          if (!equals(newObjects, availableObjects))
          {
            availableObjects = newObjects;
            valueControl.DataSource = availableObjects;
          }
        }
        WriteFrontendValueToObject();
      }
      finally
      {
        Quiet = false;
      }
    }
    private IList<Object> getAvailableObjects()
    {
      // An allowed-values property on the current object wins over AllObjects; the result is null
      // when neither applies or the value is not an IList.
      IList resultList = !string.IsNullOrWhiteSpace(allowedTargetValuesAttributeName) ? Reflection.GetProperty(CurrentObject, allowedTargetValuesAttributeName) as IList : (targetEntity == null ? null : Reflection.InvokeStaticMethod(targetEntity, "AllObjects", null)) as IList;
      return resultList?.Cast<Object>().ToList();
    }
    private IList<Object> getSelectedObjects()
    {
      IList<Object> objectList = getAttributeValue();
      if (objectList == null)
      {
        return null;
      }
      // Distinct means two children pointing at the same object tick one row; null targets are
      // kept and skipped later.
      return objectList.Select(x => Reflection.GetProperty(x, targetAttributeName)).Distinct().Cast<Object>().ToList();
    }
    private IList<Object> getAttributeValue()
    {
      (CurrentObject as Object)?.Refresh();
      // The refresh above makes this read the stored state rather than a stale copy.
      IList objectList = Reflection.GetProperty(CurrentObject, AttributeName) as IList;
      if (objectList == null)
      {
        return null;
      }
      return objectList.Cast<Object>().ToList();
    }
    private CheckedListBoxControl createCheckedListBoxControl(int width, int height)
    {
      var control = GuiFactory.CreateCheckedListBoxControl();
      control.Size = new System.Drawing.Size(width, height);
      control.ItemCheck += controlItemCheck;
      return control;
    }
    private void controlItemCheck(object sender, ItemCheckEventArgs e)
    {
      if (Disposing)
      {
        return;
      }
      // Quiet is set while the control is filled or ticked from code, so those programmatic
      // changes never reach the database.
      if (Quiet)
      {
        return;
      }
      if (referencedEntity == null)
      {
        return;
      }
      var curObject = CurrentObject as Object;
      if (curObject == null)
      {
        return;
      }
      // Batch mode wraps the whole rewrite and is always stopped in the finally block.
      curObject.StartBatchMode();
      try
      {
        // Pending changes on the current object are saved before its children are rewritten and
        // the object is read again.
        if (curObject.IsAmended())
        {
          curObject.WriteToDatabase(true);
        }
        var currentList = getAttributeValue();
        var current = currentList.Select(x => Reflection.GetProperty(x, targetAttributeName)).Cast<Object>();
        var csvBefore = current.Select<Object, string>(x => x?.Id.ToString()).ToCommaSeparatedString();
        Log.Verbose($"{MethodBase.GetCurrentMethod()?.Name}, before: {csvBefore}");

        // The ticked rows, in list order, are the wanted targets.
        var target = valueControl.CheckedItems.Cast<Object>().ToList();
        var csvTarget = target.Select<Object, string>(x => x?.Id.ToString()).ToCommaSeparatedString();
        Log.Verbose($"{MethodBase.GetCurrentMethod()?.Name}, target: {csvTarget}");

        // Surplus child entries are removed first, those past the ticked count; the list itself is
        // not shrunk. Example: 5 linked, 3 ticked, so the last two are deleted.
        for (int i = target.Count; i < currentList.Count; i++)
        {
          currentList[i].DeleteInDatabase();
        }

        // Missing child entries are created, one per ticked row beyond the current count; for
        // example 2 linked and 4 ticked gives two NewComposition calls.
        for (int i = currentList.Count; i < target.Count; i++)
        {
          Reflection.InvokeGenericMethod(curObject, "NewComposition", referencedEntity, inverseAttributeName);
        }

        // Reading again makes the new entries appear in the list that is fetched next.
        curObject.ReadFromDatabase();
        currentList = getAttributeValue();
        // Children are reused by position: child i gets target i. For example, children pointing
        // at A, B, C with A and C ticked lose the third entry, and the second is set to C.
        for (int i = 0; i < target.Count; i++)
        {
          Reflection.SetPropertyValue(currentList[i], targetAttributeName, target[i]);
          currentList[i].WriteToDatabase(true);
        }

        // The object is read once more after the writes, then OnAmended is raised for it.
        curObject.ReadFromDatabase();
        curObject.OnAmended();
        var after = currentList.Select(x => Reflection.GetProperty(x, targetAttributeName)).Cast<Object>();
        var csvAfter = after.Select<Object, string>(x => x?.Id.ToString()).ToCommaSeparatedString();
        Log.Verbose($"{MethodBase.GetCurrentMethod()?.Name}, after: {csvAfter}");
      }
      finally
      {
        curObject.StopBatchMode();
      }
    }
    private static bool equals(IList<Object> list1, IList<Object> list2)
    {
      // Two lists that are both null or empty count as equal.
      if (list1 == null || list1.Count == 0)
      {
        if (list2 == null || list2.Count == 0)
        {
          return true;
        }
      }
      if (list1 == null || list1.Count == 0)
      {
        return false;
      }
      if (list2 == null || list2.Count == 0)
      {
        return false;
      }
      if (list1.Count != list2.Count)
      {
        return false;
      }
      // Order matters: [A, B] against [B, A] differs at index 0 and returns false.
      return !list1.Where((t, i) => !t.Equals(list2[i])).Any();
    }
  }
}
