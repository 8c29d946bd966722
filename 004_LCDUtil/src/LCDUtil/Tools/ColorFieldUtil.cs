/*
 * Builds the full destination path of the ICC file configured for a color field mode. It takes the
 * first matching entry from FeatureManager's color field list and appends that entry's bare file
 * name to the ICC destination directory.
 */
using LCDUtil;
using System;
using System.Collections.Generic;

namespace LCDUtil.Tools
{
    public class ColorFieldUtil
    {
        /// <summary>
        /// 获取目标iccPn文件完整路径
        /// </summary>
        /// <param name="mode">颜色场模式</param>
        /// <returns></returns>
        public static string GetFullDestIccFileName(ColorFieldMode mode)
        {
            String iccFileName = "";
            List<ColorFieldInfo> colorField = new List<ColorFieldInfo>();            
            // The return value is ignored. When color field is unsupported, the list stays empty
            // and the file name stays "".
            LCDUtil.FeatureManager.GetColorFileInfo(ref colorField);
            foreach (ColorFieldInfo info in colorField)
            {
                if (info.mode == mode)
                {                    
                    iccFileName = info.iccFile;
                    break;
                }
            }
            // The two parts are joined by plain concatenation, so the directory must end with a
            // backslash. For a file "x.icm" and the default directory, the result is that
            // directory followed by "x.icm". When no mode matches, only the directory is returned.
            return FeatureManager.GetIccDestPath() + System.IO.Path.GetFileName(iccFileName);
        }
    }
}
