using System;
using System.Runtime.InteropServices;

namespace WindowsFormsAero.Dwm
{
    /// <summary>
    /// VirtualDesktopAccessor.dll's exports.
    /// </summary>
    internal static class APILink
    {
        private const string Dll = "VirtualDesktopAccessor.dll";

        [DllImport(Dll)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowOnCurrentVirtualDesktop(IntPtr hwnd);

        /// <summary>
        /// Returns <see cref="Guid.Empty"/> when the window's desktop is not known.
        /// </summary>
        [DllImport(Dll)]
        public static extern Guid GetWindowDesktopId(IntPtr hwnd);

        /// <summary>
        /// Returns an HRESULT: negative on failure.
        /// </summary>
        [DllImport(Dll)]
        public static extern int MoveWindowToDesktop(IntPtr hwnd, Guid desktopId);
    }
}
