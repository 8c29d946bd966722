namespace RaldeTro.Common
{
    /// <summary>
    /// 识别业务的编号；DataReporter 以其名称上报开始、停止。
    /// </summary>
    enum BusinessId
    {
        INPUT = 0,
        SUBTITLES,
        TRANSCRIPTION,
        SUMMARY
    }
}
