/*
 * Exposes the native RegisterCrashHandler export of HwDumpFile.dll to managed code, called with
 * cdecl and three arguments.
 */
using System.Runtime.InteropServices;

namespace HwDumpFile
{
    class CPPDLL
    {
        [DllImport(@"HwDumpFile.dll", EntryPoint = "RegisterCrashHandler", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCrashHandler(
              bool isShowDumpWnd,
              bool ifRestart,
              int langType);
    }
}
