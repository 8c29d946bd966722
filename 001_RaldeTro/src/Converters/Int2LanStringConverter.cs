/*
 * Display names for the transcription language, looked up by the language's list index.
 */
using System.Collections.Generic;

namespace RaldeTro.Converters
{
    /// <summary>
    /// 转写语种的名称，与语种下拉框的序号一一对应（zh_CN、zh_en）
    /// </summary>
    public class Int2LanStringConverter
    {
        /// <summary>
        /// Holds two entries, so only indexes 0 and 1 are valid.
        /// </summary>
        public static List<string> lansWords = new List<string> { "Chinese", "Chinese and English" };
    }
}
