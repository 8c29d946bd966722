/*
 * Switches Windows to extended-desktop mode across monitors through the Win32 SetDisplayConfig
 * call, logging the request and returning a bool for success.
 */
using System;
using System.Runtime.InteropServices;

using LCDUtil;

namespace LCDAssistant
{
    class Handler
    {
        public const uint monitorExtendFlag = 0x84;

        [DllImport("user32.dll", EntryPoint = "SetDisplayConfig")]
        static extern int SetDisplayConfig(uint numPathArrayElements, IntPtr pathArray, uint numModeArrayElements, IntPtr modeArray, uint flag);

        /// <summary>
        /// 切换双屏拓展模式
        /// </summary>
        public static bool SetMonitorExtendMode()
        {
            Logger.LoggerInfo("SetMonitorExtendMode");
            // Null arrays with zero counts let the flag alone choose the topology; a return of
            // zero means success.
            return SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, monitorExtendFlag) == 0;
        }
    }
}
