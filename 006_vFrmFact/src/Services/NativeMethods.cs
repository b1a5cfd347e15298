/*
 * Declares the user32 calls and the RECT layout used to read the foreground window, its title, its
 * process and its rectangles.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace vFrmFact.Services
{
    /// <summary>
    /// user32 calls used to find the terminal's window in the foreground and its rectangle.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Sequential layout keeps the four ints in Win32 RECT order, so width is Right minus Left
        /// and height is Bottom minus Top.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HandleRef hWnd, out RECT lpRect);

        /// <summary>
        /// Gives the client area in client coordinates, so Left and Top are 0, unlike
        /// GetWindowRect, which gives screen coordinates including the frame.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(HandleRef hWnd, out RECT lpRect);
    }
}
