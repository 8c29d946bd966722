/*
 * Works out which display features the current device supports by reading a device XML, and hands
 * the result to callers through static getters. The device XML is an external file when it exists,
 * otherwise a resource embedded in this assembly. On the first getter call, InitDeviceInfo builds
 * the element-name-to-parser table and loads the XML. It then asks the native library for the
 * device type and runs the matching parser for each child of that device's node. The parsers fill
 * the shared static flags and lists, which later calls return unchanged until Reset clears them. A
 * separate lazily read flag, also stored in an XML file, records whether the ICC files have been
 * updated, and UpdateIccFlag writes it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;


namespace LCDUtil
{
    /// <summary>
    /// 颜色场模式
    /// </summary>
    public enum ColorFieldMode
    {
        /// <summary>
        /// 无模式
        /// </summary>
        CF_NULL = -1,
        /// <summary>
        /// 默认模式
        /// </summary>
        DEFAULT_MODE = 0,
        /// <summary>
        /// sRGB模式
        /// </summary>
        SRGB_MODE = 1,
        /// <summary>
        /// P3模式
        /// </summary>
        P3_MODE = 2
    }

    /// <summary>
    /// 功能管理类，读取设备配置，根据设备配置，判断显示功能
    /// </summary>
    public class FeatureManager
    {
        /// <summary>
        /// The native side writes the device type into the caller's StringBuilder as an ANSI
        /// string, so the builder must have enough capacity; InitDeviceInfoImpl passes one with a
        /// capacity of 1024.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetDeviceType([Out, MarshalAs(UnmanagedType.LPStr)] 
                                                StringBuilder device_type);

        /// <summary>
        /// 设备配置
        /// </summary>
        private static string deviceXml = "LCDUtil.FeatureManager.config.devices.xml";
        /// <summary>
        /// IccPn标记文件
        /// </summary>
        private static string iccUpdateXml = "C:\\ProgramData\\Comms\\HwLcdEnhancement\\IccFileUpdate.xml";
        /// <summary>
        /// 设备配置外置，在该文件夹下存在devices.xml文件时 优先读该文件的内容
        /// </summary>
        private static string outDeviceXml = "C:\\ProgramData\\Comms\\HwLcdEnhancement\\devices.xml";

        /// <summary>
        /// 设备信息是否初始化
        /// </summary>
        private static bool isInitDeviceInfo = false;

        /// <summary>
        /// IccPn改动标记是否初始化
        /// </summary>
        private static bool isIccUpdateFlagInit = false;

        /// <summary>
        /// IccPn文件存放路径
        /// </summary>
        private static String iccDestPath = "C:\\Windows\\System32\\spool\\drivers\\color\\";

        /// <summary>
        /// 色彩系统运行检测文件路径
        /// </summary>
        private static String iccCheckFilePath = "";
        /// <summary>
        /// IccPn配置项标识，0，没有改动，1，改动了
        /// </summary>
        private static int iccFileUpdatedFlag = 0;

        /// <summary>
        /// 护眼功能是否支持
        /// </summary>
        private static bool isSupportEyeProtect = false;
        /// <summary>
        /// 护眼参数列表，护眼参数，护眼类型，护眼功能是否最高优先级 三元组
        /// 比如，<护眼值, 护眼类型, 护眼功能是否最高优先级>
        /// </summary>
        private static List<EyeProtectInfo> eyeProtectList = new List<EyeProtectInfo>();

        /// <summary>
        /// 白点功能是否支持
        /// </summary>
        private static bool isSupportWhitePoint = false;

        /// <summary>
        /// 颜色场功能是否支持
        /// </summary>
        private static bool isSupportColorField = false;
        /// <summary>
        /// 设置颜色场模式时，用哪个接口
        /// </summary>
        private static int colorFieldSetType = -1;
        /// <summary>
        /// 颜色场功能默认开机状态
        /// </summary>
        private static ColorFieldMode colorFieldDefaultMode = ColorFieldMode.DEFAULT_MODE;
        /// <summary>
        /// 颜色场功能重置为哪个状态
        /// </summary>
        private static ColorFieldMode colorFieldResetMode = ColorFieldMode.DEFAULT_MODE;
        /// <summary>
        /// 是否检测主屏变化
        /// </summary>
        private static bool isCheckDisplayerChange = false;
        /// <summary>
        /// 颜色场信息列表，颜色场模式，颜色场iccPn文件
        /// </summary>
        private static List<ColorFieldInfo> colorFieldList = new List<ColorFieldInfo>();

        /// <summary>
        /// dpInOut功能是否支持
        /// </summary>
        private static bool isSupportDpInOut = false;

        /// <summary>
        /// 自然色功能是否支持
        /// </summary>
        private static bool isSupportNaturalColor = false;
        /// <summary>
        /// 自然色算法相关参数
        /// </summary>
        private static NatureColorInfo naturalColorInfo = new NatureColorInfo();

        /// <summary>
        /// 桌面分级功能是否支持
        /// </summary>
        private static bool isSupportEsd = false;

        /// <summary>
        /// xml配置解析项
        /// </summary>
        private delegate void ParseXmlNode(XmlNode node);
        /// <summary>
        /// xml配置解析项，具体配置项和解析函数对应表
        /// </summary>
        private static Dictionary<string, ParseXmlNode> parseXmlDict = new Dictionary<string, ParseXmlNode>();
        /// <summary>
        /// 解析设备信息表是否初始化
        /// </summary>
        private static bool isParseXmlDictInit = false;

        /// <summary>
        /// 内部初始化xml配置解析项，具体配置项和解析函数对应表
        /// </summary>
        private static void InitParseXmlDictImpl()
        {
            // A failure here is only logged, and the table is still marked as built below, so the
            // parsers never run until Reset.
            try
            {
                // Clearing first keeps Add from throwing an ArgumentException on a key that is
                // already present.
                parseXmlDict.Clear();
                // The keys must match the element names under a device node exactly, case
                // included, because InitDeviceInfoImpl looks up each child's trimmed Name in this
                // table.
                parseXmlDict.Add("protectEye", ParseEyeProtectInfo);
                parseXmlDict.Add("whitePoint", ParseWhitePointInfo);
                parseXmlDict.Add("colorField", ParseColorFieldInfo);
                parseXmlDict.Add("dpInOut", ParseDpInOutInfo);
                parseXmlDict.Add("naturalColor", ParseNaturalColorInfo);
                parseXmlDict.Add("esd", ParseEsdInfo);
            }
            catch (Exception e)
            {
                Logger.LoggerError("InitParseXmlDictImpl Exception:" + e.Message);
            }
            // This is set even after an exception, so a failed build is not retried until Reset
            // clears it.
            isParseXmlDictInit = true;
        }
        /// <summary>
        /// 初始化xml配置解析项，具体配置项和解析函数对应表
        /// </summary>
        private static void InitParseXmlDict()
        {
            if (FeatureManager.isParseXmlDictInit)
            {
                return;
            }
            FeatureManager.InitParseXmlDictImpl();
        }

        /// <summary>
        /// 重置设备功能支持信息
        /// </summary>
        public static void Reset()
        {
            // After this, the next getter reloads the device XML and the update flag from disk.
            // iccDestPath, iccCheckFilePath, the stored update flag value and naturalColorInfo are
            // not reset here and keep what the last read set.
            FeatureManager.isIccUpdateFlagInit = false;
            FeatureManager.isInitDeviceInfo = false;
            FeatureManager.isSupportEyeProtect = false;
            FeatureManager.eyeProtectList.Clear();
            FeatureManager.isSupportWhitePoint = false;
            FeatureManager.isSupportColorField = false;
            FeatureManager.colorFieldSetType = -1;
            FeatureManager.colorFieldDefaultMode = ColorFieldMode.DEFAULT_MODE;
            FeatureManager.colorFieldResetMode = ColorFieldMode.DEFAULT_MODE;
            FeatureManager.isCheckDisplayerChange = false;
            FeatureManager.colorFieldList.Clear();
            FeatureManager.isSupportDpInOut = false;
            FeatureManager.isSupportNaturalColor = false;
            FeatureManager.isSupportEsd = false;
            // Clearing the table together with its flag makes InitDeviceInfo rebuild it before the
            // next parse.
            FeatureManager.parseXmlDict.Clear();
            FeatureManager.isParseXmlDictInit = false;
        }

        /// <summary>
        /// 获取IccPn文件存放路径
        /// </summary>
        /// <returns></returns>
        public static string GetIccDestPath()
        {
            // Each feature getter follows this pattern: only the first call loads the config, and
            // later calls return the cached value.
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // This keeps the initial path unless the XML has an iccDestPath element under
            // deviceCollection.
            return FeatureManager.iccDestPath;
        }
        /// <summary>
        /// 获取色彩系统运行检测文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetIccCheckFilePath()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // The value stays empty unless a supported colorField node carries an iccCheckFile
            // attribute.
            return iccCheckFilePath;
        }
        /// <summary>
        /// 获取颜色场功能设置方式，0，ddc/ci，1，3dlut
        /// </summary>
        /// <returns></returns>
        public static int GetColorFieldSetType()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // Returns -1 when colorField is unsupported, when setType is absent, or when setType
            // is neither "ddcci" nor "3dLut".
            return FeatureManager.colorFieldSetType;
        }
        /// <summary>
        /// 获取颜色功能是否检查主屏变化
        /// </summary>
        /// <returns></returns>
        public static bool GetIsPreventChangeDisplayer()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // Returns true only when a supported colorField node has checkDisplayerChange="true".
            return FeatureManager.isCheckDisplayerChange;
        }
        /// <summary>
        /// 获取颜色功能默认模式
        /// </summary>
        /// <returns></returns>
        public static ColorFieldMode GetDefaultMode()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // This stays DEFAULT_MODE unless a supported colorField node sets defaultMode to
            // exactly "sRGB" or "P3".
            return FeatureManager.colorFieldDefaultMode;
        }
        /// <summary>
        /// 获取颜色功能的reset状态
        /// </summary>
        /// <returns></returns>
        public static ColorFieldMode GetResetMode()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            // When no resetMode attribute is present, this equals the default mode.
            return FeatureManager.colorFieldResetMode;
        }
        /// <summary>
        /// 获取IccPn文件是否改动过的标记
        /// </summary>
        /// <returns></returns>
        public static int GetIccUpdateFlag()
        {
            // The file is read only once; after that the cached value is returned, even when the
            // read failed.
            if (!FeatureManager.isIccUpdateFlagInit)
            {
                FeatureManager.InitIccUpdateFlag(iccUpdateXml);
            }
            return FeatureManager.iccFileUpdatedFlag;
        }
        /// <summary>
        /// 初始化IccPn文件是否改动过的标记
        /// </summary>
        /// <param name="filePath">标记文件</param>
        private static void InitIccUpdateFlag(String filePath)
        {
            if (FeatureManager.isIccUpdateFlagInit)
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            // A missing file counts as read, so the flag keeps its current value (0 at start) and
            // the file is not checked again until Reset.
            if (!File.Exists(iccUpdateXml))
            {
                Logger.LoggerError("config file:" + filePath + " is not exist!");
                FeatureManager.isIccUpdateFlagInit = true;
                return;
            }
            try
            {
                xmlDoc.Load(filePath);
                // The ".//" path finds the first isIccFileUpdated element at any depth, not only
                // under the root element.
                XmlNode updateNode = xmlDoc.SelectSingleNode(".//isIccFileUpdated");
                if (updateNode == null)
                {
                    Logger.LoggerError("isIccFileUpdated is not defined in config file:" + filePath);
                }
                else
                {
                    // For example, text "1" gives 1. Non-numeric text throws, the exception is
                    // logged below, and the flag keeps its previous value.
                    FeatureManager.iccFileUpdatedFlag = Int32.Parse(updateNode.InnerText);
                }
            }
            catch (Exception e)
            {
                Logger.LoggerError("InitIccUpdateFlag Exception:" + e.Message);
            }
            // This is reached after a successful read and after a caught exception alike.
            FeatureManager.isIccUpdateFlagInit = true;
        }
        /// <summary>
        /// 更新IccPn文件是否改动过的标记
        /// </summary>
        /// <param name="iccUpdateFlag"></param>
        /// <returns></returns>
        public static bool UpdateIccFlag(int iccUpdateFlag)
        {            
            // Compares with the stored value, loading it from the file first if it was not read yet.
            if (FeatureManager.GetIccUpdateFlag() == iccUpdateFlag)
            {
                // 标记值与已存储的一致
                return true;
            }

            //写入icc文件修改状态
            XmlDocument xmlDoc = new XmlDocument();
            // When the file is missing, the method returns false and the cached flag is left
            // unchanged.
            if (!File.Exists(iccUpdateXml))
            {
                // 文件不存在
                Logger.LoggerError("config file:" + iccUpdateXml + " is not exist!");
                return false;
            }
            // Unlike the readers, this path has no try block, so exceptions from Load or Save
            // reach the caller.
            xmlDoc.Load(iccUpdateXml);

            // An existing isIccFileUpdated element is overwritten; otherwise a new element is
            // appended under the root element.
            XmlNode updateNode = xmlDoc.SelectSingleNode(".//isIccFileUpdated");
            if (updateNode != null)
            {
                updateNode.InnerText = iccUpdateFlag.ToString();
            }
            else
            {
                XmlElement updateElement = xmlDoc.CreateElement("isIccFileUpdated");
                updateElement.InnerText = iccUpdateFlag.ToString();
                if (xmlDoc.DocumentElement != null)
                {
                    xmlDoc.DocumentElement.AppendChild(updateElement);
                }
                else
                {
                    xmlDoc.AppendChild(updateElement);
                }
            }
            xmlDoc.Save(iccUpdateXml);
            // The cache is updated only after Save returns, so a throwing Save leaves the old
            // cached value in place.
            FeatureManager.iccFileUpdatedFlag = iccUpdateFlag;
            return true;
        }

        /// <summary>
        /// 底座是否支持护眼
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportEyeProtect()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportEyeProtect;
        }
        /// <summary>
        /// 底座护眼值列表
        /// </summary>
        /// <param name="eyeProtect">护眼值列表，护眼值，护眼类型，是否最高优先级,三元组</param>
        /// <returns></returns>
        public static bool GetProtectInfo(ref List<EyeProtectInfo> eyeProtect)
        {
            // The same lazy load runs here before the support check.
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            if (!isSupportEyeProtect)
            {                
                // When the feature is unsupported, the caller's list is left as it was passed in.
                return false;
            }                
            // The caller receives the stored list itself, so any change the caller makes to it
            // also changes what later calls return.
            eyeProtect = eyeProtectList;
            return true;
        }
        /// <summary>
        /// 底座是否支持白点功能
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportWhitePoint()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportWhitePoint;
        }
        /// <summary>
        /// 底座颜色场功能是否支持
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportColorField()
        {
            if (!FeatureManager.isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportColorField;
        }

        /// <summary>
        /// 获取底座颜色场列表，列表内容为，颜色场模式，颜色场iccPn文件
        /// </summary>
        /// <param name="colorField"></param>
        /// <returns></returns>
        public static bool GetColorFileInfo(ref List<ColorFieldInfo> colorField)
        {
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            if (!FeatureManager.isSupportColorField)
            {                
                return false;
            }                
            // As with the eye-protect list, the caller gets the stored list object rather than a
            // copy.
            colorField = FeatureManager.colorFieldList;
            return true;
        }
        
        /// <summary>
        /// 底座 DpInOut 功能是否支持
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportDpInOut()
        {
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportDpInOut;
        }
        /// <summary>
        /// 底座自然色功能是否支持
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportNaturalColor()
        {
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportNaturalColor;
        }

        /// <summary>
        /// 获取底座自然色算法相关参数
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool GetNaturalColorInfo(ref NatureColorInfo info)
        {
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            if (!FeatureManager.isSupportNaturalColor)
            {             
                return false;
            }
            // The caller gets the same stored NatureColorInfo instance.
            info = naturalColorInfo;
            return true;
        }
       
        /// <summary>
        /// 底座桌面分级功能是否支持
        /// </summary>
        /// <returns></returns>
        public static bool IsSupportEsd()
        {
            if (!isInitDeviceInfo)
            {
                FeatureManager.InitDeviceInfo();
            }
            return FeatureManager.isSupportEsd;
        }

        /// <summary>
        /// 解析护眼值节点
        /// </summary>
        /// <param name="eyeProtectNode"></param>
        private static void ParseEyeProtectInfo(XmlNode eyeProtectNode)
        {
            // Each item child becomes one entry, in document order. A repeated protectEye node
            // appends more entries to the same list.
            XmlNodeList nodeList = eyeProtectNode.SelectNodes("item");
            for (int index = 0; index < nodeList.Count; index++)
            {
                EyeProtectInfo protectInfo = new EyeProtectInfo();
                // A missing type or priority attribute throws a NullReferenceException outside the
                // local try; it is caught in InitDeviceInfoImpl and stops parsing of the remaining
                // feature nodes.
                if (nodeList[index].Attributes["type"].InnerText.Trim().Equals("rhine"))
                {
                    // Only the exact, case-sensitive text "rhine" sets type 1. Any other value
                    // leaves the type at its initial value.
                    protectInfo.type = 1;
                }
                if (nodeList[index].Attributes["priority"].InnerText.Trim().Equals("true"))
                {
                    protectInfo.isPriority = true;
                }
                try
                {
                    // Parsing allows only digits and a decimal point, with "." as the separator.
                    // "0.75" gives 0.75, but "-1", "1,5" and "1e3" throw a FormatException and
                    // leave protectValue unset.
                    protectInfo.protectValue = Double.Parse(nodeList[index].InnerText.Trim(), 
                                                            NumberStyles.AllowDecimalPoint, 
                                                            NumberFormatInfo.InvariantInfo);
                }
                catch(Exception e)
                {
                    Logger.LoggerError("ParseEyeProtectInfo Exception:" + e.Message);
                }
                // The entry is added even when its value failed to parse.
                FeatureManager.eyeProtectList.Add(protectInfo);
            }
            // Support is turned on whenever the node is present, even when it has no item
            // children.
            FeatureManager.isSupportEyeProtect = true;
        }

        /// <summary>
        /// 解析白点功能配置
        /// </summary>
        /// <param name="whitePointNode"></param>
        private static void ParseWhitePointInfo(XmlNode whitePointNode)
        {
            // A missing support attribute throws a NullReferenceException here, which
            // InitDeviceInfoImpl catches.
            if (whitePointNode.Attributes["support"].InnerText.Trim().Equals("true"))
            {
                FeatureManager.isSupportWhitePoint = true;
            }
        }
        /// <summary>
        /// 根据modeName， 解析颜色场模式为ColorFieldMode
        /// </summary>
        /// <param name="modeName">颜色场模式</param>
        /// <returns></returns>
        private static ColorFieldMode GetColorFieldModeByName(string modeName)
        {
            // The match is case-sensitive, so "srgb" or "p3" fall through to DEFAULT_MODE.
            if (modeName.Equals("sRGB"))
            {
                return ColorFieldMode.SRGB_MODE;
            }
            else if (modeName.Equals("P3"))
            {
                return ColorFieldMode.P3_MODE;
            }
            else
            {
                return ColorFieldMode.DEFAULT_MODE;
            }
        }
        /// <summary>
        /// 根据setType，返回颜色场设置的接口类型
        /// 0，DDCCI，1， 3DLUT
        /// </summary>
        /// <param name="setType"></param>
        /// <returns></returns>
        private static int GetIntSetType(String setType)
        {
            // The match is case-sensitive, so "3DLUT" returns -1.
            if (setType.Equals("ddcci"))
            {
                return 0;
            }
            else if (setType.Equals("3dLut"))
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// 解析颜色场功能节点
        /// </summary>
        /// <param name="colorFieldNode"></param>
        private static void ParseColorFieldInfo(XmlNode colorFieldNode)
        {
            // A missing support attribute throws a NullReferenceException, which
            // InitDeviceInfoImpl catches.
            if (!colorFieldNode.Attributes["support"].InnerText.Trim().Equals("true"))
            {
                // 不支持颜色场
                return;
            }
            FeatureManager.isSupportColorField = true;
	        //获取颜色场的设置方式
            XmlAttribute setTypeAttr = colorFieldNode.Attributes["setType"];
            if (setTypeAttr != null)
            {
                FeatureManager.colorFieldSetType = GetIntSetType(setTypeAttr.InnerText.Trim());
            }

            // 更新颜色场的默认配置
            // 支持sRGB模式和P3模式
            XmlAttribute defaultModeAttr = colorFieldNode.Attributes["defaultMode"];
            if (defaultModeAttr != null)
            {
                FeatureManager.colorFieldDefaultMode = GetColorFieldModeByName(defaultModeAttr.InnerText.Trim());
            }

            // 更新颜色场的reset模式 
            // 支持sRGB模式和P3模式
            FeatureManager.colorFieldResetMode = FeatureManager.colorFieldDefaultMode;
            // For example, defaultMode="P3" with no resetMode gives P3 for both modes, while
            // adding resetMode="sRGB" gives sRGB for the reset mode only.
            XmlAttribute resetModeAttr = colorFieldNode.Attributes["resetMode"];
            if (resetModeAttr != null)
            {
                FeatureManager.colorFieldResetMode = GetColorFieldModeByName(resetModeAttr.InnerText.Trim());
            }

            // 颜色场功能是否检测主屏变化
            XmlAttribute checkDisplayerChangeAttr = colorFieldNode.Attributes["checkDisplayerChange"];
            if (checkDisplayerChangeAttr != null)
            {
                // This can only turn the flag on; any other text leaves it at its current value.
                if(checkDisplayerChangeAttr.InnerText.Trim().Equals("true"))
                    FeatureManager.isCheckDisplayerChange = true;
            }
            // 色彩系统运行检测文件
            XmlAttribute iccCheckFileAttr = colorFieldNode.Attributes["iccCheckFile"];
            if (iccCheckFileAttr != null)
            {
                iccCheckFilePath = iccCheckFileAttr.InnerText.Trim();
            }
            // 获取当前颜色场iccPn文件
            XmlNodeList nodeList = colorFieldNode.SelectNodes("colorFieldMode");
            // Each colorFieldMode child adds one mode-to-ICC-file entry, and its mode attribute is
            // required. Duplicate modes are kept, and ColorFieldUtil uses the first one it finds.
            for (int index = 0; index < nodeList.Count; index++)
            {
                ColorFieldInfo colorField = new ColorFieldInfo();
                colorField.mode = FeatureManager.GetColorFieldModeByName(nodeList[index].Attributes["mode"].InnerText.Trim());
                colorField.iccFile = nodeList[index].InnerText.Trim();
                FeatureManager.colorFieldList.Add(colorField);
            }
        }

        /// <summary>
        /// 解析dpInOut功能
        /// </summary>
        /// <param name="dpInOutNode"></param>
        private static void ParseDpInOutInfo(XmlNode dpInOutNode)
        {
            if (dpInOutNode.Attributes["support"].InnerText.Trim().Equals("true"))
            {
                FeatureManager.isSupportDpInOut = true;
            }
        }

        /// <summary>
        /// 解析自然色功能节点
        /// </summary>
        /// <param name="naturalColorNode"></param>
        private static void ParseNaturalColorInfo(XmlNode naturalColorNode)
        {
            if (!naturalColorNode.Attributes["support"].InnerText.Trim().Equals("true"))
            {
                // 不支持自然色功能
                return;
            }
            try
            {
                // Support is set before the parameters are read, so a parse error below still
                // leaves the feature reported as supported, with partly filled parameters.
                FeatureManager.isSupportNaturalColor = true;
                XmlNode algoParamNode = naturalColorNode.SelectSingleNode("algoInfo");
                if (algoParamNode == null)
                {
                    Logger.LoggerInfo("naturalColor feature is defined but not define algo params info");
                    return;
                }
                // A fresh list replaces any earlier one, so items come only from this node.
                naturalColorInfo.algParamList = new List<AlgoParamInfo>();
                // The attributes are read in this order. If one fails to parse, the later fields
                // keep their earlier values and no items are added.
                naturalColorInfo.frameCount = Int32.Parse(algoParamNode.Attributes["frameCount"].InnerText.Trim());
                naturalColorInfo.frameTime = Int32.Parse(algoParamNode.Attributes["frameTime"].InnerText.Trim());
                naturalColorInfo.methodVersion = Int32.Parse(algoParamNode.Attributes["methodVersion"].InnerText.Trim());
                // The float attributes use the same parsing as the doubles: only a decimal point
                // is allowed, and no sign or exponent.
                naturalColorInfo.dimmingThreshold = float.Parse(algoParamNode.Attributes["dimmingThreshold"].InnerText.Trim(),
                                                                NumberStyles.AllowDecimalPoint, 
                                                                NumberFormatInfo.InvariantInfo);
                naturalColorInfo.minLuma = float.Parse(algoParamNode.Attributes["minLuma"].InnerText.Trim(),
                                                       NumberStyles.AllowDecimalPoint,
                                                       NumberFormatInfo.InvariantInfo);
                naturalColorInfo.luminanceThreshold = float.Parse(algoParamNode.Attributes["luminanceThreshold"].InnerText.Trim(),
                                                                  NumberStyles.AllowDecimalPoint,
                                                                  NumberFormatInfo.InvariantInfo);

                XmlNodeList nodeList = algoParamNode.SelectNodes("item");
                if (nodeList == null)
                {
                    Logger.LoggerInfo("naturalColor feature is defined but not define algo params info");
                    return;
                }
                // Each item gives one set of r, g and b values plus a luma value. For example,
                // <item r="1.0" g="0.5" b="0.25">2.5</item> adds r=1.0, g=0.5, b=0.25 and
                // lumaValue=2.5.
                foreach (XmlNode aNode in nodeList)
                {
                    AlgoParamInfo algoParam = new AlgoParamInfo();
                    algoParam.r = Double.Parse(aNode.Attributes["r"].InnerText.Trim(),
                                               NumberStyles.AllowDecimalPoint,
                                               NumberFormatInfo.InvariantInfo);
                    algoParam.g = Double.Parse(aNode.Attributes["g"].InnerText.Trim(),
                                               NumberStyles.AllowDecimalPoint,
                                               NumberFormatInfo.InvariantInfo);
                    algoParam.b = Double.Parse(aNode.Attributes["b"].InnerText.Trim(),
                                               NumberStyles.AllowDecimalPoint,
                                               NumberFormatInfo.InvariantInfo);
                    // The luma value comes from the element text, not from an attribute.
                    algoParam.lumaValue = float.Parse(aNode.InnerText.Trim(), 
                                                      NumberStyles.AllowDecimalPoint,
                                                      NumberFormatInfo.InvariantInfo);
                    naturalColorInfo.algParamList.Add(algoParam);
                }
            }
            catch (Exception e)
            {
                Logger.LoggerError("ParseNaturalColorInfo Exception:" + e.Message);
            }
        }

        /// <summary>
        /// 解析桌面分级节点
        /// </summary>
        /// <param name="esdNode"></param>
        private static void ParseEsdInfo(XmlNode esdNode)
        {
            // A missing support attribute throws a NullReferenceException, which
            // InitDeviceInfoImpl catches.
            if (esdNode.Attributes["support"].InnerText.Trim().Equals("true"))
            { FeatureManager.isSupportEsd = true; }            
        }

        /// <summary>
        /// 初始化设备信息
        /// </summary>
        /// <param name="doc"></param>
        private static void InitDeviceInfoImpl(ref XmlDocument doc)
        {            
            try
            {
                // The "//" path takes the first deviceCollection element anywhere in the document.
                XmlNode deviceCollection = doc.SelectSingleNode("//deviceCollection");
                if (deviceCollection == null)
                {
                    Logger.LoggerError("deviceCollection is not defined in file:" + deviceXml);
                    return;
                }
                // The destination path is read before the device lookup, so it applies even when
                // no device entry matches.
                XmlNode node = deviceCollection.SelectSingleNode(".//iccDestPath");
                if (node != null)
                {
                    FeatureManager.iccDestPath = node.InnerText.Trim();
                }
                
                StringBuilder deviceType = new StringBuilder(1024);
                // The native call fills the buffer; trimming it below removes surrounding
                // whitespace before the lookup.
                FeatureManager.GetDeviceType(deviceType);
                Logger.LoggerDebug("Get Device Type:" + deviceType.ToString().Trim());
                // The device type must equal the type attribute exactly. With no match, no parser
                // runs and every feature keeps its unsupported default.
                XmlNode deviceNode = deviceCollection.SelectSingleNode(".//device[@type='" + deviceType.ToString().Trim() + "']");
                if (deviceNode != null)
                {
                    // 解析具体支持的功能
                    foreach (XmlNode childNode in deviceNode.ChildNodes)
                    {
                        String nodeName = childNode.Name.Trim();
                        // Children with names that have no parser in the table are skipped,
                        // including comment nodes, which are named "#comment".
                        if (parseXmlDict.ContainsKey(nodeName))
                        {
                            FeatureManager.parseXmlDict[nodeName](childNode);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // An exception from any parser ends the loop here, so later feature nodes are not
                // parsed, while features already parsed keep their values.
                Logger.LoggerError("InitDeviceInfoImpl Exception:" + e.Message);
            }
        }
        /// <summary>
        /// 初始化设备信息
        /// </summary>
        private static void InitDeviceInfo()
        {
            if (FeatureManager.isInitDeviceInfo)
            {
                return;
            }
            // The parser table must exist before InitDeviceInfoImpl dispatches on it.
            FeatureManager.InitParseXmlDict();
            
            XmlDocument doc = new XmlDocument();            
            try
            {
                // When the external devices.xml exists, it replaces the embedded resource
                // entirely; the two are never merged.
                if (File.Exists(outDeviceXml))
                {
                    doc.Load(outDeviceXml);
                    FeatureManager.InitDeviceInfoImpl(ref doc);
                    Logger.LoggerInfo("use device xml:" + outDeviceXml);
                }
                else
                {
                    using XmlTextReader reader = new XmlTextReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(deviceXml));
                    // The reader is disposed when this else block ends, after the document has
                    // been loaded into memory.
                    doc.Load(reader);
                    FeatureManager.InitDeviceInfoImpl(ref doc);
                    Logger.LoggerInfo("use device xml:" + deviceXml);
                }
            }
            catch(Exception e)
            {
                Logger.LoggerError("InitDeviceInfo Exception:" + e.Message);
            }
            // This is set even after a failed load, so the getters return the defaults without
            // retrying until Reset.
            FeatureManager.isInitDeviceInfo = true;
        }
    }
}
