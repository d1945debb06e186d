/*
 * Shows a form, brings it to the front and restores it first if it is minimized. The restore goes
 * through the Win32 ShowWindow call. Each step's elapsed time since the start of the call is
 * logged at Verbose level through Serilog.
 */
using Serilog;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using de.ixvivia.Charis.Tools;
using System.Reflection;

namespace de.ixvivia.Charis.Forms.Tools
{
    public static class FormExtension
    {
        /// <summary>
        /// SW_RESTORE for ShowWindow: restores a minimized window to its previous size and
        /// position.
        /// </summary>
        private const uint swRestore = 0x09;

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, uint cmdShow);

        public static void Restore(this Form form)
        {
            // A window that is not minimized is left as it is, so calling Restore is harmless in
            // any state.
            if (form.WindowState == FormWindowState.Minimized)
            {
                // restore window to normal, since minimized windows cannot be activated
                ShowWindow(form.Handle, swRestore);
            }
        }

        /// <summary>
        /// show form and bring it to the front
        /// </summary>
        /// <param name="form"></param>
        public static void ShowAndBringToFront(this Form form)
        {
            DateTime methodStart = DateTime.Now;
            try
            {
                // A null or disposed form returns early, but the finally block still logs a "done"
                // entry.
                if (form == null)
                    return;

                if (form.IsDisposed)
                {
                    return;
                }

                form.Show();
                logDuration(methodStart, MethodBase.GetCurrentMethod().Fullname(), "shown");

                if (FormWindowState.Minimized == form.WindowState)
                    Restore(form);
                logDuration(methodStart, MethodBase.GetCurrentMethod().Fullname(), "restored");

                form.BringToFront();
            }
            finally
            {
                // All three entries measure from the same methodStart, so the times add up: the
                // last one covers the whole call.
                logDuration(methodStart, MethodBase.GetCurrentMethod().Fullname(), $"done");
            }
        }

        private static void logDuration(DateTime start, string method, string context)
        {
            double duration = (DateTime.Now - start).TotalMilliseconds;
            // Rounded to whole milliseconds with grouping, e.g. 1234.6 becomes "1,235" under the
            // current culture's separators.
            Log.Verbose($"{duration:#,##0} ms for {method} - {context}");
        }
    }
}
