namespace RaldeTro.ParseHagData
{
    /// <summary>
    /// Numbers the plan parsing compares with.
    /// </summary>
    static class ConstNum
    {
        // 列表为空
        public const int ZERO = 0;
    }
}
