/*
 * Keeps one running instance per user session through a named mutex derived from
 * Product.AssemblyGuid, stored in a static field. Assure takes it, and a second instance that
 * cannot get it posts a bring-to-front message to all top-level windows and throws
 * InstanceMutexException. Holding Shift while Assure runs skips the check entirely. Release must
 * come from the thread that called Assure, because a mutex can only be released by its owning
 * thread.
 */
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Tools;
using Serilog;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Forms.Tools
{
    public static class InstanceMutex
    {
        /// <summary>
        /// HWND_BROADCAST: posting to this handle delivers the message to every top-level window.
        /// </summary>
        public const int Broadcast = 0xFFFF;

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so both
        /// instances agree on this message.
        /// </summary>
        public static readonly int BringToFrontWindowMessage = RegisterWindowMessage(Product.AssemblyGuid + "_WindowMessageBringToFront");

        private static Mutex mutex;

        // methods ========================================================
        public static void Assure()
        {
            // Repeated calls after a successful Assure are no-ops.
            if (mutex != null)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}: alreay owned");
                return; // we own the mutex already
            }

            // When bypassed, no mutex is held, so a later Release only logs a warning.
            if (Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}: bypassed due to shift key");
                return;
            }

            // The Local\ prefix scopes the name to the current session; ownership is requested at
            // creation and is granted only when createdNew is true.
            mutex = new Mutex(true, @"Local\" + Product.AssemblyGuid, out var createdNew);
            if (createdNew)
            {
                Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}: assured");
                return;
            }

            Log.Verbose($"{MethodBase.GetCurrentMethod().Fullname()}: failed");
            // The mutex is owned by the other instance; its handle is closed, and clearing it keeps
            // Release from trying to release what this process does not own.
            mutex.Dispose();
            mutex = null;

            // The running instance is asked to come forward before this one reports failure.
            BroadcastMessage();

            throw new InstanceMutexException("instance cannot be assured");
        }

        public static void Release()
        {
            if (mutex == null)
            {
                Log.Warning($"{MethodBase.GetCurrentMethod().Fullname()}, mutex was never owned");
                return;
            }

            try
            {
                // ReleaseMutex throws when called from a thread that does not own the mutex; that
                // is logged and the field is cleared anyway.
                mutex?.ReleaseMutex();
            }
            catch (Exception e)
            {
                Log.Error(e,
                    $"{MethodBase.GetCurrentMethod().Fullname()}, mutex could not be released");
            }

            mutex = null;
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname());
        }

        public static void BroadcastMessage()
        {
            Log.Verbose(MethodBase.GetCurrentMethod().Fullname());
            // PostMessage does not wait, and windows that do not handle this message ignore it.
            PostMessage((IntPtr)Broadcast, BringToFrontWindowMessage, System.IntPtr.Zero, System.IntPtr.Zero);
        }
    }

    public class InstanceMutexException : Exception
    {
        public InstanceMutexException(string message) : base(message)
        {
        }
    }
}
