using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
    /// <summary>
    /// The user32 calls used by the display. Under Mono, Viewer.exe.config maps them to the
    /// stand-in library built from stubs/native/winapi.c.
    /// </summary>
    public class PlatformUSER32
    {
        /// <summary>
        /// GetGuiResources flag for the count of USER objects (windows, menus, ...).
        /// </summary>
        public const uint GR_USEROBJECTS = 1;

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetGuiResources(IntPtr hProcess, uint uiFlags);

        /// <summary>
        /// USER objects held by this process; Windows allows 10000 per process by default.
        /// </summary>
        public static uint WindowHandleCount
        {
            get
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    return GetGuiResources(process.Handle, GR_USEROBJECTS);
                }
            }
        }
    }
}
