namespace LCDUtil.constant
{
    /// <summary>
    /// 负责管理服务支持入参相关内容
    /// </summary>
    public class ArgsConstant
    {
        /// <summary>
        /// 护眼服务用到-显示属性接口
        /// </summary>
        public const string MonitorMode = "lcd_monitor_mode#0";
    }
}
