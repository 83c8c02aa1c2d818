/*
 * Declares user32 and gdi32 imports. Win32API posts a message registered by name to other windows,
 * and Win32 gets a window's device context and draws lines in a chosen raster mode.
 */
using System;
using System.Runtime.InteropServices;

namespace SolmeRex
{
    internal static class Win32API
    {
        /// <summary>
        /// Passed as the window handle to PostMessage, this value posts the message to every
        /// top-level window instead of one.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// Posted by a second start to bring the running one up.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);
    }

    /// <summary>
    /// A device context from GetDC has to be handed back with ReleaseDC for the same window handle
    /// once drawing ends.
    /// </summary>
    internal static class Win32
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern int SetROP2(IntPtr hdc, int drawMode);

        [DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hdc, int x, int y, IntPtr lpPoint);

        [DllImport("gdi32.dll")]
        public static extern bool LineTo(IntPtr hdc, int x, int y);
    }
}
