using System.Collections.Generic;

namespace RaldeTro.Common
{
    /// <summary>
    /// 纪要摘要：主题、摘要正文、关键词。以 JSON 字符串存于 TableParam.SummaryData。
    /// </summary>
    public class SummaryData
    {
        public string subject;
        public string summary;
        public List<string> keyWords;
    }

    /// <summary>
    /// 摘要服务返回列表中的一项，ServiceType 为 "Title" | "KeyWord" | "Summary"。
    /// </summary>
    public class SummaryResultStruct
    {
        public string ServiceType;
        public string OutputText;
    }
}
