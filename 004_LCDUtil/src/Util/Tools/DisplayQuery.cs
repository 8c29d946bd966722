/*
 * Finds the graphics vendor by reading the Win32_VideoController names through WMI and matching
 * vendor words. The result is cached in a nullable static field, so the query runs at most once
 * per process. The tests set that field directly to choose a vendor.
 */
using System;
using System.Management;

using LCDUtil;

namespace Util.Tools
{
    /// <summary>
    /// 查询本机显卡类型
    /// </summary>
    public static class DisplayQuery
    {
        /// <summary>
        /// 首次查询后缓存的显卡类型
        /// </summary>
        internal static DISPLAY_TYPE? displayType;

        public static DISPLAY_TYPE GetDisplayType()
        {
            if (displayType == null)
            {
                // The field is set to NONE before querying. A WMI failure, or a machine with no
                // recognised adapter, therefore caches NONE and is never queried again.
                displayType = DISPLAY_TYPE.DISPLAY_TYPE_NONE;
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController"))
                    {
                        foreach (ManagementBaseObject adapter in searcher.Get())
                        {
                            displayType = GetTypeByName(Convert.ToString(adapter["Name"]));
                            // The first adapter with a known vendor wins, and later adapters are
                            // not read.
                            if (displayType != DISPLAY_TYPE.DISPLAY_TYPE_NONE)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LoggerError("GetDisplayType Exception:" + e.Message);
                }
            }
            return displayType.Value;
        }

        private static DISPLAY_TYPE GetTypeByName(string name)
        {
            name = name.ToUpperInvariant();
            if (name.Contains("NVIDIA"))
            {
                return DISPLAY_TYPE.DISPLAY_TYPE_NVIDIA;
            }
            if (name.Contains("AMD") || name.Contains("RADEON"))
            {
                return DISPLAY_TYPE.DISPLAY_TYPE_AMD;
            }
            if (name.Contains("QUALCOMM") || name.Contains("ADRENO"))
            {
                return DISPLAY_TYPE.DISPLAY_TYPE_QUALCOMM;
            }
            // Vendors are checked in the order NVIDIA, AMD, Qualcomm, Intel, so a name that
            // matches several takes the first. The leading space in " HD GRAPHICS" keeps UHD from
            // matching: "INTEL(R) UHD GRAPHICS 620" gives INTEL, while "INTEL(R) HD GRAPHICS 4000"
            // gives INTEL_OLD.
            if (name.Contains("INTEL"))
            {
                // 旧款集显名为 "Intel(R) HD Graphics"，新款为 UHD/Iris
                return name.Contains(" HD GRAPHICS") ? DISPLAY_TYPE.DISPLAY_TYPE_INTEL_OLD : DISPLAY_TYPE.DISPLAY_TYPE_INTEL;
            }
            return DISPLAY_TYPE.DISPLAY_TYPE_NONE;
        }
    }
}
