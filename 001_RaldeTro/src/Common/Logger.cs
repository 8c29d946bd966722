/*
 * Sends debug, warning and error messages to the native LogMessage function in LogHelper.dll, one
 * call per message tagged with its level.
 */
using System.Runtime.InteropServices;

namespace RaldeTro.Common
{
    class Logger
    {
        [DllImport("LogHelper.dll")]
        private static extern void LogMessage(LOG_MESSAGE_LEVEL reply_event,
            [MarshalAs(UnmanagedType.LPWStr)] string message);

        public static void Debug(string message)
        {
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_DEBUG, message);
        }

        public static void Warn(string message)
        {
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_WARN, message);
        }

        public static void Error(string message)
        {
            LogMessage(LOG_MESSAGE_LEVEL.LOG_MESSAGE_LEVEL_ERROR, message);
        }
    }
}
