using System;
using System.Runtime.InteropServices;

namespace RaldeTro.Common
{
    /// <summary>
    /// DWM window attributes; the main window asks for rounded corners through it.
    /// </summary>
    public static class WindowAccentCompositor
    {
        /// <summary>
        /// Returns the HRESULT: 0 when the attribute was set, an error code on systems that do not
        /// know it.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, int cbAttribute);
    }
}
