/*
 * Plain data holders for the device feature config: eye-protection items, colour-field modes with
 * their ICC files, and the nature-colour parameters with their list of colour-to-luma entries. All
 * fields are public and nothing validates them.
 */
using System.Collections.Generic;

namespace LCDUtil
{
    /// <summary>
    /// 护眼配置项：护眼值、类型（rhine为1）及是否优先
    /// </summary>
    public class EyeProtectInfo
    {
        public int type;
        public bool isPriority;
        public double protectValue;
    }

    /// <summary>
    /// 颜色场模式及其iccPn文件（相对exe目录的路径）
    /// </summary>
    public class ColorFieldInfo
    {
        public ColorFieldMode mode;
        public string iccFile;
    }

    /// <summary>
    /// 自然色温算法参数
    /// </summary>
    public class NatureColorInfo
    {
        /// <summary>
        /// The tests read element 0 after a successful load, so a loaded config is expected to hold
        /// at least one entry.
        /// </summary>
        public List<AlgoParamInfo> algParamList;
        public int frameCount;
        public int frameTime;
        public int methodVersion;
        public float dimmingThreshold;
        public float minLuma;
        public float luminanceThreshold;
    }

    /// <summary>
    /// 色温映射项：r、g、b及其亮度值
    /// </summary>
    public class AlgoParamInfo
    {
        public double r;
        public double g;
        public double b;
        public float lumaValue;
    }
}
