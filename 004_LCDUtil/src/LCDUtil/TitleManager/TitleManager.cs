/*
 * Gives the window titles for the display app and the dpInOut app in a requested language. The
 * titles come from a language XML file, which is read only when the requested language differs
 * from the cached one or the last read failed. Both titles are loaded together and stored in
 * static fields, so one read serves both getters.
 */
using System;
using System.IO;
using System.Xml;

namespace LCDUtil.TitleManager
{
    /// <summary>
    /// 应用类型
    /// </summary>
    public enum APP_TYPE
    {
        /// <summary>
        /// 显示软件
        /// </summary>
        APP_TYPE_DISPLAY_MANAGER,
        /// <summary>
        /// 面板输入输出功能软件
        /// </summary>
        APP_TYPE_DP_IN_OUT,
        /// <summary>
        /// 未知类型
        /// </summary>
        APP_TYPE_UNKNOWN
    }
    /// <summary>
    /// 标题管理 类
    /// </summary>
    public class TitleManager
    {
        /// <summary>
        /// 标题文件
        /// </summary>
        private static String titleXml = "C:\\Program Files\\Galvorio\\HwLcdEnhancement\\Language.xml";
        /// <summary>
        /// 当前语言环境
        /// </summary>
        private static string languageStr = "";
        /// <summary>
        /// 默认程序显示标题
        /// </summary>
        private static string displayTitle = "";
        /// <summary>
        /// dpInOut显示标题
        /// </summary>
        private static string dpInOutTitle = "";
        /// <summary>
        /// 是否已初始化标题
        /// </summary>
        private static bool isInit = false;
        /// <summary>
        /// Any type other than the two known ones is logged and gets an empty string.
        /// </summary>
        public static string GetTitleByType(APP_TYPE type, string language)
        {
            if(type == APP_TYPE.APP_TYPE_DISPLAY_MANAGER)
            {
                return GetDisplayTitle(language);
            }
            else if(type == APP_TYPE.APP_TYPE_DP_IN_OUT)
            {
                return GetDpInOutTitle(language);
            }
            else
            {
                Logger.LoggerError("[GetTitleByType] invalid app type:" + type.ToString());
                return string.Empty;
            }
        }

        private static string GetDisplayTitle(string language)
        {
            // The cache holds only when the last read succeeded and the language matches exactly.
            // For example, "en" and " en" are cached separately, even though the lookup trims
            // both.
            if (isInit && languageStr.Equals(language))
            {
                return displayTitle;
            }
            GetTitleByLanguage(language);
            return displayTitle;
        }

        private static string GetDpInOutTitle(string language)
        {
            if (isInit && languageStr.Equals(language))
            {
                return dpInOutTitle;
            }
            GetTitleByLanguage(language);
            return dpInOutTitle;
        }

        /// <summary>
        /// 根据language，获取对应的title
        /// </summary>
        /// <param name="language">语言环境</param>
        private static void GetTitleByLanguage(string language)
        {
            // Clearing the flag first means any failure below leaves the cache invalid, so the
            // next call reads the file again.
            isInit = false;
            if (!File.Exists(titleXml))
            {
                Logger.LoggerError("file path:" + titleXml + " is not exists!");
                // When the file is missing, the titles keep whatever values an earlier successful
                // read set, so callers may get titles from a previous language.
                return;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(titleXml);

                // The lookup uses the trimmed language, but the cache key stored below is the
                // untrimmed argument.
                XmlNode languageNode = xmlDoc.SelectSingleNode("//language[@name='" + language.Trim() + "']");
                if (languageNode != null)
                {
                    XmlNode displayNode = languageNode.SelectSingleNode("display");
                    if(displayNode != null)
                    {
                        // When the display node is missing, the previous display title is kept,
                        // but the read still counts as successful below.
                        displayTitle = displayNode.InnerText.Trim();
                    }
                    else
                    {
                        Logger.LoggerError("GetTitleByLanguage get display title faild!");
                    }

                    XmlNode dpInoutNode = languageNode.SelectSingleNode("modeswitch");
                    if (dpInoutNode != null)
                    {
                        dpInOutTitle = dpInoutNode.InnerText.Trim();
                    }
                    else
                    {
                        Logger.LoggerError("GetTitleByLanguage get dpInOut title faild!");
                    }
                    // The cache becomes valid only after a language node has been found.
                    languageStr = language;
                    isInit = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Logger.LoggerError("GetTitleByLanguage Exception:" + e.Message);
            }
            // This line runs when no language node matches or an exception was caught; in both
            // cases the old titles stay in place.
            Logger.LoggerError("GetTitleByLanguage failed! language:" + language);
        }
    }
}
