using System.Collections.Generic;

namespace RaldeTro.Export
{
    /// <summary>
    /// Export formats; ExportFactory supports [WORD, BUTT).
    /// </summary>
    internal enum ExportTypes
    {
        WORD = 0,
        PDF,
        TXT,
        SRT,
        AUDIO,
        BUTT
    }

    internal enum ExportErr
    {
        ERR_OK = 0,
        // TranscriptionWindow checks the result against SUCCESS, the exporters return ERR_OK.
        SUCCESS = ERR_OK,
        ERR_INVALID_PARAM,
        ERR_NULL_LIST,
        ERR_FILE_NOT_EXIST
    }

    internal class TextInfo
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// What to export, filled by TranscriptionWindow from the export popup and the record.
    /// </summary>
    internal class ExportParam
    {
        public ExportTypes ExportType { get; set; }
        // 记录不是多人模式时为true
        public bool IsSingle { get; set; }
        public bool IsExportTime { get; set; }
        public bool IsExportPerson { get; set; }
        public bool IsExportAllUsers { get; set; }
        // 部分用户导出时的说话人名，形如 "name >"
        public List<string> UserList { get; set; }
    }
}
