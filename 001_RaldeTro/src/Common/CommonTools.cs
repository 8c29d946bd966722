using System;
using System.Runtime.InteropServices;

namespace RaldeTro.Common
{
    public static class CommonTools
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        /// <summary>
        /// ES_CONTINUOUS | ES_DISPLAY_REQUIRED keeps the display on; ES_CONTINUOUS alone clears it.
        /// Returns the previous state, 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Windows lets only the foreground thread move another window to the front, so this thread
        /// joins the input of the current foreground window's thread for the call.
        /// </summary>
        public static bool ForceSetForegroundWindow(IntPtr hwnd)
        {
            uint foreThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint curThread = GetCurrentThreadId();
            bool attached = foreThread != curThread && AttachThreadInput(curThread, foreThread, true);
            bool ret = SetForegroundWindow(hwnd);
            if (attached)
            {
                AttachThreadInput(curThread, foreThread, false);
            }
            return ret;
        }
    }
}
