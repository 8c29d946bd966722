using System.Management;
using System.Runtime.Serialization.Json;

namespace Util.Tools
{
    /// <summary>
    /// 显卡类型
    /// </summary>
    public enum DISPLAY_TYPE
    {
        /// <summary>
        /// 无
        /// </summary>
        DISPLAY_TYPE_NONE = -1,
        /// <summary>
        /// intel集显
        /// </summary>
        DISPLAY_TYPE_INTEL = 0,
        /// <summary>
        /// AMD独显
        /// </summary>
        DISPLAY_TYPE_AMD = 1,
        /// <summary>
        /// Qualcomm eDP
        /// </summary>
        DISPLAY_TYPE_QUALCOMM = 2,
        /// <summary>
        /// AMD A 核显
        /// </summary>
        DISPLAY_TYPE_AMD_NEW = 3,
        /// <summary>
        /// NVIDIA独显
        /// </summary>
        DISPLAY_TYPE_NVIDIA = 4,
        /// <summary>
        /// intel旧款集显
        /// </summary>
        DISPLAY_TYPE_INTEL_OLD = 5
    }
}
