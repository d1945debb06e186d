/*
 * Runs a sequence of task dialog demonstrations and prints the events and results. The first
 * dialog's Created handler clicks a radio button, the verification box and a custom button, so it
 * closes without user input. Then a first page navigates to a second, whose handler picks No. A
 * static Show follows, and finally a form is moved to another virtual desktop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WindowsFormsAero;
using WindowsFormsAero.TaskDialog;

static class Example
{
    static void Main()
    {
        // Custom ids start above 1000 so they cannot be mistaken for common button results.
        var dialog = new TaskDialog
        {
            Title = "Example",
            Instruction = "Save the changes?",
            CustomButtons = new[] { new CustomButton(1001, "Save"), new CustomButton(1002, "Discard") },
            DefaultButton = 1002,
            RadioButtons = new[] { new CustomButton(2001, "Here"), new CustomButton(2002, "Elsewhere") },
            VerificationText = "Remember my choice"
        };
        dialog.Constructed += (s, e) => Console.WriteLine("event: Constructed");
        dialog.Created += (s, e) =>
        {
            Console.WriteLine("event: Created");
            // Runs once the dialog window exists; each simulated click raises its event, and
            // clicking 1001 closes the dialog, so Show returns 1001, radio 2002 and a checked box.
            dialog.SimulateRadioButtonClick(2002);
            dialog.SimulateVerificationClick(true, false);
            dialog.SimulateButtonClick(1001);
        };
        dialog.RadioButtonClick += (s, e) => Console.WriteLine("event: RadioButtonClick " + e.ButtonID);
        dialog.VerificationClick += (s, e) => Console.WriteLine("event: VerificationClick " + e.IsChecked);
        dialog.ButtonClick += (s, e) => Console.WriteLine("event: ButtonClick " + e.ButtonID);
        dialog.Destroyed += (s, e) => Console.WriteLine("event: Destroyed");
        var result = dialog.Show();
        Console.WriteLine("button {0}, radio {1}, checked {2}", result.ButtonID, result.RadioID, result.IsVerificationChecked);

        var first = new TaskDialog { Instruction = "Step 1", CommonButtons = CommonButton.OK | CommonButton.Cancel };
        var second = new TaskDialog { Instruction = "Step 2", CommonButtons = CommonButton.Yes | CommonButton.No };
        // Navigation happens from Created, after the first page's window exists.
        first.Created += (s, e) => first.Navigate(second);
        // Fires once the second page is shown; its No click closes the dialog, and that click is
        // what first.Show() reports.
        second.Navigating += (s, e) => second.SimulateButtonClick((int)CommonButtonResult.No);
        Console.WriteLine("after Navigate: {0}", first.Show().CommonButton);

        Console.WriteLine("static Show: {0}", TaskDialog.Show("Done."));

        using (var form = new Form())
        {
            // Takes the second comma-separated entry of VIRTUAL_DESKTOPS as a desktop Guid; an
            // unset variable or a single entry throws here.
            var other = new VirtualDesktop { Id = new Guid(Environment.GetEnvironmentVariable("VIRTUAL_DESKTOPS").Split(',')[1]) };
            Console.WriteLine("on current desktop: {0}", VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(form));
            VirtualDesktopManager.MoveWindowToDesktop(form, other);
            Console.WriteLine("moved to {0}, on current desktop: {1}", VirtualDesktopManager.GetWindowDesktopId(form).Id,
                VirtualDesktopManager.IsWindowOnCurrentVirtualDesktop(form));
            try
            {
                // A new random Guid names no existing desktop, so the call is expected to fail
                // with the COMException caught below.
                VirtualDesktopManager.MoveWindowToDesktop(form, new VirtualDesktop { Id = Guid.NewGuid() });
            }
            catch (COMException e)
            {
                Console.WriteLine("COMException: " + e.Message);
            }
        }
    }
}
