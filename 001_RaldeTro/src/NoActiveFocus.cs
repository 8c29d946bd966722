/*
 * Declares user32 interop and uses it to give a WPF window the WS_EX_NOACTIVATE extended style, so
 * clicking the window does not activate it or take focus from the active window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Interop;

namespace RaldeTro
{
    public class NoActiveFocus
    {
        //设置不把弹窗的焦点激活
        //读取窗口样式鍵值

        public const int GWL_EXSTYLE = -20;
        //窗体属性设置拓展样式的值
        public const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("User32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int GetWindowLong(IntPtr winHandle, int index);
        [DllImport("User32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int SetWindowLong(IntPtr winHandle, int index, int windowLong);
        /// <summary>
        /// 发送窗口消息
        /// </summary>
        /// <param name="hWnd">要接受消息的窗口句柄</param>
        /// <param name="Msg">消息ID</param>
        /// <param name="wParam">消息wParam值</param>
        /// <param name="lParam">消息lParam值</param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
     

        /// <summary>
        /// 点击按钮不获取焦点 
        /// </summary>
        /// <param name="window"></param>
        public void DealActiveWindow(Window window)
        {
            var windowInteropHelper = new WindowInteropHelper(window);
            // Handle is IntPtr.Zero until the window's Win32 source exists, so this must run after
            // SourceInitialized or Show.
            var windowPtr = windowInteropHelper.Handle;
            int exStyle = GetWindowLong(windowPtr, GWL_EXSTYLE);
            // ORing with the current style keeps every other extended-style bit; e.g. an existing
            // style of 0x100 becomes 0x08000100.
            SetWindowLong(windowPtr, GWL_EXSTYLE, exStyle | WS_EX_NOACTIVATE);
        }
    }
}
