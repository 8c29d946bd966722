/*
 * Command-line entry point that switches to extended display mode when the first argument is the
 * monitor-mode command and at least two physical monitors are reported.
 */
using System;
using System.Runtime.InteropServices;
using LCDUtil;
using LCDUtil.constant;

namespace LCDAssistant
{
    class Program
    {
        [DllImport("SetColorDll.dll", EntryPoint = "GetPhyMonitorCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetPhyMonitorCount();

        static void Main(string[] args)
        {
            if (args == null || args.Length <= 0)
            {
                return;
            }
            // Lower-casing and trimming make the match ignore case and surrounding spaces; later
            // arguments are ignored.
            string command = args[0].ToLower().Trim();
            if (ArgsConstant.MonitorMode.Equals(command))
            {
                if (GetPhyMonitorCount() >= 2)
                {
                    Handler.SetMonitorExtendMode();
                    Logger.LoggerInfo("Set MonitorExtendMode.");
                }
            }
        }
    }
}
