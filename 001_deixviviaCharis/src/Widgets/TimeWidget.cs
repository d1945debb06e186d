/*
 * Edits a nullable TimeSpan property of the current object, reached by reflection through
 * AttributeName, as text. Values read from the object are assigned to WidgetValue, which stores
 * them in widgetValue and calls updateStringValue to build StringValue. WriteFrontendValueToObject
 * parses StringValue back and writes the result to the property. While focused, the raw TimeSpan
 * text is shown; otherwise the configured format is used. Calls made off the UI thread are queued
 * on MainForm with BeginInvoke.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Objects.Objects;
using de.ixvivia.Charis.Tools;

using Serilog;

namespace de.ixvivia.Charis.Widgets
{
  // Achtung: Dieses Widget soll einen Zeit-Wert vom Typ System.TimeSpan verarbeiten.
  public class TimeWidget : TextBoxWidget
  {
    #region public properties

    // Dieses Feld steht auf NULL, wenn der Wert im Steuerelement ungültig ist.
    public override object WidgetValue
    {
      set
      {
        // Any value that is not a TimeSpan, null included, becomes null here, and
        // updateStringValue then sets StringValue to null.
        widgetValue = value as TimeSpan?;
        updateStringValue();
      }
    }

    #endregion public properties

    #region private fields

    private TimeSpan? widgetValue;
    private bool hasFocus;
    /// <summary>
    /// Set only by Configure, and only when the model supplies a non-empty format; while null, the
    /// default TimeSpan text is used.
    /// </summary>
    private string formatString;

    #endregion private fields

    #region event handlers (private)

    public override void WriteFrontendValueToObject()
    {
      // Aktuellen Eingabe-Wert holen
      TimeSpan? timeValue = Uncommittable || string.IsNullOrEmpty(StringValue) ? (TimeSpan?)null : StringValue.ToTimeSpan();

      if (CurrentObject == null)
        return;

      // Neuen Wert ins Objekt schreiben
      Reflection.SetProperty(CurrentObject, AttributeName, timeValue);
    }

    public override void RefreshFrontendValueFromObject()
    {
      if (Disposing) return;
      if (IsDisposed) return;
      if (MainFormInvokeRequired)
      {
        Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
        // BeginInvoke queues the call and returns at once, so the value is applied later on the UI
        // thread.
        MainForm.BeginInvoke(new MethodInvoker(RefreshFrontendValueFromObject));
        return;
      }
      Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");
      WidgetValue = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, AttributeName)) as TimeSpan?;
    }

    public override void Configure(object model, bool preview)
    {
      base.Configure(model, preview);
      var formatString = Model?.FormatString;
      if (!string.IsNullOrEmpty(formatString))
        this.formatString = formatString;
    }

    protected override string GetDefaultValue()
    {
      // Current local time of day in TimeSpan's default text; the fractional seconds appear when
      // they are non-zero.
      return DateTime.Now.TimeOfDay.ToString();
    }

    protected override void AssignValueFromObject()
    {
      if (Disposing) return;
      if (IsDisposed) return;
      // Unlike RefreshFrontendValueFromObject, this skips hidden widgets.
      if (!Visible) return;
      if (MainFormInvokeRequired)
      {
        Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
        MainForm.BeginInvoke(new MethodInvoker(AssignValueFromObject));
        return;
      }
      
      Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoked");
      // The finally block resets Initializing even if GetProperty throws.
      Initializing = true;
      try
      {
        WidgetValue = (CurrentObject == null ? null : Reflection.GetProperty(CurrentObject, AttributeName)) as TimeSpan?;
      }
      finally
      {
        Initializing = false;
      }
    }

    protected override void ValueControlEnter(object sender, EventArgs e)
    {
      hasFocus = true;
      updateStringValue();
      // Cleared after updateStringValue has swapped in the editing text, so editing starts from a
      // clean state.
      this.Dirty = false;
      base.ValueControlEnter(sender, e);
    }

    protected override void ValueControlLeave(object sender, EventArgs e)
    {
      base.ValueControlLeave(sender, e);
      // hasFocus must be false before re-reading, so the value is shown in the display format
      // again and any unsaved edit text is replaced.
      hasFocus = false;
      AssignValueFromObject();
      this.Dirty = false;
    }

    #endregion event handlers (private)

    #region private methods

    private void updateStringValue()
    {
      if (Disposing) return;
      if (IsDisposed) return;
      if (MainFormInvokeRequired)
      {
        Log.Verbose(MethodBase.GetCurrentMethod().Fullname() + ", invoke required");
        MainForm.BeginInvoke(new MethodInvoker(updateStringValue));
        return;
      }
      if (!widgetValue.HasValue)
      {
        StringValue = null;
        return;
      }

      string text;

      if (hasFocus)
      {
        var s = widgetValue?.ToString();
        // Trims a zero seconds part for editing: 08:30:00 shows as "08:30", while 08:30:15 is left
        // unchanged.
        if (s?.EndsWith(":00") == true)
          s = s.Substring(0, s.Length - 3);
        StringValue = s;
        return;
      }
      else
      switch (formatString?.ToLower())
      {
        case "h:m":
          // Hours is the 0–23 component, so days are dropped; 8 h 5 min gives "8:5" here and
          // "08:05" with hh:mm.
          text = string.Format("{0:0}:{1:0}", widgetValue.Value.Hours, widgetValue.Value.Minutes);
          break;
        case "hh:mm":
          text = string.Format("{0:00}:{1:00}", widgetValue.Value.Hours, widgetValue.Value.Minutes);
          break;
        case "h:m:s":
          text = string.Format("{0:0}:{1:0}:{2:0}", widgetValue.Value.Hours, widgetValue.Value.Minutes, widgetValue.Value.Seconds);
          break;
        case "hh:mm:ss":
          text = string.Format("{0:00}:{1:00}:{2:00}", widgetValue.Value.Hours, widgetValue.Value.Minutes, widgetValue.Value.Seconds);
          break;
        default:
          text = widgetValue.ToString();
          break;
      }

      // The shown text is parsed back and compared with widgetValue. When formatting lost detail,
      // as in 08:30:15 shown as "08:30" with hh:mm, the text gets a leading "≈ ".
      TimeSpan? recalculatedValue = !string.IsNullOrWhiteSpace(text) ? text.ToTimeSpan() : (TimeSpan?)null;
      StringValue = widgetValue.Equals(recalculatedValue) ? text : (string.IsNullOrWhiteSpace(text) ? text : "≈ " + text);
    }

    #endregion private methods
  }
}
