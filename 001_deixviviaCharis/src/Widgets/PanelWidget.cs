/*
 * Shows an empty panel control sized from the model, using the text-box height and a width of 1
 * when the model gives none, and keeps the widget out of the tab order.
 */
namespace de.ixvivia.Charis.Widgets;

using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Factories;
using Objects.Objects;

public class PanelWidget : Widget
{
    public override void SetEditable()
    {
        base.SetEditable();
        // Sets TabStop to false again after the base call, so becoming editable doesn't put the
        // panel into the tab order.
        TabStop = false;
    }

    public override void Configure(object model, bool preview)
    {
        base.Configure(model, preview);

        DisableTabstop();

        var height = Model?.Height ?? GuiDefaults.TextBoxHeight;
        var width = Model?.Width ?? 1;
        ValueControl = createPanelControl(width, height);
        MinWidth = Width;
        MinHeight = Height;
    }

    // Widget generics
    // ---------------

    private PanelControl createPanelControl(int width, int height)
    {
        var panelControl = GuiFactory.CreatePanelControl();
        panelControl.Size = new Size(width, height);

        return panelControl;
    }
}
