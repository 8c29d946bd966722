namespace RaldeTro.UserControls
{
    /// <summary>
    /// 摘要按钮状态，按值索引 SummaryButton 的 btnColors/btnImageSources/btnTexts。
    /// GENERATE 与 ALREADY_GENERATED 是 UN_CREATE 与 HAS_CREATE 的别名。
    /// </summary>
    public enum SummaryButtonState
    {
        UN_CREATE = 0,
        GENERATE = UN_CREATE,
        LOADING = 1,
        HAS_CREATE = 2,
        ALREADY_GENERATED = HAS_CREATE
    }
}
