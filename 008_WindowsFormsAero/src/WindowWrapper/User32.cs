/*
 * Wraps the user32 calls that read a window's class name, title and WINDOWINFO. Callers put the
 * struct's size into WInfo before GetWindowInfo, and afterwards can test the filled struct with
 * ChecksStructureMagic.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsFormsAero.WindowWrapper
{
    /// <summary>
    /// user32's window queries.
    /// </summary>
    internal static class User32
    {
        /// <summary>
        /// WINDOWINFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WInfo
        {
            /// <summary>
            /// Must hold Marshal.SizeOf(WInfo) before GetWindowInfo is called, because the API
            /// reads cbSize first. The fields below mirror WINDOWINFO in order and type, so
            /// reordering them breaks the sequential marshalling.
            /// </summary>
            public uint size;
            public Rect window;
            public Rect client;
            public uint style;
            public uint exStyle;
            public uint windowStatus;
            public uint borderWidth;
            public uint borderHeight;
            public ushort windowType;
            public ushort creatorVersion;

            /// <summary>
            /// True once GetWindowInfo has filled the struct in: the size is the struct's and the
            /// window has a creator version.
            /// </summary>
            public bool ChecksStructureMagic()
            {
                return this.size == (uint)Marshal.SizeOf(typeof(WInfo)) && this.creatorVersion != 0;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left, top, right, bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowInfo(IntPtr hwnd, ref WInfo info);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassNameW(IntPtr hwnd, StringBuilder buffer, int size);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextW(IntPtr hwnd, StringBuilder buffer, int size);

        public static string GetWindowClassName(IntPtr hwnd)
        {
            // GetClassNameW copies at most the capacity including the terminator, so a longer
            // class name comes back cut to 255 characters. A failed call leaves the buffer empty
            // and yields an empty string.
            var buffer = new StringBuilder(256);
            GetClassNameW(hwnd, buffer, buffer.Capacity);
            return buffer.ToString();
        }

        public static string GetWindowText(IntPtr hwnd)
        {
            // Same pattern with room for 1023 characters of title; a window without text gives an
            // empty string.
            var buffer = new StringBuilder(1024);
            GetWindowTextW(hwnd, buffer, buffer.Capacity);
            return buffer.ToString();
        }
    }
}
