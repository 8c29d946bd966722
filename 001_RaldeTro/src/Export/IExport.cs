using RaldeTro.TxtParse;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RaldeTro.Export
{
    /// <summary>
    /// Base of the exporters (an abstract class despite its name). An item is
    /// (isTopic, isMulti, topic, speaker, text, start time, end time), as TxtParser builds it.
    /// </summary>
    internal abstract class IExport
    {
        // 一行最多的字节数（按Encoding.Default计），与导出txt中主题行的宽度一致
        protected const int MAX_LINE_BYTES = 100;

        protected List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>> tuples;
        protected List<Tuple<bool, bool, TextInfo, TextInfo, TextInfo, string, string>> OriginalTuples;
        protected TxtParser parse = new TxtParser();

        public abstract ExportErr ExportFile(ExportParam param, List<string> inputFilePaths, string outFilePath);

        /// <summary>
        /// Wraps content into lines of at most MAX_LINE_BYTES bytes. Empty content gives no line.
        /// </summary>
        protected List<string> GetDividedString(string content)
        {
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            int lineBytes = 0;
            TextElementEnumerator chars = StringInfo.GetTextElementEnumerator(content);
            while (chars.MoveNext())
            {
                string ch = chars.GetTextElement();
                int bytes = Encoding.Default.GetByteCount(ch);
                if (lineBytes + bytes > MAX_LINE_BYTES && line.Length > 0)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                    lineBytes = 0;
                }
                line.Append(ch);
                lineBytes += bytes;
            }
            if (line.Length > 0)
            {
                lines.Add(line.ToString());
            }
            return lines;
        }

        protected int GetMaxUserNameLen(List<string> userNames)
        {
            int maxLen = 0;
            foreach (string name in userNames)
            {
                maxLen = Math.Max(maxLen, Encoding.Default.GetByteCount(name));
            }
            return maxLen;
        }
    }
}
