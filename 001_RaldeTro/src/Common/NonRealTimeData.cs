/*
 * Shape of the JSON that JsonUtils.MultiPersNonRealTimeDataPares returns for a finished import: a
 * result list whose items carry the sentence text, the speaker and the bg/ed times that
 * ShowNonRealTimeResult hands to the text box.
 */
using System.Collections.Generic;

namespace RaldeTro.Common
{
    /// <summary>
    /// 非实时（离线）转写结果 JSON，一句一项（文本、说话人）；时间戳 bg/ed 由 JsonUtils 从说话人的 vadInfo 中取出。
    /// </summary>
    public class NonRealTimeData
    {
        public class SpeakerInfo
        {
            public string bg;
            public string ed;
            public string vadInfo;
        }

        public class ResultItem
        {
            public string text;
            public string speaker;
            public string bg;
            public string ed;
            public List<SpeakerInfo> speakerInfo;
        }

        public List<ResultItem> result;
    }
}
