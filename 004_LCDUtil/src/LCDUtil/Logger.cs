/*
 * Sends log lines to a native logging library, one method per level, each passing a numeric level
 * and the message text.
 */
using System.Runtime.InteropServices;

namespace LCDUtil
{
    /// <summary>
    /// 与日志服务对应的日志级别
    /// </summary>
    enum LOG_MESSAGE_LEVEL_CSHARP
    {
        /// <summary>
        /// The levels take the implicit values 0 to 3 and reach the native logger as those ints, so
        /// reordering the members changes the levels it receives.
        /// </summary>
        LOG_MESSAGE_LEVEL_CSHARP_DEBUG,

        LOG_MESSAGE_LEVEL_CSHARP_INFO,

        LOG_MESSAGE_LEVEL_CSHARP_WARN,

        LOG_MESSAGE_LEVEL_CSHARP_ERROR
    };
    public class Logger
    {
        /// <summary>
        /// The message is marshaled as a UTF-16 string, and the level is passed as a plain int.
        /// </summary>
        [DllImport("LogHelper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogMessage(int level, [MarshalAs(UnmanagedType.LPWStr)] string message);

        /// <summary>
        /// 输出DEBUG日志
        /// </summary>
        /// <param name="msg"></param>
        public static void LoggerDebug(string msg)
        {
            // DEBUG is level 0; every other method differs only in the level it passes.
            LogMessage((int)LOG_MESSAGE_LEVEL_CSHARP.LOG_MESSAGE_LEVEL_CSHARP_DEBUG, msg);
        }
        /// <summary>
        /// 输出INFO日志
        /// </summary>
        /// <param name="msg"></param>
        public static void LoggerInfo(string msg)
        {
            LogMessage((int)LOG_MESSAGE_LEVEL_CSHARP.LOG_MESSAGE_LEVEL_CSHARP_INFO, msg);
        }
        /// <summary>
        /// 输出WARN日志
        /// </summary>
        /// <param name="msg"></param>
        public static void LoggerWarn(string msg)
        {
            LogMessage((int)LOG_MESSAGE_LEVEL_CSHARP.LOG_MESSAGE_LEVEL_CSHARP_WARN, msg);
        }
        /// <summary>
        /// 输出ERROR日志
        /// </summary>
        /// <param name="msg"></param>
        public static void LoggerError(string msg)
        {
            LogMessage((int)LOG_MESSAGE_LEVEL_CSHARP.LOG_MESSAGE_LEVEL_CSHARP_ERROR, msg);
        }
    }
}
