namespace RaldeTro.Constant
{
    /// <summary>
    /// 识别业务（输入法、字幕、转写、摘要）的标记接口，由 BusinessModelBase 实现。
    /// </summary>
    interface IBusinessModel
    {
    }
}
