// Stand-in for the engine wrapper SmartAudioModelWraper, which cannot be had here:
// telemetry and addresses. Reports and asked-for URLs go to the data-report log; nothing is
// sent and no browser is opened.
using System;

namespace SmartAudioModelWraper
{
    public static class AudioUtilsW
    {
        public static string GetJumpTlsFaqUrl()
        {
            return Engine.Setting("TlsFaqUrl");
        }

        public static string GetPayJumpPageUrl()
        {
            return Engine.Setting("PayJumpPageUrl");
        }

        /// <summary>
        /// Records "openurl&lt;TAB&gt;url" and answers whether it is an absolute http(s) address a
        /// browser could open.
        /// </summary>
        public static bool Openurl(string url)
        {
            Engine.AppendLine(ReportLog(), "openurl\t" + url);
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static void TopQuestionClick(string lang)
        {
            Openurl(Engine.Setting("TopQuestionUrl").Replace("{lang}", lang));
        }

        /// <summary>
        /// Records "msgId&lt;TAB&gt;msg".
        /// </summary>
        public static void DataReport(string msgId, string msg)
        {
            Engine.AppendLine(ReportLog(), msgId + "\t" + msg);
        }

        private static string ReportLog()
        {
            return Engine.PathOf("DataReportLog", "datareport.log");
        }
    }
}
